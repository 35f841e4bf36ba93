/*
 * Loads a tab-separated localization table from streaming assets into a dictionary keyed by the
 * identifier column, then Localize fills each sentence's translation from the column of the
 * current language, falling back to the English column. Get and GetOrNull look sentences up by id
 * and optionally format them with arguments. ReplaceAutoTexts lets a component whose text is
 * written as "<id>" be translated the first time and re-translated later from the remembered id.
 * Load must run before any lookup. In the editor, every id that is read is recorded so
 * DebugAllUnusedSentences can list the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class SLoc : SSingleton<SLoc>
{
    /// <summary>
    /// Keyed by sentence id; Load clears it and refills it, and SetSentence adds or overwrites
    /// single entries.
    /// </summary>
    private Dictionary<string, CSentence>			_dicoLoc							= new Dictionary<string, CSentence>();
    /// <summary>
    /// Maps each component to the id taken from its "&lt;id&gt;" text, so later calls can translate
    /// it again without the original text.
    /// </summary>
    private Dictionary<Component, string>			_dicoAutoTextsComponents			= new Dictionary<Component,string>();

    // debug translations related
    HashSet<string> _debugSentencesUsed = new HashSet<string>();

    public Dictionary<string, CSentence> GetDico()
    {
        return _dicoLoc;
    }

    // used directly for planet mineral display title:
    public static void SetSentence(string id, params string[] words)
    {
        // The translation is not set here; it is filled when Localize runs, which picks a column
        // from the words list. For example, SetSentence("x", "a") stores the words "", "x", "a".
        CSentence sentence = new CSentence();
        sentence.id = id;
        sentence.words = words.ToList();
        sentence.words.Insert(0, "");				// insert two dummy words at beginning, if user want to change the language during get
        sentence.words.Insert(1, id);
        SSingleton<SLoc>.Inst._dicoLoc[id] = sentence;
    }

    private string GetValue(string id)
    {
        // A null or unknown id returns null, and callers turn that into a "< id >" placeholder or
        // null.
        if(id == null)
            return null;

        CSentence sentence;
        _dicoLoc.TryGetValue(id, out sentence);
        if (sentence == null)
        {
            return null;
        }

        sentence.ReplaceTags();

        if(Application.isEditor)
        {
            _debugSentencesUsed.Add(sentence.id);
        }

        return sentence.translation;
    }

    public static GLoc.LanguageName GetLanguage()
    {
        GLoc.LanguageName lang0 = SStore.Inst.GetLanguage(); // if in store the language is forced
        GLoc.LanguageName lang1 = GOptions.language.GetLanguage(); // if in game options the language is forced
        // A language forced in the game options takes priority over the one from the store; the
        // store value is used only when the options give null.
        return lang1 == null ? lang0 : lang1;
    }

    public static bool Exists(string id)
    {
        return Inst._dicoLoc.ContainsKey(id);
    }
    public static string GetOrNull(string id, params object[] args) // or max
    {
        // Unlike Get, an unknown id gives null here instead of the "< id >" placeholder, so
        // callers can test for existence and fetch in one call.
        if (id == null || Inst._dicoLoc.ContainsKey(id) == false)
            return null;

        return SLoc.Get(id, args);
    }

    public static string Get(string id)
    {
        string result = Inst.GetValue(id);
        if (result != null)
            return result;

        return "< " + id + " >";
    }

    public static string Get(string id, params object[] args)
    {
        string format = Inst.GetValue(id);
        string result = null;
        try
        {
            // If the format and the args do not match, for example "{0} of {1}" with a single
            // argument, string.Format throws, the error is logged and null is returned.
            result = (format == null ? "< " + id + " >" : string.Format(format, args));
        }
        catch (Exception e)
        {
            Debug.LogError("Error in loc string format id=" + id + " text=[" + format + "] ex=" + e.Message + " args.len=" + args.Length);
        }
        return result;
    }

    public void DebugAllUnusedSentences()
    {
        string str1 = ""; // only id
        string str2 = ""; // with sentence
        int count = 0;
        foreach (var sentence in _dicoLoc)
        {
            if (_debugSentencesUsed.Contains(sentence.Value.id) == false)
            {
                str1 += "\n" + sentence.Value.id;
                str2 += "\n" + sentence.Value.id + "\t" + sentence.Value.translation;
                ++count;
            }
        }

        Debug.Log(String.Format("{0}/{1} unused sentences (id only):{2}", count, _dicoLoc.Count, str1));
        Debug.Log(String.Format("{0}/{1} unused sentences:{2}", count, _dicoLoc.Count, str2));
    }

    public static void Localize()
    {
        GLoc.LanguageName language = GetLanguage();

        // The header row is itself stored as a sentence, because its identifier cell contains
        // "String Identifier". Its words are the column names, so looking up a language name in
        // them gives that language's column index.
        CSentence sentID = SLoc.Inst._dicoLoc["String Identifier"];
        int colidx               = sentID.words.IndexOf(language?.localizeDirect);
        int colId_English        = sentID.words.IndexOf("English");

        Debug.Log(SDebug.Tabs+"\t<color=lightblue> - Language=" + language?.steamAPI + " (store=" + SStore.Inst.GetLanguage()?.steamAPI + " options=" + GOptions.language.GetLanguage()?.steamAPI +
                ") colId=" + colidx + " englishColID=" + colId_English + " </color>");

        if (colidx == -1 || colId_English == -1)
            Debug.LogWarning("");

        string sentencesNoTranslation = null;
        foreach (var pair in SLoc.Inst._dicoLoc)
        {
            CSentence sentence = pair.Value;
            if (colidx >= 0)
            {
                if (colidx >= sentence.words.Count)
                    Debug.LogError("Col " + colidx + " not found cols.count=" + sentence.words.Count + " line=" + sentence.line);
                // A row shorter than the language column gets a null translation, and the English
                // fallback below then fills it.
                sentence.translation = colidx < sentence.words.Count ? sentence.words[colidx] : null;
            }

            if (sentence.translation == null || sentence.translation == "")
                sentence.translation = sentence.words[colId_English];
            // Ids that are still empty after the English fallback are collected, one per line, so
            // the warning can count them by counting newline characters.
            if(sentence.translation == null || sentence.translation == "")
                sentencesNoTranslation += "\n\t" + sentence.id;

        }
        if (sentencesNoTranslation != null)
            Debug.LogWarning(SDebug.Tabs + "- Missing " + sentencesNoTranslation.Count(x => x == '\n') + " texts:" + sentencesNoTranslation);
    }

    //
    //	Load()
    //
    public void Load()
    {
        // Load loc
        _dicoLoc.Clear();

        string[] lines = System.IO.File.ReadAllLines(Application.streamingAssetsPath + "/" + GLoc.filename);

        int colIDIndex = 0;
        int colLastIndex = 0;
        for (int lineidx = 0; lineidx < lines.Length; lineidx++)
        {
            var line = lines[lineidx];

            var words = new List<string>(line.Split('\t'));

            // First line is header, count the columns
            if (lineidx == 0)
            {
                colLastIndex = words.Count;
            }
            else if (words.Count >= 2 && words.Count < colLastIndex)
            {
                // A row with fewer cells than the header and an empty first cell usually comes
                // from a line break inside a cell, and it is reported.
                if (words[0] == null || words[0] == "")
                    Debug.LogError("Line " + lineidx + " of localization file misses some columns (check line returns too): words.count=" + words.Count + " line=[" + line + "]");
            }

            if (lineidx == 0)
            {
                colIDIndex = words.IndexOf("String Identifier");
            }

            // remove quotes
            for (int i = 0; i < words.Count; ++i)
            {
                // Cells wrapped in quotes lose them, doubled quotes become single ones, and the
                // literal sequences \n and \t become real line breaks and tabs.
                var w = words[i];
                if (w.Length >= 2 && w[0] == '"' && w[w.Length - 1] == '"')
                    words[i] = w.Substring(1, w.Length - 2);

                // double "" to "
                words[i] = words[i].Replace("\"\"", "\"");
                words[i] = words[i].Replace("\\n", "\n"); // replace \n by real line return
                words[i] = words[i].Replace("\\t", "\t");
            }
            // Rows with an empty identifier are skipped. A repeated identifier makes
            // Dictionary.Add throw.
            if (words.Count > colIDIndex && words[colIDIndex].Length > 0)
            {

                CSentence sentence = new CSentence();
                sentence.id = words[colIDIndex];
                sentence.line = line;
                sentence.words = words;
                _dicoLoc.Add(sentence.id, sentence);
            }
        }

        foreach(var sentence in _dicoLoc)
        {
            sentence.Value.CheckValidity();
        }
        Debug.Log(SDebug.Tabs+"\t<color=lightblue> - Localization file loaded. col_ID=" + colIDIndex + "</color>");

        // Translations are filled right after loading, so Get returns text in the current language
        // without a separate Localize call.
        Localize();
    }

    //
    //	ReplaceAutoTexts()
    //
    public string ReplaceAutoTexts(Component component, string txt, bool firstTime)
    {
        if (txt == null || txt == "")
            return txt;

        if (firstTime)
        {
            // For example, "<Title>" registers the id "Title" for this component and returns its
            // translation. Text without angle brackets is returned unchanged and is not
            // registered.
            if (txt != null && txt.StartsWith("<") && txt.EndsWith(">")) // auto loc
            {
                string id = txt.Substring(1, txt.Length - 2);
                _dicoAutoTextsComponents[component] = id;
                return Get(id);
            }
        }
        else
        {
            string id;
            // On later calls the given text is ignored. A registered component gets its id
            // translated again, for example after a language change, and unregistered ones keep
            // their text.
            if (_dicoAutoTextsComponents.TryGetValue(component, out id))
            {
                return Get(id);
            }
        }

        return txt;
    }
}
