namespace Evvovio.Security.Model;

/// <summary>
/// A collection of compiled rights of a certain data type.
/// </summary>
public class RightsPerType
{
    /// <summary>
    /// Creates a new <see cref="RightsPerType"/> instance.
    /// </summary>
    /// <param name="type">The type that this instance provides rights for.</param>
    public RightsPerType(Type type)
    {
        Evvovio.Core.ArgumentGuard.ThrowIfNull(type, nameof(type));

        Type = type;

        // Attributes inherited from a base type are ignored, and only the first matching attribute
        // is used.
        var defaultRightAttribute =
            type.GetCustomAttributes(typeof(DefaultDataRightsAttribute), false)
                .Cast<DefaultDataRightsAttribute>()
                .FirstOrDefault();

        if (defaultRightAttribute != null)
        {
            // The default right has no Condition, a null OrganizationalUnitId and AssignedTo left
            // at User, the enum's first value. It is always the first entry, ahead of any rights
            // added later.
            DataRights.Add(new()
            {
                Action = defaultRightAttribute.Action,
                State = RightState.Allow,
            });
        }
    }

    /// <summary>
    /// Gets the type that this instance provides rights for.
    /// </summary>
    public Type Type { get; }

    /// <summary>
    /// Gets the list of compiled data rights.
    /// </summary>
    public IList<CompiledDataRight> DataRights { get; } =
        new List<CompiledDataRight>();

    /// <summary>
    /// Gets the list of compiled field rights.
    /// </summary>
    public IList<CompiledFieldRight> FieldRights { get; } =
        new List<CompiledFieldRight>();

    /// <summary>
    /// Gets the list of compiled field value rights.
    /// </summary>
    public IList<CompiledFieldValueRight> FieldValueRights { get; } =
        new List<CompiledFieldValueRight>();
}
