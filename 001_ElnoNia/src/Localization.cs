#region Using Directives

using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// Gives every text the program shows in the language of the current culture. The texts come
    /// from the string resource RENROTOR_Trans: a JSON object whose property names are cultures,
    /// either a language ("en") or a language and country ("fr-CA"), each mapping a text key to
    /// its text. A culture with no texts of its own, and a key its texts lack, fall back to English.
    /// </summary>
    public sealed class Localization
    {
        private const string FallbackCulture = "en";

        private static readonly Localization instance = new Localization();

        private Dictionary<string, Dictionary<string, string>> translations;
        private Dictionary<string, string> currentTexts;

        private Localization()
        {
        }

        /// <summary>
        /// The one instance the pages share; Initialize must run before the first lookup.
        /// </summary>
        public static Localization Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Loads the table and picks the texts for lang and country ("en", "US"), else for lang
        /// alone, else English.
        /// </summary>
        public void Initialize(string lang, string country)
        {
            translations = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Properties.Resources.RENROTOR_Trans);
            if (!translations.TryGetValue(lang + "-" + country, out currentTexts) && !translations.TryGetValue(lang, out currentTexts))
            {
                currentTexts = translations[FallbackCulture];
            }
        }

        /// <summary>
        /// Returns the text for key in the current culture, else in English; a key with no text at
        /// all is returned as it is.
        /// </summary>
        public string GetTranslationFromKey(string key)
        {
            string text;
            if (currentTexts.TryGetValue(key, out text) || translations[FallbackCulture].TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }
    }
}
