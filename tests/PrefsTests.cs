/*
 * Checks that consent and the chosen language persist. A fresh ConsentStore or Localization reads
 * back what the shared Instance wrote. Text lookup falls back from the chosen language to English,
 * then to the key itself.
 */
using SyveZa.Services;
using Xunit;

namespace SyveZa.Tests;

/// <summary>Consent and language, kept in the data folder.</summary>
public class PrefsTests
{
    [Fact]
    public void AcceptedConsentSurvives()
    {
        ConsentStore.Instance.Accept();
        Assert.True(ConsentStore.Instance.Accepted);
        Assert.True(ConsentStore.IsAcceptedSync());
        // A new instance also reports acceptance, so the choice was stored and not only held in
        // memory.
        Assert.True(new ConsentStore().Accepted);
    }

    [Fact]
    public void ChosenLanguageGivesItsCodeAndText()
    {
        var l = Localization.Instance;
        try
        {
            l.SetLanguage(Localization.Language.ChineseSimplified);
            Assert.Equal("zh-Hans", new Localization().CodeForCurrent);
            Assert.Equal("登录", l.Get("login.signin"));

            l.SetLanguage(Localization.Language.System);
            // Choosing the system language stores an empty code.
            Assert.Equal("", new Localization().CodeForCurrent);
        }
        finally
        {
            // Puts English back so that later tests, which run one at a time, see English.
            l.SetLanguage(Localization.Language.English);
        }
    }

    [Fact]
    public void MissingKeyFallsBackToEnglishThenTheKey()
    {
        var l = new Localization();
        l.SetLanguage(Localization.Language.ChineseSimplified);
        // The key goes into the English table only, so the Chinese lookup has to fall back to it.
        // The finally block removes it so the shared table is left as it was.
        Strings.En["test.only"] = "English only";
        try
        {
            Assert.Equal("English only", l.Get("test.only"));
            // A key found in neither table comes back as the key text itself.
            Assert.Equal("no.such.key", l.Get("no.such.key"));
        }
        finally
        {
            Strings.En.Remove("test.only");
            l.SetLanguage(Localization.Language.English);
        }
    }
}
