/*
 * Markup extension that returns the label, short label or description of a type, or of one of its
 * members by path, from the static metadata service. The service must be assigned, as
 * UseWpfServices does, before XAML using this extension is loaded.
 */
namespace Evvovio.UI.Wpf.MarkupExtensions;

using System;
using System.Windows.Markup;
using Evvovio.Metadata.Extensions;
using Metadata;

public enum MetadataType
{
    Label, 
    ShortLabel, 
    Description
}

public class MetadataExtension : MarkupExtension
{
    #region Konstruktoren

    public MetadataExtension(Type type)
    {
        Type = type;
    }

    #endregion

    #region Eigenschaften

    /// <summary>
    /// Shared by every instance; while it is null, ProvideValue throws.
    /// </summary>
    public static IMetadataService? MetadataService { get; set; }

    public Type Type { get; }

    public string? Property { get; set; }

    public MetadataType MetadataType { get; set; } = MetadataType.Label;

    #endregion

    #region Methoden

    public override Object ProvideValue(IServiceProvider serviceProvider)
    {
        if (MetadataService == null)
        {
            throw new InvalidOperationException("Metadataservice not set");
        }
        
        var typeMetadata = MetadataService.GetMetadata(Type);
        
        MetadataBase? metadata = typeMetadata;

        // With Property set, for example "Address.City", the member's metadata replaces the
        // type's.
        if (!string.IsNullOrEmpty(Property))
        {
            metadata = typeMetadata?.GetMemberByPath(Property);
        }

        // An unknown type or path yields null, and that null becomes the provided value.
        if (metadata == null)
        {
            return null;
        }

        return MetadataType switch
               {
                   MetadataType.Label => metadata.Label,
                   MetadataType.ShortLabel => metadata.ShortLabel,
                   MetadataType.Description => metadata.Description,
                   _ => throw new InvalidOperationException($"Unknown Metadatatype '{MetadataType}'"),
               };
    }
    #endregion
}
