namespace Evvovio.Core.Conditions;

using System;

/// <summary>
/// A source of a selected object that notifies when the selection changes.
/// </summary>
/// <typeparam name="T">The type of the selected objects.</typeparam>
public interface INotifySelectedObjectChanged<T> where T : class
{
    /// <summary>
    /// Raised when <see cref="SelectedObject"/> changed.
    /// </summary>
    event EventHandler SelectedObjectChanged;

    /// <summary>
    /// Gets the selected object.
    /// </summary>
    T SelectedObject { get; }
}
