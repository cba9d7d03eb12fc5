using Evvovio.Core;
using Evvovio.Core.Conditions;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Data;
using Evvovio.Metadata;
using Evvovio.UI.Wpf.Commands;
using Evvovio.UI.Wpf.Extensions;
using Evvovio.UI.Wpf.Localization;
using Evvovio.Validation;

using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.UI.Wpf.ViewModels;

/// <summary>
/// Edits one entity of type T within its own data context, which the view model disposes when its
/// view closes.
/// </summary>
public class EditableViewModel<T> : WindowViewModelBase, INotifySelectedObjectChanged<T> where T : class
{
    private T dataObject;

    private readonly CustomCondition isCurrentlySavingCondition =
        new          CustomCondition(Localizer.Localize("Data object is currently being saved."));

    private readonly CustomCondition isDataObjectSetCondition = new(Localizer.Localize("Object selected"));

    private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

    public EditableViewModel
        (IServiceProvider serviceProvider)
        : base(serviceProvider)
    {
        ArgumentGuard.ThrowIfNull(serviceProvider);

        Context = serviceProvider.GetRequiredService<IDataContext>();

        NewItemCommand = RelayCommandBuilder
            .RelayCommand(OnNewItem, null);

        SaveItemCommand = RelayCommandBuilder
            .RelayCommand(OnSaveItem, null)
            .WithConditions(
                isCurrentlySavingCondition.Not //disable the 'save' button if the user is currently saving changes to the data object.
            );

        DeleteItemCommand = RelayCommandBuilder
            .RelayCommand(OnDeleteItem, null)
            .WithConditions(
                isDataObjectSetCondition //only enabled if there is a data object to delete.
            );

        ResetItemCommand = RelayCommandBuilder
            .RelayCommand(OnResetItem, null)
            .WithConditions(
                isDataObjectSetCondition //only enabled if there is a data object to be reset.
            );
    }

    /// <summary>
    ///     This event is invoked whenever the DataObject is updated in any way.
    /// </summary>
    public event EventHandler SelectedObjectChanged;

    public virtual T DataObject
    {
        get { return dataObject; }
        set
        {
            // The condition is refreshed even when the value does not change, so it always matches
            // whether an object is set.
            isDataObjectSetCondition.State = value != null;

            if (dataObject != value)
            {
                // The previous object is detached so that a later save in this context no longer
                // includes its pending changes.
                if (dataObject != null)
                {
                    if (Context.ChangeTracker.Entity(dataObject).State != EntityState.Detached)
                        Context.ChangeTracker.Entity(dataObject).State = EntityState.Detached;
                }

                if (value != null)
                {
                    // An object already tracked is left as it is; only a detached one is attached,
                    // because attaching it twice would fail.
                    if (Context.ChangeTracker.Entity(value).State == EntityState.Detached)
                        Context.Attach(value);
                }

                // Objects that validate themselves are given the metadata and validator services
                // before anyone sees them through the change notifications.
                if (value is IValidatorServiceObject validatorObject)
                {
                    var metadataService  = ServiceProvider.GetRequiredService<IMetadataService>();
                    var validatorService = ServiceProvider.GetRequiredService<IValidatorService>();

                    if (metadataService != null && validatorService != null)
                        validatorObject.SetValidatorService(metadataService, validatorService);
                }

                dataObject = value;

                OnPropertyChanged(nameof(DataObject));
                SelectedObjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public T SelectedObject => DataObject;

    public ConditionCommandBase NewItemCommand { get; protected set; }

    public ConditionCommandBase SaveItemCommand { get; protected set; }

    public ConditionCommandBase DeleteItemCommand { get; protected set; }

    public ConditionCommandBase ResetItemCommand { get; protected set; }

    protected IDataContext Context { get; }

    protected ICondition IsDataObjectSetCondition => isDataObjectSetCondition;

    public override void OnViewClosed()
    {
        base.OnViewClosed();
        // The context belongs to this view model, so it is disposed together with the view; no
        // command may use it after closing.
        Context.Dispose();
    }

    /// <summary>
    ///     Creates new T via Context factory
    /// </summary>
    protected virtual void OnNewItem(object parameter)
    {
        DataObject = Context.Create<T>();
    }

    /// <summary>
    ///     Saves changes to DataContext, after preconditions are met
    /// </summary>
    protected virtual async void OnSaveItem(object parameter)
    {
        try
        {
            await SaveChanges().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ShowException(ex);
        }
    }

    /// <summary>
    ///     Delete the <see cref="DataObject" />
    /// </summary>
    protected virtual async void OnDeleteItem(object parameter)
    {
        // The delete only becomes final when SaveChanges succeeds; until then the entity stays
        // marked as deleted in the context.
        Context.Delete(DataObject);
        try
        {
            await SaveChanges().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            ShowException(ex);
        }
    }

    /// <summary>
    ///     Reset changes in DataContext by marking <see cref="DataObject" /> to be unchanged and raising a PropertyChanged event
    ///     for <see cref="DataObject" /> to update all data binding paths to this <see cref="DataObject" />
    /// </summary>
    protected virtual void OnResetItem(object parameter)
    {
        // Setting the state to Unchanged drops pending changes in the tracker; raising a change
        // notification makes bindings read the values again.
        Context.ChangeTracker.Entity(DataObject).State = EntityState.Unchanged;
        OnPropertyChanged(nameof(DataObject));
    }

    protected virtual async Task SaveChanges()
    {
        // The saving condition stays true until the await finishes, including when it throws, so
        // the save command cannot run twice at once.
        using (isCurrentlySavingCondition.TemporarilySetState(true))
        {
            // ConfigureAwait(true) resumes on the UI thread, because conditions and bindings are
            // updated after the save.
            await Context.SaveChangesAsync().ConfigureAwait(true);
        }
    }
}
