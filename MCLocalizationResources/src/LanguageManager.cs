using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MCLocalization
{
    /// <summary>
    /// The user's language (a culture name such as "en-US"). The language chosen is kept in a file in the
    /// user's application-data folder; the current language is the one read at start, a new choice takes
    /// effect at the next start.
    /// </summary>
    public static class LanguageManager
    {
        private const string DefaultLanguage = "en-US";

        private static readonly string LanguageFile = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "MCLocalization", "language.txt");

        private static readonly string CurrentLanguage = ReadLanguage();

        /// <summary>The language of this run.</summary>
        public static string GetCurrentLanguage()
        {
            return CurrentLanguage;
        }

        /// <summary>The language chosen for the next start.</summary>
        public static string GetNewLanguage()
        {
            return ReadLanguage();
        }

        public static void SetNewLanguage(string culture)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LanguageFile));
            File.WriteAllText(LanguageFile, culture);
        }

        public static bool MustRestartApplication()
        {
            return GetNewLanguage() != GetCurrentLanguage();
        }

        public static List<string> GetFriendlyLanguageNameList(List<string> cultures)
        {
            return cultures.Select(GetFriendlyLanguageName).ToList();
        }

        public static string GetFriendlyLanguageName(string culture)
        {
            return new CultureInfo(culture).NativeName;
        }

        public static string GetNonFriendlyLanguageName(string friendlyName)
        {
            return CultureInfo.GetCultures(CultureTypes.AllCultures).First(c => c.NativeName == friendlyName).Name;
        }

        private static string ReadLanguage()
        {
            return File.Exists(LanguageFile) ? File.ReadAllText(LanguageFile).Trim() : DefaultLanguage;
        }
    }
}
