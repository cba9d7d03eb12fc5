namespace Evvovio.UI.Wpf.MarkupExtensions;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;
using Core.Localization;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Used to localize strings
/// </summary>
[ContentProperty(nameof(Text))]
public class LocalizeExtension : MarkupExtension
{
    #region Felder

    private ILocalizationService?   localizationService;
    private FrameworkElement?       rootObject;

    #endregion

    #region Konstruktoren

    public LocalizeExtension(string textToLocalize)
    {
        Text = textToLocalize;
    }

    public LocalizeExtension() { }

    #endregion

    #region Eigenschaften

    /// <summary>
    /// The string which to translate
    /// </summary>
    public string Text { get; set; }

    #endregion

    #region Methoden

    /// <inheritdoc/> 
    public override Object ProvideValue(IServiceProvider serviceProvider)
    {
        // Null or empty text returns an empty string without any lookup or translation.
        if (String.IsNullOrEmpty(Text))
        {
            return String.Empty;
        }

        // 1. Get RootObject (Window, UserControl, etc.), which contains this markup extension
        if (rootObject is null)
        {
            // The root object is cached, so a reused extension instance keeps resolving against
            // the first root it saw.
            rootObject = (serviceProvider?.GetRequiredService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject as FrameworkElement;
        }

        // 2. Return text if RoodObject is missing or in design mode
        if (rootObject is null || DesignerProperties.GetIsInDesignMode(rootObject))
        {
            return Text;
        }

        // 3. Get localization service for CultureInfo, which depends on the assembly of the current rootObject type
        localizationService ??= LocalizationService.ForAssemblyOf(rootObject);

        // 4. Return localized string
        return localizationService.Localize(Text);
    }
    #endregion
}
