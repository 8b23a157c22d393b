using System;
using System.Globalization;

namespace SyveZa.Services;

/// <summary>
/// The language choice, kept in the data folder, and the text of a key in the language in force.
/// </summary>
public class Localization
{
    public enum Language { System, English, ChineseSimplified }

    private const string FileName = "language";
    private static readonly Lazy<Localization> _instance = new(() => new Localization());
    public static Localization Instance => _instance.Value;

    public Language Current { get; private set; }

    public Localization()
    {
        Current = DataFolder.Read(FileName) switch
        {
            "en-US"   => Language.English,
            "zh-Hans" => Language.ChineseSimplified,
            _         => Language.System,
        };
    }

    /// <summary>"" when following the system, else the code App gives PrimaryLanguageOverride.</summary>
    public string CodeForCurrent => Current switch
    {
        Language.English           => "en-US",
        Language.ChineseSimplified => "zh-Hans",
        _                          => "",
    };

    public void SetLanguage(Language language)
    {
        Current = language;
        DataFolder.Write(FileName, CodeForCurrent);
    }

    private bool IsChinese => Current == Language.ChineseSimplified
        || (Current == Language.System && CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh");

    /// <summary>
    /// The Chinese text when Chinese is in force and has the key, else the English text, else the
    /// key itself.
    /// </summary>
    public string Get(string key) =>
        (IsChinese && Strings.ZhHans.TryGetValue(key, out var text)) || Strings.En.TryGetValue(key, out text) ? text : key;
}
