/*
 * Builds a DatePicker whose selected date is bound to the member's data binding; the member
 * metadata is not used.
 */
using System.Windows;
using System.Windows.Controls;

using Evvovio.Core;
using Evvovio.Metadata;

namespace Evvovio.UI.Wpf.ControlBuilder.Microsoft
{
	public class DateTimeControlBuilder : IControlBuilder
	{
		public FrameworkElement BuildControl(MemberMetadata memberMetadata, Bindings bindings)
		{
			ArgumentGuard.ThrowIfNull(bindings, nameof(bindings));

			FrameworkElement control = new DatePicker();
			control.SetBinding(DatePicker.SelectedDateProperty, bindings.DataBinding);

			return control;
		}
	}
}
