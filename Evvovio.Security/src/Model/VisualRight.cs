namespace Evvovio.Security.Model;

/// <summary>
/// A visual right is merely a flag for a ui element, that provides
/// a visual element in a certain visual state (visible, invisible etc.).
/// Such a right could e.g. be a ui commmand (toolbar button), a ui
/// element etc.
/// </summary>
public record VisualRight : RightBase
{
    /// <summary>
    /// The id that uniquely identifies a certain ui element (e.g. a command).
    /// </summary>
    public string? Id { get; set; }
}
