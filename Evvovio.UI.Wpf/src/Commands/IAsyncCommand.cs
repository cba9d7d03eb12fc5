using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Evvovio.UI.Wpf.Commands
{
	/// <summary>
	/// A command whose execution runs as a task; TaskInfo watches the current run.
	/// </summary>
	public interface IAsyncCommand : ICommand, INotifyPropertyChanged
	{
		TaskInfo TaskInfo { get; }

		Task ExecuteAsync(object parameter);
	}
}
