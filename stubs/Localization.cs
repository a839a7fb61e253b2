// Stand-in for the framework's localization service: it holds no translations.
using System.Globalization;

namespace Bravevia.Phoenix.Localization
{
    public static class Localizer
    {
        /// <summary>
        /// The text for the key; with no translations that is always the default.
        /// </summary>
        public static string LS(string key, string defaultValue)
        {
            return defaultValue;
        }

        /// <summary>
        /// The two-letter name of the current UI language.
        /// </summary>
        public static string Lang
        {
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; }
        }
    }
}
