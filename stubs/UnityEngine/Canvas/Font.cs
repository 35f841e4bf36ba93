// Stand-in for UnityEngine.Font / CharacterInfo / TextGenerator / TextGenerationSettings (Unity engine): plain metrics, advance = 0.6 x size, line = 1.15 x size.
using System;

namespace UnityEngine
{
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public sealed class Font : Object
    {
        /// <summary>
        /// Unlike Unity, which returns false for a character not yet in the font texture, this
        /// always succeeds and gives the same advance for every character, for example 8 at size 13
        /// (13 x 0.6 = 7.8, rounded).
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { advance = TextGenerator.Advance(size) };
            return true;
        }
    }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    public struct TextGenerationSettings
    {
        public int fontSize;
        public float scaleFactor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public Vector2 generationExtents;
    }

    // Sizes are in pixels (font size x scaleFactor), lines wrap at the extents' width when it is set.
    public sealed class TextGenerator
    {
        public int fontSizeUsedForBestFit { get; private set; }

        internal static int Advance(int size) => (int)MathF.Round(size * 0.6f);
        static float LineHeight(int size) => size * 1.15f;

        static float Scale(TextGenerationSettings s) => s.scaleFactor > 0f ? s.scaleFactor : 1f;

        static int LineCount(string str, int size, float wrapWidth)
        {
            int n = 0;
            foreach (var line in (str ?? "").Split('\n'))
                n += wrapWidth > 0f ? Math.Max(1, (int)MathF.Ceiling(line.Length * Advance(size) / wrapWidth)) : 1;
            return n;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int size = (int)(settings.fontSize * Scale(settings)), longest = 0;
            foreach (var line in (str ?? "").Split('\n')) longest = Math.Max(longest, line.Length);
            return longest * Advance(size);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            float scale = Scale(settings);
            int size = (int)(settings.fontSize * scale);
            return LineCount(str, size, settings.generationExtents.x * scale) * LineHeight(size);
        }

        // Only the best-fit font size is worked out: the largest size (within min/max) whose lines fit the extents.
        public bool Populate(string str, TextGenerationSettings settings)
        {
            float scale = Scale(settings);
            int size = (int)(settings.fontSize * scale);
            if (settings.resizeTextForBestFit)
            {
                int min = (int)(settings.resizeTextMinSize * scale);
                size = (int)(settings.resizeTextMaxSize * scale);
                Vector2 ext = settings.generationExtents * scale;
                while (size > min && LineCount(str, size, ext.x) * LineHeight(size) > ext.y) size--;
            }
            fontSizeUsedForBestFit = size;
            return true;
        }
    }
}
