namespace Evvovio.Core.Conditions;

using Evvovio.Core.Localization;
using System;

/// <inheritdoc />
/// <summary>
/// Represents a condition evaluation whether an object is selected.
/// </summary>
/// <typeparam name="T">The type of the selected objects.</typeparam>
public class SelectedObjectNullCondition<T> : ConditionBase where T : class
{
    private static readonly ILocalizationService Localizer = Core.Localizer.Instance;

    private readonly INotifySelectedObjectChanged<T> notifySelectedObjectChanged;

    /// <summary>
    /// Creates an instance of the 'SelectedObjectNullCondition' class
    /// </summary>
    /// <param name="notifySelectedObjectChanged">The underlying source to check.</param>
    public SelectedObjectNullCondition(INotifySelectedObjectChanged<T> notifySelectedObjectChanged) : base(SelectedObjectNullCondition<T>.Localizer.Localize("Kein Datensatz ausgewählt"))
    {
        ArgumentGuard.ThrowIfNull(notifySelectedObjectChanged);

        this.notifySelectedObjectChanged = notifySelectedObjectChanged;

        notifySelectedObjectChanged.SelectedObjectChanged += this.NotifySelectedObjectChanged_SelectedObjectChanged;

        // State is true while nothing is selected. This relies only on selection change events,
        // not on edits to the record.
        this.State = this.notifySelectedObjectChanged.SelectedObject == null;
    }

    private void NotifySelectedObjectChanged_SelectedObjectChanged(object sender, EventArgs e) => this.State = this.notifySelectedObjectChanged.SelectedObject == null;
}
