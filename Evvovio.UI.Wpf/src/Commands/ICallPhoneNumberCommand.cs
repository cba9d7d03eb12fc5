/*
 * Adds no members to ICommand and only gives the phone-number call command a type of its own.
 */
using System.Windows.Input;

namespace Evvovio.UI.Wpf.Commands
{
	public interface ICallPhoneNumberCommand : ICommand
	{
	}
}
