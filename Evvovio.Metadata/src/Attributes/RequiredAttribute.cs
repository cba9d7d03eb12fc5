namespace Evvovio.Metadata.Attributes
{
    /// <summary>
    /// Marks a member that must have a value.
    /// </summary>
    public sealed class RequiredAttribute : ValidationSchemaAttribute
    {
    }
}
