/*
 * Factory preloaded with builders for standard WPF controls: text boxes for numbers and strings, a
 * combo box for enums, a date picker for DateTime.
 */
using System;
using System.Windows;

namespace Evvovio.UI.Wpf.ControlBuilder.Microsoft
{
	public class MicrosoftControlBuilderFactory : ControlBuilderFactoryBase
	{
		public MicrosoftControlBuilderFactory()
		{
			IControlBuilder numericControlBuilder = new NumericControlBuilder();

			// One builder instance serves all numeric types, and each registration also covers its
			// nullable form, e.g. int?.
			RegisterControlBuilderByMemberType(typeof(int),     numericControlBuilder);
			RegisterControlBuilderByMemberType(typeof(long),    numericControlBuilder);
			RegisterControlBuilderByMemberType(typeof(decimal), numericControlBuilder);
			RegisterControlBuilderByMemberType(typeof(float),   numericControlBuilder);
			RegisterControlBuilderByMemberType(typeof(double),  numericControlBuilder);

			RegisterControlBuilderByMemberType(typeof(string), new TextControlBuilder());
			RegisterControlBuilderByMemberType(typeof(Enum), new EnumControlBuilder());
			RegisterControlBuilderByMemberType(typeof(DateTime), new DateTimeControlBuilder());
		}
	}
}
