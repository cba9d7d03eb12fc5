/*
 * Combines an optional predicate with the inherited condition list in CanExecute. SetAction can
 * swap both delegates at any time, which AsyncCancellableRelayCommand uses to arm and disarm its
 * cancel command. While a predicate is set, the command listens to
 * CommandManager.RequerySuggested, because the predicate's result changes without notice and can
 * only be re-queried.
 */
using System;
using System.Windows.Input;

using Evvovio.Core;
using Evvovio.Core.Localization;

using Evvovio.UI.Wpf.Localization;

namespace Evvovio.UI.Wpf.Commands
{
	/// <summary>
	/// A command whose sole purpose is to relay its functionality to other
	/// objects by invoking delegates. The default return value for the CanExecute
	/// method is 'true'.
	/// </summary>
	public class RelayCommand : ConditionCommandBase
	{

		private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;

		private Action<object> executeAction;
		private Predicate<object>? canExecutePredicate;

		/// <summary>
		/// Constructor with execute action def.
		/// </summary>
		public RelayCommand(Action<object> executeAction, Predicate<object>? canExecutePredicate = null)
		{
			this.SetAction(executeAction, canExecutePredicate);
		}

		/// <summary>
		/// Constructor with execute action def.
		/// </summary>
		public RelayCommand(Action executeAction, Func<bool>? canExecuteFunction = null)
		{
			ArgumentGuard.ThrowIfNull(executeAction, nameof(executeAction));

			// A null function stays a null predicate, so no RequerySuggested subscription is made.
			Predicate<object>? canExecutePredicate = canExecuteFunction != null ? x => canExecuteFunction() : null;
			this.SetAction(x => executeAction(), canExecutePredicate);
		}

		public void SetAction(Action<object> executeAction, Predicate<object>? canExecutePredicate = null)
		{
			ArgumentGuard.ThrowIfNull(executeAction, nameof(executeAction));

			this.executeAction = executeAction;

			// The old handler is removed before the predicate is replaced, so repeated SetAction
			// calls never stack subscriptions; the check mirrors the subscribe condition below.
			if (this.canExecutePredicate != null)
			{
				CommandManager.RequerySuggested -= this.CommandManager_RequerySuggested;
			}

			this.canExecutePredicate = canExecutePredicate;
			// Raised on every swap so bound controls re-evaluate at once, e.g. a cancel button
			// enabling when a run starts.
			this.OnCanExecuteChanged();

			if (canExecutePredicate != null)
			{
				CommandManager.RequerySuggested += this.CommandManager_RequerySuggested;
			}
		}

		public override bool CanExecute(object parameter)
		{
			bool baseCanExecute = base.CanExecute(parameter);
			bool addCanExecute = this.canExecutePredicate == null || this.canExecutePredicate(parameter);

			return baseCanExecute && addCanExecute;
		}

		protected override void ExecuteCommand(object parameter)
		{
			// Guards direct Execute calls; the exception is handled by the base Execute.
			if (!this.CanExecute(parameter)) throw new InvalidOperationException(Localizer.Localize("Command cannot be executed"));
			this.executeAction(parameter);
		}

		private void CommandManager_RequerySuggested(object? sender, EventArgs e)
		{
			this.OnCanExecuteChanged();
		}
	}
}
