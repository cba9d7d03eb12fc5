/*
 * Walks up Parent links until it reaches an element without a parent, or a parent that is not a
 * FrameworkElement, and returns that element.
 */
namespace Evvovio.UI.Wpf.Extensions;

using System.Windows;
using Core;

public static class FrameworkElementExtensions
{
    #region Methoden

    /// <summary>
    /// Returns the root element.
    /// </summary>
    /// <param name="frameworkElement">The framework element.</param>
    /// <returns>DependencyObject.</returns>
    public static DependencyObject? GetRootElement(this FrameworkElement frameworkElement)
    {
        ArgumentGuard.ThrowIfNull(frameworkElement, nameof(frameworkElement));

        var parent = frameworkElement.Parent;

        while (parent is FrameworkElement { Parent: not null }
               element)
        {
            parent = element.Parent;
        }

        // Null when the starting element has no parent; the starting element itself is never
        // returned.
        return parent;
    }
    #endregion
}
