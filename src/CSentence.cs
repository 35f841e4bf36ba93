/*
 * Stores one localized sentence, and resolves or checks the brace tags in its text. ReplaceTags
 * rewrites translation in place: it swaps named tags for input shortcut names or for other
 * sentences from the SLoc dictionary, and keeps numeric tags. CheckValidity checks every entry of
 * words and logs each malformed tag.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

// localization sentence
[MoonSharpUserData]
public class CSentence
{
    public string id;               // [0] sentence id
    public string line;             // [1] original line
    public string translation;      // [2] current language line
    /// <summary>
    /// Column texts checked by CheckValidity; a column's index in this list is the column its error
    /// log reports.
    /// </summary>
    public List<string> words = new List<string>();

    /// <summary>
    /// Scans backward, so each replacement only changes text right of i and inserted text is never
    /// rescanned. For "Press {INPUT_JUMP}", end is 17 when the '{' at 6 is reached, giving fullTag
    /// "INPUT_JUMP".
    /// </summary>
    public void ReplaceTags()
    {
        int end = 0;   // last } found
        for (int i = translation.Length - 1; i >= 0; --i)
        {
            if (translation[i] == '}')
            {
                end = i;
            }
            // Tags starting with a digit, such as {0}, are left for later formatting.
            if (translation[i] == '{' && !char.IsNumber(translation[i + 1]))
            {
                string fullTag = translation.Substring(i + 1, end - i - 1);
                string str = null;
                if (fullTag.StartsWith("INPUT_"))
                {
                    str = "<b>" + GInputs.inputs.Find(x => x.GetLocalizationTag() == fullTag).GetShortcutName(true, 0) + "</b>";
                    if (id.StartsWith("INFOS_"))
                    {
                        str = "<color=#111111>" + str + "</color>";
                    }
                }
                else
                {
                    // Any other name must be a dictionary key; that sentence's current translation
                    // is inserted as is.
                    str = SLoc.Inst.GetDico()[fullTag].translation;
                }
                translation = translation.Substring(0, i) + str + translation.Substring(end + 1);
            }
        }
    }
    public void CheckValidity()
    {
        for (int i = 0; i < words.Count; ++i)
        {
            string w = words[i];
            (int errPos, string errorText) = CheckValidity(w);
            if (errPos >= 0)
            {
                Debug.LogError("Error in sentence id=" + id + ", column=" + i + ", char=" + errPos + ", sentence=[" + w + "], error=" + errorText);
            }
        }
    }
    public (int, string) CheckValidity(string w)
    {
        int pos = 0;
        while (pos < w.Length && (pos = w.IndexOf('{', pos + 1)) > 0)
        {
            int start = pos;
            // check it a tag {xx:Nx} is well formed
            int end = w.IndexOf('}', pos + 1);
            if (end < 0 || end - start - 1 < 0)
            {
                return (start, "missing }");
            }
            int nextStart = w.IndexOf('{', pos + 1);
            int nextEnd = w.IndexOf('}', end + 1);
            // A second '{' before this tag's '}' means nested or unclosed braces.
            if (nextStart >= 0 && nextStart < end)
            {
                return (start, "{ before }");
            }
            if ((nextEnd >= 0 && nextStart >= 0 && nextEnd < nextStart))
            {
                return (start, "next } before next {");
            }
            // The tag keeps both braces, so tag[1] is the first character of its name.
            string tag = w.Substring(start, end - start + 1);
            // check if refer to other text key
            if (!char.IsNumber(tag[1]))
            {
                string s = tag.Substring(1, tag.Length - 2);
                // A non-numeric tag naming an existing sentence passes without the format check.
                SLoc.Inst.GetDico().TryGetValue(s, out CSentence cs);
                if (cs != null)
                {
                    continue;
                }
            }

            if (tag != "{STEAM_APP_IMAGE}")
            {
                // check if valid format
                string pattern = "{\\d+(,-?\\d+)?:?(N\\d|[0#\\.]*)?\\}";
                if (!Regex.IsMatch(tag, pattern))
                {
                    return (start, "regular expression failed");
                }
            }
        }
        // (-1, null) means every tag passed.
        return (-1, null);
    }
}
