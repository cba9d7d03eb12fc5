/*
 * Base for commands whose CanExecute is the combined state of a list of conditions joined by AND.
 * A change of the combined condition raises CanExecuteChanged, and Execute calls the derived
 * ExecuteCommand, sending exceptions to ErrorHandler when set or logging them otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using Serilog;

using Evvovio.Core;
using Evvovio.Core.Conditions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;

using Evvovio.UI.Wpf.Localization;

namespace Evvovio.UI.Wpf.Commands
{
	public abstract class ConditionCommandBase : ICommand
	{
		private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;
		private static ILogger log = Serilog.Log.Logger.ForCurrentClass();

		public event EventHandler? CanExecuteChanged;

		private readonly CombinedConditionBase condition;

		protected ConditionCommandBase()
		{
			this.condition = new AndCondition(true);

			// This subscription is what keeps CanExecuteChanged in step with changes of the
			// combined condition.
			this.condition.PropertyChanged += Conditions_PropertyChanged;
		}

		public ICollection<ICondition> Conditions => this.condition.Conditions;

		public Action<Exception>? ErrorHandler { get; set; }

		public virtual bool CanExecute(object parameter)
		{
			return this.condition.State;
		}

		public void Execute(object parameter)
		{
			try
			{
				this.ExecuteCommand(parameter);
			}
			catch (Exception ex) when (ErrorHandler != null)
			{
				// Exceptions end here or in the logging branch below, so an exception from
				// ExecuteCommand does not leave Execute.
				ErrorHandler(ex);
			}
			catch (Exception ex)
			{
				log.Error(ex, Localizer.Localize("Error while executing command."));
			}
		}

		//This method raises event. we have to call this method whenever canexecute is changed.
		protected virtual void OnCanExecuteChanged()
		{
			this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		protected abstract void ExecuteCommand(object parameter);

		private void Conditions_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			this.OnCanExecuteChanged();
		}
	}
}
