namespace Evvovio.Core.Localization;

/// <summary>
/// Reads the texts of a resource source.
/// </summary>
internal interface IResourceReader
{
    ResourceContent ReadContent();
}
