namespace Evvovio.Metadata
{
    /// <summary>
    /// The severity of a validation rule or message.
    /// </summary>
    public enum ValidationLevel
    {
        /// <summary>
        /// No severity given.
        /// </summary>
        None,

        /// <summary>
        /// The value is accepted with a warning.
        /// </summary>
        Warning,

        /// <summary>
        /// The value is rejected.
        /// </summary>
        Error,
    }
}
