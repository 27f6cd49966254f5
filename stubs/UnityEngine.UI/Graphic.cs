// Stand-in for UnityEngine.UI's Graphic, Image, RawImage and Text (headless: their state is kept, nothing is drawn).
using System;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color tint = Color.white;

        public Color color { get { return tint; } set { tint = value; } }

        /// <summary>The object's RectTransform.</summary>
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite image;
        [SerializeField] private float fill = 1f;

        public Sprite sprite { get { return image; } set { image = value; } }

        /// <summary>Kept within 0..1, as in the engine.</summary>
        public float fillAmount { get { return fill; } set { fill = Math.Clamp(value, 0f, 1f); } }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture image;

        public Texture texture { get { return image; } set { image = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] private string label = "";

        /// <summary>Never null: null is stored as "", as in the engine.</summary>
        public string text { get { return label; } set { label = value ?? ""; } }
    }
}
