// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image, RawImage and Text keep what they are
// given (sprite, colour, fill, text) and draw nothing; cross-fades run over frames on the CanvasRenderer.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        Coroutine fade;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }

        // False where a CanvasGroup above stops raycasts or a Mask above does not hold the point.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool groups = true;
            for (var t = transform; t != null; t = t.parent)
            {
                var mask = t.GetComponent<Mask>();
                if (mask != null && mask.isActiveAndEnabled && !RectTransformUtility.RectangleContainsScreenPoint(mask.rectTransform, sp, eventCamera)) return false;
                var group = t.GetComponent<CanvasGroup>();
                if (groups && group != null && group.enabled)
                {
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) groups = false;
                }
                var c = t.GetComponent<Canvas>();
                if (c != null && c.overrideSorting) break;
            }
            return true;
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            var from = canvasRenderer.GetColor();
            if (!useAlpha) targetColor.a = from.a;
            Fade(duration, ignoreTimeScale, t => canvasRenderer.SetColor(Color.Lerp(from, targetColor, t)));
        }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            float from = canvasRenderer.GetAlpha();
            Fade(duration, ignoreTimeScale, t => canvasRenderer.SetAlpha(Mathf.Lerp(from, alpha, t)));
        }
        void Fade(float duration, bool ignoreTimeScale, System.Action<float> apply)
        {
            if (fade != null) StopCoroutine(fade);
            fade = null;
            if (duration <= 0f || !isActiveAndEnabled) apply(1f);
            else fade = StartCoroutine(Fading(duration, ignoreTimeScale, apply));
        }
        IEnumerator Fading(float duration, bool ignoreTimeScale, System.Action<float> apply)
        {
            for (float elapsed = 0f; elapsed < duration; elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
            {
                apply(elapsed / duration);
                yield return null;
            }
            apply(1f);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;
        public bool maskable { get { return m_Maskable; } set { m_Maskable = value; } }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;
        Sprite m_OverrideSprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; } set { m_OverrideSprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14, m_MinSize = 10, m_MaxSize = 40;
        [SerializeField] bool m_BestFit;
        TextGenerator generator;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
        public int resizeTextMaxSize { get { return m_MaxSize; } set { m_MaxSize = value; } }
        public TextGenerator cachedTextGenerator { get { return generator ?? (generator = new TextGenerator(this)); } }
    }

    // What the text layout measured: the font size best fit chose, from the estimate of TextSize.
    public class TextGenerator
    {
        readonly Text text;
        internal TextGenerator(Text text) { this.text = text; }
        public int fontSizeUsedForBestFit
        {
            get
            {
                if (!text.resizeTextForBestFit) return text.fontSize;
                var area = text.rectTransform.rect;
                int size = text.resizeTextMaxSize;
                while (size > text.resizeTextMinSize && !TextSize.Fits(text.text, size, area.width, area.height)) size--;
                return size;
            }
        }
    }

    // A plain estimate of laid-out text: each character half the font size wide, each line 1.2 times its height.
    static class TextSize
    {
        public static float Width(string s, float fontSize)
        {
            int longest = 0;
            foreach (var line in (s ?? "").Split('\n')) longest = Mathf.Max(longest, line.Length);
            return longest * fontSize * 0.5f;
        }
        public static float Height(string s, float fontSize) { return string.IsNullOrEmpty(s) ? 0f : (s.Split('\n').Length) * fontSize * 1.2f; }
        public static bool Fits(string s, float fontSize, float width, float height)
        {
            if (string.IsNullOrEmpty(s)) return true;
            float perLine = Mathf.Max(1f, Mathf.Floor(width / (fontSize * 0.5f)));
            int lines = 0;
            foreach (var line in s.Split('\n')) lines += Mathf.Max(1, Mathf.CeilToInt(line.Length / perLine));
            return lines * fontSize * 1.2f <= height;
        }
    }
}
