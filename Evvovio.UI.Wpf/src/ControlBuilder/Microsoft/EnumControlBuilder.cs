/*
 * Builds a combo box listing every value of the member's enum type, with the selection bound to
 * the member value and the read-only state bound when a binding is given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Evvovio.Core;
using Evvovio.Metadata;

namespace Evvovio.UI.Wpf.ControlBuilder.Microsoft
{
	public class EnumControlBuilder : IControlBuilder
	{
		public FrameworkElement BuildControl(MemberMetadata memberMetadata, Bindings bindings)
		{
			ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));
			ArgumentGuard.ThrowIfNull(bindings, nameof(bindings));

			// Enum.GetValues throws for a non-enum type, so a nullable enum member uses its underlying enum type.
			var control = new ComboBox
			{
				ItemsSource = Enum.GetValues(Nullable.GetUnderlyingType(memberMetadata.MemberType) ?? memberMetadata.MemberType)
			};

			// With no SelectedValuePath, the selected value is the item itself, the enum value.
			control.SetBinding(Selector.SelectedValueProperty, bindings.DataBinding);

			if (bindings.IsReadonlyBinding != null)
			{
				control.SetBinding(ComboBox.IsReadOnlyProperty, bindings.IsReadonlyBinding);
			}

			return control;
		}
	}
}
