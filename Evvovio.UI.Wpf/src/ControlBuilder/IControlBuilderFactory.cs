/*
 * Looks up the IControlBuilder for a member's metadata, which may find none, and builds that
 * member's bound edit control.
 */
using System.Windows;

using Evvovio.Metadata;

namespace Evvovio.UI.Wpf.ControlBuilder
{
	public interface IControlBuilderFactory
	{
		FrameworkElement BuildControl(MemberMetadata memberMetadata, Bindings bindings);

		IControlBuilder? GetControlBuilder(MemberMetadata memberMetadata);
	}
}
