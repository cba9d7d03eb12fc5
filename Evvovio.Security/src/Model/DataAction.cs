namespace Evvovio.Security.Model;

/// <summary>
/// The actions a data right grants or denies on objects of a type.
/// </summary>
[Flags]
public enum DataAction
{
    /// <summary>
    /// No action.
    /// </summary>
    None = 0,

    /// <summary>
    /// Read objects.
    /// </summary>
    Read = 1,

    /// <summary>
    /// Create objects.
    /// </summary>
    Create = 2,

    /// <summary>
    /// Change objects. Rights are granted as <see cref="Write"/> and checked as Update, so both
    /// name the same action.
    /// </summary>
    Update = 4,

    /// <summary>
    /// Change objects; the same action as <see cref="Update"/>.
    /// </summary>
    Write = Update,

    /// <summary>
    /// Delete objects.
    /// </summary>
    Delete = 8,

    /// <summary>
    /// Execute actions on objects.
    /// </summary>
    Execute = 16,

    /// <summary>
    /// Export objects.
    /// </summary>
    Export = 32,

    /// <summary>
    /// Print objects.
    /// </summary>
    Print = 64,

    /// <summary>
    /// Read and change objects.
    /// </summary>
    ReadEdit = Read | Write,

    /// <summary>
    /// All actions.
    /// </summary>
    Admin = Read | Create | Update | Delete | Execute | Export | Print
}
