using System.CodeDom.Compiler;
using Evvovio.Core.Localization;

namespace Evvovio.Core
{
	/// <summary>
	/// This class gives access to the translation files and allows to translate the text.
	/// </summary>
	[GeneratedCode("SampleCodeGenerator", "1.0.0.0")]
	internal sealed class Localizer
	{
		// Prevent instantiation of this class
		private Localizer() {}

		/// <summary>
		/// The instance of the localization service via which the text lookup can be performed.
		/// <para>When the localization service cannot find a text for the specified name or uses the name as text directly then the text provided by the default culture (e. g. en-US) is used instead.</para>
		/// <para>When there is still no matching text then the name is used instead.</para>
		/// <para>For texts containing placeholders use composite formatting.</para>
		/// </summary>
		public static ILocalizationService Instance
		{
			get { return LazyLocalizer.Value; }
		}

		private static readonly System.Lazy<ILocalizationService> LazyLocalizer = new System.Lazy<ILocalizationService>(
			() => LocalizationService.ForAssemblyOf<Localizer>(),
			isThreadSafe: true
		);
	}
}
