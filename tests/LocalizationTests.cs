/*
 * Checks that a newly chosen language takes effect only at the next start: the choice is stored, a
 * restart is flagged, and a fresh application domain reads it as current. Choosing the current
 * language again clears the flag, and the earlier choice is put back whatever happens.
 */
using System;
using MCLocalization;
using Xunit;

namespace Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void NewLanguageTakesEffectAtNextStart()
        {
            string chosenBefore = LanguageManager.GetNewLanguage();
            // Picks whichever of the two languages is not current, so the choice always differs
            // from it.
            string other = LanguageManager.GetCurrentLanguage() == "de-DE" ? "fr-FR" : "de-DE";
            try
            {
                // The friendly-name round trip must give back the same culture name.
                LanguageManager.SetNewLanguage(LanguageManager.GetNonFriendlyLanguageName(LanguageManager.GetFriendlyLanguageName(other)));
                Assert.Equal(other, LanguageManager.GetNewLanguage());
                Assert.NotEqual(other, LanguageManager.GetCurrentLanguage());
                Assert.True(LanguageManager.MustRestartApplication());
                Assert.Equal(other, CurrentLanguageAtNextStart());

                LanguageManager.SetNewLanguage(LanguageManager.GetCurrentLanguage());
                Assert.False(LanguageManager.MustRestartApplication());
            }
            finally
            {
                // Restores the previous choice even when an assertion failed.
                LanguageManager.SetNewLanguage(chosenBefore);
            }
        }

        // A new application domain stands for the next start of the program.
        private static string CurrentLanguageAtNextStart()
        {
            AppDomain nextStart = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs ReadCurrentLanguage inside the new domain, which passes its
                // answer back as domain data.
                nextStart.DoCallBack(ReadCurrentLanguage);
                return (string)nextStart.GetData("language");
            }
            finally
            {
                AppDomain.Unload(nextStart);
            }
        }

        private static void ReadCurrentLanguage()
        {
            AppDomain.CurrentDomain.SetData("language", LanguageManager.GetCurrentLanguage());
        }
    }
}
