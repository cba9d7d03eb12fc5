/*
 * Shared command that opens a mailto: link through the shell so the default mail program starts
 * for the given address. Only string or EmailAddress parameters are accepted; a launch failure is
 * shown in a message box rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using Evvovio.Core.ComponentModel;
using Evvovio.Core.Localization;


namespace Evvovio.UI.Wpf.Commands
{
	public class MailToCommand : IMailToCommand
	{
		private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;

		public static readonly MailToCommand Instance = new MailToCommand();

		public event EventHandler? CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		/// <summary>
		/// The private constructor leaves Instance as the only way to obtain the command.
		/// </summary>
		private MailToCommand()
		{
		}

		public bool CanExecute(object parameter) => parameter is string || parameter is EmailAddress;

		public void Execute(object parameter)
		{
			try
			{
				Process.Start(new ProcessStartInfo("mailto:" + parameter) { UseShellExecute = true });
			}
			catch (Win32Exception exc)
			{
				MessageBox.Show(Localizer.Localize("Fehler beim Öffnen des Email-Programs: ") + exc.Message);
			}
		}
	}
}
