namespace Evvovio.Data.Remote
{
    /// <summary>
    /// How the remote change tracker treats a type.
    /// </summary>
    public enum ModelTypeKind
    {
        /// <summary>
        /// A plain value, copied as it is.
        /// </summary>
        Scalar,

        /// <summary>
        /// An entity with an id of its own.
        /// </summary>
        Entity,

        /// <summary>
        /// A complex type, saved through its owner.
        /// </summary>
        ComplexType,

        /// <summary>
        /// The name the model registration uses for <see cref="ComplexType"/>.
        /// </summary>
        Complex = ComplexType,

        /// <summary>
        /// A collection of entities or complex types.
        /// </summary>
        Collection,
    }
}
