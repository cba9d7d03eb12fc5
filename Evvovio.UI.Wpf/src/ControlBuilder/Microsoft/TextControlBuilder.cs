/*
 * Builds a TextBox for a string member, shaped by its metadata attributes: a maximum length, and a
 * string format that turns on multi-line input or forced casing; the text and read-only state are
 * then bound.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Evvovio.Core;
using Evvovio.Metadata;
using Evvovio.Metadata.Attributes;

namespace Evvovio.UI.Wpf.ControlBuilder.Microsoft
{
	public class TextControlBuilder : IControlBuilder
	{
		public FrameworkElement BuildControl(MemberMetadata memberMetadata, Bindings bindings)
		{
			ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));
			ArgumentGuard.ThrowIfNull(bindings, nameof(bindings));

			// SingleOrDefault throws when more than one StringFormatAttribute is present.
			StringFormat? stringFormat = memberMetadata.Attributes.OfType<StringFormatAttribute>().SingleOrDefault()?.Format;
			// Only an error-level length rule with a positive maximum limits typing, and the first
			// such attribute is used; e.g. a warning-level limit of 50 is ignored.
			int? maximumLength = memberMetadata.Attributes.OfType<StringLengthAttribute>().FirstOrDefault(x => x.MaximumLength > 0 && x.ValidationLevel == ValidationLevel.Error)?.MaximumLength;

			var control = new TextBox();

			if (maximumLength.HasValue)
			{
				control.MaxLength = maximumLength.Value;
			}

			if (stringFormat != null)
			{
				switch (stringFormat.Value)
				{
					case StringFormat.LongText:
						control.AcceptsReturn = true;
						control.AcceptsTab = true;
						break;
					case StringFormat.Uppercase:
						control.CharacterCasing = CharacterCasing.Upper;
						break;
					case StringFormat.Lowercase:
						control.CharacterCasing = CharacterCasing.Lower;
						break;
				}
			}

			control.SetBinding(TextBox.TextProperty, bindings.DataBinding);

			if (bindings.IsReadonlyBinding != null)
			{
				control.SetBinding(TextBoxBase.IsReadOnlyProperty, bindings.IsReadonlyBinding);
			}

			return control;
		}
	}
}
