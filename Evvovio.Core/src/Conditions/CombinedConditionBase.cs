namespace Evvovio.Core.Conditions;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

/// <summary>
/// Combines multiple conditions.
/// </summary>
public abstract class CombinedConditionBase : ConditionBase
{
    /// <summary>
    /// Every add, remove or clear on this list, and every change event from a member, triggers
    /// re-evaluation through OnConditionChanged.
    /// </summary>
    private readonly ConditionList conditions;

    /// <summary>
    /// Gets a collection of the status of all underlying conditions.
    /// </summary>
    public ICollection<ICondition> Conditions => this.conditions;

    /// <summary>
    /// Evaluates the status based on the status of the underlying conditions.
    /// </summary>
    /// <returns>Indicates if the condition is 'true' or 'false'.</returns>
    protected abstract bool EvaluateState();

    /// <summary>
    /// Represents a combined condition.
    /// </summary>
    /// <param name="description">The description of the combined condition.</param>
    protected CombinedConditionBase(string description) : base(description)
    {
        // The callback is assigned before any item can be added, so the first insertion already
        // re-evaluates.
        this.conditions = new ConditionList
        {
            ConditionChanged = this.OnConditionChanged
        };
    }

    /// <summary>
    /// Called when the condition changed.
    /// </summary>
    private void OnConditionChanged() => this.State = this.EvaluateState();

    private class ConditionList : Collection<ICondition>
    {
        public Action ConditionChanged { get; set; }

        protected override void InsertItem(int index, ICondition item)
        {
            // The item is inserted before re-evaluating so that EvaluateState sees it. Adding the
            // same condition twice subscribes twice and then counts twice.
            base.InsertItem(index, item);

            item.PropertyChanged += this.Condition_PropertyChanged;
            this.CallConditionChanged();
        }

        protected override void RemoveItem(int index)
        {
            // The handler is unsubscribed before removal so that a removed condition can no longer
            // trigger re-evaluation.
            this[index].PropertyChanged -= this.Condition_PropertyChanged;
            base.RemoveItem(index);

            this.CallConditionChanged();
        }

        protected override void ClearItems()
        {
            // Handlers must be detached while the items are still enumerable, because
            // base.ClearItems drops them.
            foreach (ICondition condition in this)
            {
                condition.PropertyChanged -= this.Condition_PropertyChanged;
            }

            base.ClearItems();
            this.CallConditionChanged();
        }

        private void CallConditionChanged() => this.ConditionChanged?.Invoke();

        private void Condition_PropertyChanged(object sender, PropertyChangedEventArgs e) => this.CallConditionChanged();
    }
}
