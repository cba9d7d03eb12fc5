namespace Evvovio.Core.Conditions;

using System;
using System.ComponentModel;

/// <inheritdoc />
/// <summary>
/// Represents a condition indicating if the user has selected an object matching a specific condition.
/// </summary>
/// <typeparam name="T">The type of the selected objects.</typeparam>
public class SelectedObjectCondition<T> : ConditionBase where T : class
{
    private readonly Predicate<T> predicate;

    private readonly INotifySelectedObjectChanged<T> notifySelectedObjectChanged;

    private INotifyPropertyChanged selectedObject;

    /// <summary>
    /// Creates an instance of the 'SelectedObjectCondition' class
    /// </summary>
    /// <param name="notifySelectedObjectChanged">The underlying source to check.</param>
    /// <param name="predicate">The predicate to match the selected object with.</param>
    /// <param name="description">The description to use.</param>
    public SelectedObjectCondition(INotifySelectedObjectChanged<T> notifySelectedObjectChanged, Predicate<T> predicate, string description) : base(description)
    {
        ArgumentGuard.ThrowIfNull(notifySelectedObjectChanged);
        ArgumentGuard.ThrowIfNull(predicate);

        this.predicate = predicate;
        this.notifySelectedObjectChanged = notifySelectedObjectChanged;

        // The subscription is kept for the lifetime of the source, so this condition lives as long
        // as the source does.
        notifySelectedObjectChanged.SelectedObjectChanged += this.NotifySelectedObjectChanged_SelectedObjectChanged;
        // Property changes on the current selection are wired first, so edits to the selected
        // record re-evaluate the predicate.
        this.WirePropertyChanged();
        this.EvaluateState();
    }

    /// <summary>
    /// Wires the 'PropertyChanged'-event of a selected object.
    /// </summary>
    private void WirePropertyChanged()
    {
        // The handler is detached from the previous selection before switching, so it does not
        // keep reacting to records no longer selected.
        if (this.selectedObject != null)
        {
            this.selectedObject.PropertyChanged -= this.SelectedObject_PropertyChanged;
        }

        // A selection that does not implement INotifyPropertyChanged is still evaluated, but only
        // when the selection itself changes.
        if (this.notifySelectedObjectChanged.SelectedObject is INotifyPropertyChanged selectedObject)
        {
            this.selectedObject = selectedObject;
            selectedObject.PropertyChanged += this.SelectedObject_PropertyChanged;
        }
        else
        {
            this.selectedObject = null;
        }
    }

    /// <summary>
    /// Evaluates if the condition is met.
    /// </summary>
    private void EvaluateState()
    {
        T selectedObject = this.notifySelectedObjectChanged.SelectedObject;
        // A null selection is always false and the predicate is never called with null.
        this.State = selectedObject != null && this.predicate(selectedObject);
    }

    /// <summary>
    /// Handles the 'SelectedObjectChanged' event in order to (un)wire the 'PropertyChanged'-event of the underlying object.
    /// </summary>
    private void NotifySelectedObjectChanged_SelectedObjectChanged(object sender, EventArgs e)
    {
        // Rewiring must happen before evaluation so that later edits to the new selection are
        // observed.
        this.WirePropertyChanged();
        this.EvaluateState();
    }

    /// <summary>
    /// Handles the 'PropertyChanged'-event of the underlying object.
    /// </summary>
    private void SelectedObject_PropertyChanged(object sender, PropertyChangedEventArgs e) => this.EvaluateState();
}
