// Stand-in for UnityEngine.UI.Text (uGUI): keeps text and font settings; preferred sizes estimated plainly from the length.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";
        Font m_Font;

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        // A scene's Text always has a font; a blank one stands in when none was given.
        public Font font { get => m_Font ??= new Font(); set => m_Font = value; }
        public int fontSize { get; set; } = 14;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public VerticalWrapMode verticalOverflow { get; set; }

        float pixelsPerUnit { get { var c = canvas; return c != null ? c.scaleFactor : 1f; } }

        public float preferredHeight
        {
            get
            {
                var rt = rectTransform;
                var settings = GetGenerationSettings(new Vector2(rt != null ? rt.rect.width : 0f, 0f));
                return new TextGenerator().GetPreferredHeight(m_Text, settings) / pixelsPerUnit;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings
            {
                fontSize = fontSize,
                scaleFactor = pixelsPerUnit,
                resizeTextForBestFit = resizeTextForBestFit,
                resizeTextMinSize = resizeTextMinSize,
                resizeTextMaxSize = resizeTextMaxSize,
                generationExtents = extents,
            };
        }
    }
}
