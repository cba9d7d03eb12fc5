namespace Evvovio.UI.Wpf.Extensions;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using ControlBuilder;
using Controls;
using Metadata;
using Microsoft.Extensions.DependencyInjection;
using ViewModels;

/// <summary>
/// See https://www.codeproject.com/articles/37494/recursively-find-all-controls-of-a-specific-type-i
/// </summary>
public static class DependencyObjectExtensions
{
    #region Methoden

    /// <summary>
    /// Find visual descendants of specific type
    /// <code>
    /// var input = List&lt;TextBoxBase&gt;;
    ///    
    /// input = SomeStackPanel.FindVisualDescendants&lt;TextBoxBase&gt;().ToList();
    /// </code>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dependencyObject"></param>
    /// <returns></returns>
    public static IEnumerable<T> FindVisualDescendants<T>(this DependencyObject? dependencyObject)
        where T : DependencyObject
    {
        if (dependencyObject is not null)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);

                if (child != null)
                {
                    // Find descendants of the specific type
                    if (child is T typedControl)
                    {
                        yield return typedControl;
                    }

                    foreach (var typedDescendant in FindVisualDescendants<T>(child))
                    {
                        yield return typedDescendant;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Find visual descendants of specific type
    /// <code>
    /// var input = SomeStackPanel.FindVisualDescendants(typeof(TextBoxBase));
    /// </code>
    /// </summary>
    /// <param name="dependencyObject"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public static IEnumerable<DependencyObject> FindVisualDescendants(this DependencyObject? dependencyObject, Type type)
    {
        ArgumentGuard.ThrowIfNull(type, nameof(type));

        if (dependencyObject is not null)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);

                if (child != null)
                {
                    // Find descendants of the specific type
                    if (type.IsInstanceOfType(child))
                    {
                        yield return child;
                    }

                    foreach (var descendant in child.FindVisualDescendants(type))
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Find logical descendants of specific type
    /// <code>
    /// var input = List&lt;TextBoxBase&gt;;
    ///    
    /// input = SomeStackPanel.FindLogicalDescendants&lt;TextBoxBase&gt;().ToList();
    /// </code>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dependencyObject"></param>
    /// <returns></returns>
    public static IEnumerable<T> FindLogicalDescendants<T>(this DependencyObject dependencyObject)
        where T : DependencyObject
    {
        if (dependencyObject is not null)
        {
            foreach (var childObj in LogicalTreeHelper.GetChildren(dependencyObject))
            {
                if (childObj is T childTypedObj)
                {
                    yield return childTypedObj;
                }

                if (childObj is DependencyObject childDependencyObj)
                {
                    foreach (var typedDescendant in FindLogicalDescendants<T>(childDependencyObj))
                    {
                        yield return typedDescendant;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Find logical descendants of specific type
    /// <code>
    /// var input = SomeStackPanel.FindLogicalDescendants(typeof(TextBoxBase));
    /// </code>
    /// </summary>
    /// <param name="dependencyObject"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public static IEnumerable<object> FindLogicalDescendants(this DependencyObject dependencyObject, Type type)
    {
        ArgumentGuard.ThrowIfNull(type, nameof(type));

        if (dependencyObject is not null)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(dependencyObject).OfType<DependencyObject>())
            {
                // Find descendants of the specific type
                if (child != null && type.IsInstanceOfType(child))
                {
                    yield return child;
                }

                if (child != null)
                {
                    foreach (var descendant in child.FindLogicalDescendants(type))
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fügt alle im dependencyObject gefundenen <see cref="GenericControl"/> die Controls auf der Basis deren Metadaten hinzu
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="dependencyObject"></param>
    /// <param name="viewModel"></param>
    public static void BuildGenericControls<T>(this DependencyObject dependencyObject, T viewModel)
        where T : ViewModelBase, ControlBuilder.IControlBuilderFactoryProvider
    {
        ArgumentGuard.ThrowIfNull(viewModel, nameof(viewModel));

        var metadataService        = viewModel.ServiceProvider.GetRequiredService<IMetadataService>();
        var controlBuilderFactory  = viewModel.ControlBuilderFactory;

        // Resolves the metadata service from the view model's own service provider; this throws if
        // no IMetadataService is registered there.
        dependencyObject.BuildGenericControls(controlBuilderFactory, metadataService);
    }

    public static void BuildGenericControls(this DependencyObject dependencyObject, IControlBuilderFactory controlBuilderFactory, IMetadataService metadataService)
    {
        ArgumentGuard.ThrowIfNull(dependencyObject, nameof(dependencyObject));
        ArgumentGuard.ThrowIfNull(controlBuilderFactory, nameof(controlBuilderFactory));
        ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));

        // Every GenericControl in the logical tree, including nested ones, builds its control from
        // metadata.
        dependencyObject.FindLogicalDescendants<GenericControl>()
                        .ForEach(x => x.BuildControl(metadataService, controlBuilderFactory));
    }
    #endregion
}
