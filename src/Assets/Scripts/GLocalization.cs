/*
 * Names the localization data file and lists the supported languages. For each language it records
 * an English name, a native name, a Steam API language code, a name for the localization service,
 * and a bugBestFit flag. The class carries the MoonSharp user-data attribute, so it is registered
 * for Lua scripts.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;

//Manage the list of languages
[GlobalData]
[MoonSharpUserData]
public static class GLoc
{
    public static string filename = "Localization/PlanB_Localization.txt";

    public class LanguageName
    {
        public string english;
        public string native;
        public string steamAPI;
        public string localizeDirect;
        /// <summary>
        /// Set to true for four entries: both Chinese variants, Japanese and Korean.
        /// </summary>
        public bool bugBestFit;

        public LanguageName(string english_, string native_, string steamApi_, string localizeDirect_, bool bugBestFit_ = false)
        {
            this.english = english_;
            this.native = native_;
            this.steamAPI = steamApi_;
            this.localizeDirect = localizeDirect_;
            this.bugBestFit = bugBestFit_;
        }

        /// <summary>
        /// Returns true only for the codes schinese, tchinese and japanese. Korean ("koreana") is
        /// not included, even though its bugBestFit flag is set.
        /// </summary>
        public bool IsWithoutSpace()
        {
            return (steamAPI == "schinese" || steamAPI == "tchinese" || steamAPI == "japanese");
        }
    }

    /// <summary>
    /// Lookups elsewhere can match on any of the four name fields, so each string must stay exactly
    /// as written. The localizeDirect values differ from the English ones in several entries, for
    /// example "Chinese (Traditional, Taiwan)" and "French (France)".
    /// </summary>
    public static List<LanguageName> langages = new List<LanguageName>() 
    {
        new LanguageName(english_: "English", native_: "English", steamApi_: "english", localizeDirect_: "English"),
        new LanguageName(english_: "Chinese(Simplified)", native_: "简体中文", steamApi_: "schinese", localizeDirect_: "Chinese (Simplified)", bugBestFit_:true),
        new LanguageName(english_: "Chinese (Traditional)", native_: "繁體中文", steamApi_: "tchinese", localizeDirect_: "Chinese (Traditional, Taiwan)", bugBestFit_:true),
        new LanguageName(english_: "Czech", native_: "čeština", steamApi_: "czech", localizeDirect_: "Czech"),
        new LanguageName(english_: "French", native_: "Français", steamApi_: "french", localizeDirect_: "French (France)"),
        new LanguageName(english_: "German", native_: "Deutsch", steamApi_: "german", localizeDirect_: "German"),
        new LanguageName(english_: "Italian", native_: "Italiano", steamApi_: "italian", localizeDirect_: "Italian"),
        new LanguageName(english_: "Japanese", native_: "日本語", steamApi_: "japanese", localizeDirect_: "Japanese", bugBestFit_:true),
        new LanguageName(english_: "Korean", native_: "한국어", steamApi_: "koreana", localizeDirect_: "Korean", bugBestFit_:true),
        new LanguageName(english_: "Polish", native_: "Polski", steamApi_: "polish", localizeDirect_: "Polish"),
        new LanguageName(english_: "Portuguese-Brazil", native_: "Português-Brasil", steamApi_: "brazilian", localizeDirect_: "Portuguese (Brazil)"),
        new LanguageName(english_: "Russian", native_: "Русский", steamApi_: "russian", localizeDirect_: "Russian"),
        new LanguageName(english_: "Spanish", native_: "Español", steamApi_: "spanish", localizeDirect_: "Spanish (Spain)"),
        new LanguageName(english_: "Thai", native_: "ไทย", steamApi_: "thai", localizeDirect_: "Thai"),
        new LanguageName(english_: "Turkish", native_: "Türkçe", steamApi_: "turkish", localizeDirect_: "Turkish"),
        new LanguageName(english_: "Ukrainian", native_: "Українська", steamApi_: "ukrainian", localizeDirect_: "Ukrainian")
    };
}
