using System.Windows;

using Evvovio.Metadata;

namespace Evvovio.UI.Wpf.ControlBuilder
{
	/// <summary>
	/// Creates the edit control for one member and attaches the given bindings to it.
	/// </summary>
	public interface IControlBuilder
	{
		FrameworkElement BuildControl(MemberMetadata memberMetadata, Bindings bindings);
	}
}
