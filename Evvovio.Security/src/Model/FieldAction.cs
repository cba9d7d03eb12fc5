namespace Evvovio.Security.Model;

/// <summary>
/// The actions a field right grants or denies on a field.
/// </summary>
[Flags]
public enum FieldAction
{
    /// <summary>
    /// No action.
    /// </summary>
    None = 0,

    /// <summary>
    /// Read the field.
    /// </summary>
    Read = 1,

    /// <summary>
    /// Change the field.
    /// </summary>
    Update = 2,

    /// <summary>
    /// Execute actions on the field.
    /// </summary>
    Execute = 4,

    /// <summary>
    /// Add items to a collection field.
    /// </summary>
    Add = 8,

    /// <summary>
    /// Remove items from a collection field.
    /// </summary>
    Remove = 16,

    /// <summary>
    /// Every change of the field. Rights are granted as Write and checked as <see cref="Update"/>,
    /// <see cref="Add"/> or <see cref="Remove"/>.
    /// </summary>
    Write = Update | Add | Remove
}
