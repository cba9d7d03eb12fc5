namespace Evvovio.CodeGeneration;

/// <summary>What happens to related objects when their parent is deleted.</summary>
public enum DeleteBehavior
{
    /// <summary>No delete rule is set (the default).</summary>
    ClientNoAction = 0,

    /// <summary>The related objects are deleted with their parent.</summary>
    DeleteRelatedObject
}
