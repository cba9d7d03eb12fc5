using Evvovio.Core;

namespace Evvovio.BusinessModel.Extensions
{
	/// <summary>
	//	Extensions von <see cref="IKürzel"/>
	/// </summary>
	public static class KürzelExtensions
	{
		/// <summary>
		/// Gibt das Kürzel für die aktuelle UI-Kultur zurück
		//	oder das Std.-Kürzel.
		/// </summary>
		/// <param name="kürzel"></param>
		/// <returns></returns>
		public static string GetCurrentUiCultureKürzel( this IKürzel kürzel )
		{
			ArgumentGuard.ThrowIfNull( kürzel, nameof( kürzel ) );
			
			// Only the two-letter language of the current UI culture counts, so every regional
			// variant of German, English or Croatian is handled alike. Any other language falls to
			// the English label.
			string kürzelVar = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
			{
				"en" => kürzel.KurzEnglisch,
				"de" => kürzel.Kurz,
				"hr" => kürzel.KurzKroatisch,
				_ => kürzel.KurzEnglisch
			};

			// Only null falls back to the German label; an empty string is returned as is. For
			// German UI both operands are Kurz, so the result may still be null.
			return kürzelVar ?? kürzel.Kurz;
		}
        /// <summary>
        /// Gibt den Text für die aktuelle UI-Kultur zurück
        //	oder der Std.-Text.
        /// </summary>
        /// <param name="kürzel"></param>
        /// <returns></returns>
        public static string GetCurrentUiCultureText( this IKürzel kürzel )
		{
			ArgumentGuard.ThrowIfNull( kürzel, nameof( kürzel ) );
			
			string textVar = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
			{
				"en" => kürzel.TextEnglisch,
                "de" => kürzel.Text,
                "hr" => kürzel.TextKroatisch,
                _ => kürzel.TextEnglisch
			};

			// Only null falls back to the German Text; an empty translation is returned unchanged.
			return textVar ?? kürzel.Text;
		}
	}
}  //	Extensions
