/*
 * Radial reticle for special-attack charge. A drop in charge, or a reset to zero, is applied at
 * once. A rise is animated over 0.15 s by one reused DOTween tween, which is killed when the
 * object is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UnitReticle : MonoBehaviour
{
    [SerializeField]
    private Image reticleSpr;
    public Color[] colors;

    private Color color_;
    public Color Color
    {
        get
        { 
            return color_;
        }
        set
        { 
            color_ = value;
            reticleSpr.color = color_;
        }
    }


    private Tweener fillTween;
    /// <summary>
    /// The -1 start keeps the Awake call with 0 from being skipped by the equality check.
    /// </summary>
    private float fillAmount = -1f;

    private void Awake()
    {
        UpdateSpecialAttackReticle(0f);
    }

    public bool FullyCharged()
    {
        // Exact comparison: only a last amount of exactly 1 counts.
        return fillAmount == 1f;
    }

    public void UpdateSpecialAttackReticle(float amount)
    {
        if (amount == fillAmount)
            return;

        if (amount < fillAmount || amount == 0f)
        {
            reticleSpr.fillAmount = amount;
        }
        else
        {
            if (fillTween == null)
            {
                // Auto-kill is off so the one tween can be retargeted and replayed for every later
                // rise.
                fillTween = reticleSpr.DOFillAmount(amount, 0.15f).SetAutoKill(false);
            }
            fillTween.ChangeEndValue(amount, true);
            fillTween.Restart();
            fillTween.Play();
        }
        fillAmount = amount;
    }

    private void OnDestroy()
    {
        if (fillTween != null)
        {
            fillTween.Kill(false);
        }
    }
}
