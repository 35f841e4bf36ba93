// Stand-in for UnityEngine.UI.Image / RawImage (uGUI): keep the sprite / texture they are given, draw nothing.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
