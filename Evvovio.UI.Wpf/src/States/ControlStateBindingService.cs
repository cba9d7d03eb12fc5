/*
 * Connects ControlState objects to the controls of a view, so that each control's visibility,
 * enabled state, read-only state and collection add/remove switches follow those states. Each
 * control type is registered with the dependency property that carries its data, plus optional
 * read-only and alternative data properties. BindControlStates walks the logical tree. For each
 * control whose data binding path starts with the binding name, it takes the rest of the path,
 * fetches that ControlState and binds the control's properties to it. Bindings already on a
 * control are kept and combined with the new ones through a MultiBinding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Evvovio.Core;
using Evvovio.Core.Conditions;
using Evvovio.UI.Wpf.Controls;
using Evvovio.UI.Wpf.Converters;
using Evvovio.UI.Wpf.Extensions;

namespace Evvovio.UI.Wpf.States;

/// <summary>
/// Provides a service to bind the visibility, availability and readonly state of <see cref="FrameworkElement" /> bindings.
/// </summary>
public class ControlStateBindingService
{
    /// <summary>
    /// Shared by all instances to turn the visibility condition into a Visibility value.
    /// </summary>
    private static readonly BooleanToVisibilityConverter BooleanToVisibilityConverter = new();
    /// <summary>
    /// Per control type: the data property, an optional read-only property and an optional
    /// alternative data property.
    /// </summary>
    private readonly Dictionary<Type, (DependencyProperty?, DependencyProperty?, DependencyProperty?)> controlBindings = new();
    /// <summary>
    /// Per control type: the properties that allow adding and removing items. None are registered
    /// by the constructor.
    /// </summary>
    private readonly Dictionary<Type, (DependencyProperty, DependencyProperty)> collectionBindings = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ControlStateBindingService" /> class.
    /// </summary>
    public ControlStateBindingService()
    {
        // Controls derived from these types match too, because the lookup walks base types. For
        // example, a ComboBox or ListBox uses the Selector entry, and a CheckBox uses the
        // ToggleButton entry.
        RegisterControl<TextBox>(TextBox.TextProperty, TextBoxBase.IsReadOnlyProperty);
        RegisterControl<DatePicker>(DatePicker.SelectedDateProperty);
        RegisterControl<Calendar>(Calendar.SelectedDateProperty);
        RegisterControl<ToggleButton>(ToggleButton.IsCheckedProperty);
        RegisterControl<Selector>(Selector.SelectedItemProperty);
        RegisterControl<GenericControl>(GenericControl.DataProperty, GenericControl.IsReadonlyProperty, GenericControl.AlternativeDataProperty);
    }

    /// <summary>
    /// Allows to register a new control type and its dependency properties for automatic binding setup.
    /// </summary>
    public void RegisterControl<T>(DependencyProperty dataProperty, DependencyProperty? readonlyProperty = null, DependencyProperty? alternativeDataProperty = null)
        where T : FrameworkElement
    {
        CheckProperty<T>(dataProperty, nameof(dataProperty));
        CheckProperty<T>(readonlyProperty, nameof(readonlyProperty));
        CheckProperty<T>(alternativeDataProperty, nameof(alternativeDataProperty));
        // Dictionary.Add throws ArgumentException if the same control type is registered twice.
        controlBindings.Add(typeof(T), (dataProperty, readonlyProperty, alternativeDataProperty));
    }

    /// <summary>
    /// Allows to register a new control type and its dependency properties for automatic binding setup.
    /// </summary>
    public void RegisterCollectionBindings<T>(DependencyProperty addProperty, DependencyProperty removeProperty)
    {
        addProperty.ThrowIfNull(nameof(addProperty));
        removeProperty.ThrowIfNull(nameof(removeProperty));
        CheckProperty<T>(addProperty, nameof(addProperty));
        CheckProperty<T>(removeProperty, nameof(removeProperty));
        // Collection bindings are only looked up under the same type whose control registration
        // matched, so T must also be a type passed to RegisterControl.
        collectionBindings.Add(typeof(T), (addProperty, removeProperty));
    }

    /// <summary>
    /// Binds a <see cref="ControlStates" /> object to a view lookin for controls and setting up bindings.
    /// The <see cref="ControlStates" /> need to be named with the default or the specifed binding name.
    /// </summary>
    public void BindControlStates(DependencyObject view, ControlStates controlStates, string bindingName = nameof(ViewModels.EditableViewModel<object>.SelectedObject))
    {
        view.ThrowIfNull(nameof(view));
        controlStates.ThrowIfNull(nameof(controlStates));
        bindingName.ThrowIfNullOrEmpty(nameof(bindingName));

        // The trailing dot makes the name match a whole path segment. With SelectedObject, the
        // path SelectedObject.Address.City yields Address.City, while SelectedObjectCopy.Name does
        // not match.
        if (!bindingName.EndsWith('.'))
        {
            bindingName += ".";
        }

        // Logical children that are not dependency objects, such as plain text content, are
        // skipped.
        foreach (var child in LogicalTreeHelper.GetChildren(view))
        {
            bool foundBinding = false;

            if (child is FrameworkElement element)
            {
                foundBinding = TrySetControlStateBindings(element, controlStates, bindingName);
            }

            // Children of a control that received bindings are not visited; every other child is
            // searched recursively.
            if (!foundBinding && child is DependencyObject dependencyObject)
            {
                BindControlStates(dependencyObject, controlStates, bindingName);
            }
        }
    }

    private static void SetBooleanBinding(FrameworkElement frameworkElement, DependencyProperty dependencyProperty, BindingBase binding, IMultiValueConverter combineConverter)
    {
        // Element are visible if all conditions are met
        // Extra handling needed if element already has localization visibility binding
        BindingExpression bindingExpression = frameworkElement.GetBindingExpression(dependencyProperty);

        if (bindingExpression is null)
        {
            // No existing binding; no special handling needed
            frameworkElement.SetBinding(dependencyProperty, binding);
        }
        else
        {
            // The element has already a binding; Use multibinding to combine controlstate and localization binding
            MultiBinding multiBinding = new() { Converter = combineConverter };
            multiBinding.Bindings.Add(binding);
            // The control-state binding comes first and the original binding second. The converter
            // decides how the two values combine: AND for enabled, visibility and add/remove, OR
            // for read-only.
            multiBinding.Bindings.Add(bindingExpression.ParentBindingBase);

            frameworkElement.SetBinding(dependencyProperty, multiBinding);
        }
    }

    private static void CheckProperty<T>(DependencyProperty? dependencyProperty, string argumentName)
    {
        if (dependencyProperty is not null && dependencyProperty.OwnerType.IsInstanceOfType(typeof(T)))
        {
            throw new ArgumentException("Dependency property does not match control.", argumentName);
        }
    }

    private bool TrySetControlStateBindings(FrameworkElement element, ControlStates controlStates, string bindingName)
    {
        // The walk starts at the element's own type and climbs base classes, stopping before
        // FrameworkElement, so registering FrameworkElement itself never matches.
        for (var type = element.GetType(); type != typeof(FrameworkElement) && type != null; type = type.BaseType)
        {
            if (!controlBindings.TryGetValue(type, out (DependencyProperty DataProperty, DependencyProperty? ReadonlyProperty, DependencyProperty? AlternativeDataProperty) dependencyProperties))
            {
                continue;
            }

            var bindingExpression = element.GetBindingExpression(dependencyProperties.DataProperty);

            // Try to find binding on alternative data property for provided readonly property
            bindingExpression ??= dependencyProperties.AlternativeDataProperty is { } dataProperty ?
                element.GetBindingExpression(dataProperty)
                : null;

            // Only an element whose data property, or failing that its alternative data property,
            // is bound through a path is considered.
            var path = bindingExpression?.ParentBinding?.Path?.Path;

            if (path is null || !path.StartsWith(bindingName, StringComparison.Ordinal))
            {
                // A registered type whose binding does not start with the binding name is skipped,
                // and the base types are still tried.
                continue;
            }

            // The range drops the binding name along with its dot, so SelectedObject.Name becomes
            // Name, which is the key passed to the ControlStates indexer.
            var relativePath = path[bindingName.Length..];
            var controlState = controlStates[relativePath];

            if (controlState is CollectionControlState collectionControlState)
            {
                // If no collection properties are registered for this type, the element gets no
                // bindings at all, and returning false lets BindControlStates search its children
                // instead.
                if (!collectionBindings.TryGetValue(type, out var collectionProperties))
                {
                    return false;
                }

                // Add and remove are ANDed with any existing bindings on those properties, and the
                // regular bindings below are applied as well.
                SetBooleanBinding(element, collectionProperties.Item1, collectionControlState.CanAdd.AsBinding(), MultiBoolConverter.AndOperation);
                SetBooleanBinding(element, collectionProperties.Item2, collectionControlState.CanRemove.AsBinding(), MultiBoolConverter.AndOperation);
            }

            var readonlyBinding = controlState.IsReadonly.AsBinding();
            var enabledBinding = controlState.IsEnabled.AsBinding();
            var visibilityBinding = controlState.IsVisible.AsBinding(BooleanToVisibilityConverter);

            // Controls with their own read-only property stay enabled while read-only and show it
            // through that property, ORed with any existing binding.
            if (dependencyProperties.ReadonlyProperty is not null)
            {
                SetBooleanBinding(element, dependencyProperties.ReadonlyProperty, readonlyBinding, MultiBoolConverter.OrOperation);
                SetBooleanBinding(element, UIElement.IsEnabledProperty, enabledBinding, MultiBoolConverter.AndOperation);
            }
            else
            {
                // Controls without a read-only property are disabled instead when read-only. For a
                // CheckBox on a read-only field, enabled true and read-only true give false.
                AndCondition combinedEnabledAndReadonlyControlStates = new()
                {
                    Conditions =
                    {
                        controlState.IsEnabled,
                        controlState.IsReadonly.Not
                    }
                };
                SetBooleanBinding(element, UIElement.IsEnabledProperty, combinedEnabledAndReadonlyControlStates.AsBinding(), MultiBoolConverter.AndOperation);
            }

            // Visibility is bound for every matched control, through BooleanToVisibilityConverter.
            SetBooleanBinding(element, UIElement.VisibilityProperty, visibilityBinding, MultiBoolConverter.AndOperation);

            return true;
        }

        return false;
    }
}
