/*
 * Finds good opening Wordle guesses among the 5-letter a-z words of the loaded translations. Each
 * word is scored as a guess against every word taken as the answer, and the scores are averaged.
 * The top ten are logged and the top five are shown as an on-screen message. The work grows with
 * the square of the word count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class SEasterEggWordle : SSingleton<SEasterEggWordle>
{
    const int nbBestWords = 10;

    public void Wordle()
    {
        List<string> words = GetWords();
        if (words.Count == 0)
        {
            Debug.Log("- Wordle: no 5-letter word found in the texts");
            return;
        }

        var scores = new List<(string word, float score)>();
        foreach (string guess in words)
        {
            int total = 0;
            foreach (string answer in words)
                total += Score(guess, answer);
            scores.Add((guess, total / (float)words.Count));
        }
        // Ties are broken by ordinal word order, so equal scores always come out in the same
        // order.
        var best = scores.OrderByDescending(x => x.score).ThenBy(x => x.word, StringComparer.Ordinal).Take(nbBestWords).ToList();

        Debug.Log("- Best wordle words among " + words.Count + " words: " + string.Join(", ", best.Select(x => x.word.ToUpper() + " (" + x.score.ToString("0.00") + ")")));
        SSceneUIOverlay.Inst.ShowMessage("Best wordle words: " + string.Join(" ", best.Take(5).Select(x => x.word.ToUpper())), SSceneUIOverlay.MessageType.Normal, 10, 0);
    }

    // 5-letter words made of a-z only, rich text tags removed
    List<string> GetWords()
    {
        var words = new HashSet<string>();
        foreach (CSentence sentence in SLoc.Inst.GetDico().Values)
        {
            if (sentence.translation == null)
                continue;
            // Tags become spaces so the words on either side of a tag are not glued together.
            string text = Regex.Replace(sentence.translation, "<[^>]*>", " ").ToLowerInvariant();
            foreach (Match m in Regex.Matches(text, @"\p{L}+"))
            {
                // \p{L}+ also matches accented letters, and the a-z check then drops any word
                // containing one.
                if (m.Value.Length == 5 && m.Value.All(c => c >= 'a' && c <= 'z'))
                    words.Add(m.Value);
            }
        }
        // The HashSet removes duplicate words, and the ordinal sort fixes their order.
        return words.OrderBy(x => x, StringComparer.Ordinal).ToList();
    }

    // Wordle colors of guess for this answer: greens first, then yellows within the letters left in the answer
    static int Score(string guess, string answer)
    {
        // A green scores 2 and a yellow 1. For guess "speed" against answer "abide": no greens, a,
        // b, i, d, e are left, then the first e and the d turn yellow, and the second e finds no e
        // left, so the score is 2.
        int score = 0;
        // This counts the answer letters not matched green. Indexing by letter minus 'a' relies on
        // GetWords keeping only a-z.
        Span<int> lettersLeft = stackalloc int[26];
        for (int i = 0; i < 5; i++)
        {
            if (guess[i] == answer[i]) score += 2;
            else lettersLeft[answer[i] - 'a']++;
        }
        for (int i = 0; i < 5; i++)
        {
            if (guess[i] != answer[i] && lettersLeft[guess[i] - 'a'] > 0)
            {
                score++;
                lettersLeft[guess[i] - 'a']--;
            }
        }
        return score;
    }
}
