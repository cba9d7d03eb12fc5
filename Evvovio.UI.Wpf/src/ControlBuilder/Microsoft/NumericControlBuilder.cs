/*
 * Builds a WPF TextBox for a member, binding its text to the data binding and, when one is
 * supplied, its read-only state to a second binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Evvovio.Core;
using Evvovio.Metadata;

namespace Evvovio.UI.Wpf.ControlBuilder.Microsoft
{
	public class NumericControlBuilder : IControlBuilder
	{
		public FrameworkElement BuildControl(MemberMetadata memberMetadata, Bindings bindings)
		{
			ArgumentGuard.ThrowIfNull(bindings, nameof(bindings));

			FrameworkElement control = new TextBox();
			control.SetBinding(TextBox.TextProperty, bindings.DataBinding);

			// With no read-only binding, the TextBox stays editable.
			if (bindings.IsReadonlyBinding != null)
			{
				control.SetBinding(TextBoxBase.IsReadOnlyProperty, bindings.IsReadonlyBinding);
			}

			return control;
		}
	}
}
