/*
 * Shared command that asks the shell to open a tel: link, so the system's registered telephony
 * handler takes over. Only string or PhoneNumber parameters are accepted, and a launch failure is
 * shown in a message box instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using Evvovio.Core.ComponentModel;
using Evvovio.Core.Localization;

using Evvovio.UI.Wpf.Localization;

namespace Evvovio.UI.Wpf.Commands
{
	public class CallPhoneNumberCommand : ICallPhoneNumberCommand
	{
		private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;

		public static readonly CallPhoneNumberCommand Instance = new CallPhoneNumberCommand();

		public event EventHandler? CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter) => parameter is string || parameter is PhoneNumber;

		public void Execute(object parameter)
		{
			try
			{
				// The parameter's text follows the scheme; shell execution is what lets the scheme
				// resolve to a handler.
				Process.Start(new ProcessStartInfo("tel:" + parameter) { UseShellExecute = true });
			}
			catch (Win32Exception exc)
			{
				MessageBox.Show(Localizer.Localize("Fehler beim Öffnen des Telefonprogramms: ") + exc.Message);
			}
		}
	}
}
