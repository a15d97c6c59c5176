/*
 * World-space HUD over a unit: health slider, level text, team-coloured sprites, armour ticks,
 * taunt icon and a special-attack button. Init resets everything and hides the health bar and
 * button. updateHud stores the frame and segment flags and applies them against the global
 * showHealthBars setting. SetArmour reuses those stored flags. Setting Health to zero or less
 * hides the whole HUD. Later calls to SetArmour or ShowTauntIcon(true) can show it again. Update
 * keeps the HUD facing the camera and spins the special-attack glow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using FixMath.NET;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DalleNia;
using DalleNia.Events;
using DalleNia.Shared;
using DalleNia.UI;
using TMPro;
using Microsoft.Win32.SafeHandles;

public class UnitHud : MonoBehaviour
{
    public bool Essential { get; private set; }
    public bool SegmentedHealth { get; private set; }

    public GameObject healthBarObj;
    public Slider healthBar;
    [SerializeField]
    private TMP_Text unitLevel;
    [SerializeField]    
    private Sprite[] fillImages;
    [SerializeField]
    private Sprite[] levelBGImages;
    [SerializeField]
    private Sprite[] frames;
    [SerializeField]
    private List<GameObject> armourTicks;
    public Image iconBG;
    public Image healthFrame;
    public Image healthBarBG;
    public Image fillImage;
    public Image fillFrame;
    [SerializeField]
    public TMP_Text healthDamage;
    [SerializeField]
    public TMP_Text statusEffectTime;
    private Animator healthDamageAnimator;
    public Button specialAttackBtn;
    public Image specialAttackCharacterImage;
    [SerializeField]
    private Image specialAttackGlow;
    public Image tauntIcon;
    public Image armourIcon;
    public Text armourText;
    /// <summary>
    /// Running armour total; SetArmour adds to it and does not replace it.
    /// </summary>
    private int armourCount;

	void Awake()
	{
	}
	    

    void Update()
    {
        if (gameObject.activeSelf || armourIcon.gameObject.activeSelf || tauntIcon.gameObject.activeSelf)
            RotateTowardsCamera();
        // Spins 10° per frame, so the speed follows the frame rate.
        if (specialAttackBtn.gameObject.activeSelf)
            specialAttackGlow.transform.Rotate(Vector3.back * 10f);

    }

    public void Init(int level, int teamColor)
    {
        gameObject.SetActive(true);
        unitLevel.text = level.ToString();
        TeamColor = teamColor;
        armourCount = 0;
        Health = 1.0f;
        healthDamage.text = string.Empty;
        statusEffectTime.text = string.Empty;
        healthDamageAnimator = healthDamage.GetComponent<Animator>();
        // A damage-text animator without a controller is dropped so only a usable animator is
        // kept.
        if (healthDamageAnimator.runtimeAnimatorController == null)
            healthDamageAnimator = null;
        

        // The bar stays hidden until activateHealthBar(true) or armour is added.
        healthBarObj.SetActive(false);
        specialAttackBtn.gameObject.SetActive(false);
        fillImage.gameObject.SetActive(true);
        iconBG.gameObject.SetActive(true);
        PullSpecialButtonForward(false);
    }

    public void activateHealthBar(bool show)
    {
        if (show != gameObject.activeSelf)
            gameObject.SetActive(show);
        if (show != healthBarObj.activeSelf)
            healthBarObj.SetActive(show);
    }

    int TeamColor
    {
        set
        {
            // Out-of-range teams are clamped, so a value above ENEMY_TEAM uses the enemy sprites;
            // both arrays must cover every index in that range.
            int teamIndex = Mathf.Clamp(value, GameConstants.PLAYER_TEAM, GameConstants.ENEMY_TEAM);
            iconBG.sprite = levelBGImages[teamIndex];
            fillImage.sprite = fillImages[teamIndex];
        }
    }	

    public void updateHud(bool showFrame, bool segmentHealth)
    {

        Essential = showFrame;
        SegmentedHealth = segmentHealth;
        specialAttackBtn.gameObject.SetActive(ChargeAttackReady());
        healthFrame.gameObject.SetActive(SegmentedHealth && GameManager_Local.Instance.hud.showHealthBars);
        iconBG.gameObject.SetActive(GameManager_Local.Instance.hud.showHealthBars);
        healthBarBG.gameObject.SetActive(GameManager_Local.Instance.hud.showHealthBars && SegmentedHealth);
        // BG can be active only when health is segmented, so the fill frame shows exactly when
        // health is not segmented.
        fillFrame.gameObject.SetActive(!healthBarBG.gameObject.activeSelf && !SegmentedHealth);
        // Non-segmented health keeps whatever frame sprite was set before.
        if (SegmentedHealth)
            healthFrame.sprite = frames[1];




    }

    public float Health
    {
        set {

            healthBar.value = value;

            if (value <= 0)
            {
                // Hides the whole HUD, icons included, not only the bar.
                gameObject.SetActive(false);
            }
        }
    }

    public void RotateTowardsCamera()
    { 
         transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward, Camera.main.transform.up);
    }

    public void ActivateChargeAttack( bool active)
    {
        specialAttackBtn.gameObject.SetActive(active);        

        // Activation sends SpecialAttackAvailableEvent only while no taunt icon shows. With a
        // taunt icon up, activation hides that icon instead.
        if(!tauntIcon.gameObject.activeSelf)
        {
            if (active)
            {
                EventManager.Instance.Send(new SpecialAttackAvailableEvent(specialAttackBtn.gameObject));
            }
            
        }
     
        if (tauntIcon.gameObject.activeSelf)
        {
            if (active)
            {
                tauntIcon.gameObject.SetActive(false);
            }


        }
        // Activation clears every click listener, so callers must add theirs after this call.
        if (active && specialAttackBtn.onClick != null)
        {
            specialAttackBtn.onClick.RemoveAllListeners();
        }
    }

    public void PullSpecialButtonForward(bool forward)
    {
        // Forward raises child canvases and renderers to sorting order 100 and render queue 2999.
        // Otherwise it restores 0 and -1, which leaves the queue to the shader.
        Canvas[] sprites = specialAttackBtn.gameObject.GetComponentsInChildren<Canvas>();
        foreach (Canvas spr in sprites)
        {
            if (forward)
                spr.sortingOrder = 100;
            else
                spr.sortingOrder = 0;

        }

        Renderer[] rends = specialAttackBtn.gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer ren in rends)
        {
            if (forward)
            {
                ren.sortingOrder = 100;
                ren.material.renderQueue = 2999;
            }
            else
            {
                ren.sortingOrder = 0;
                ren.material.renderQueue = -1;
            }
        }
    }

    public bool ChargeAttackReady()
    {
        // Readiness is just whether the button is visible.
        return specialAttackBtn.gameObject.activeSelf;
    }

    public void SetSpecialAttackIcon( Sprite spr)
    {
        specialAttackCharacterImage.sprite = spr;
    }

    public void UseSpecialAttack()
    {        
        GetComponent<AudioSource>().Play();
    }




    public void SetArmour(int count)
    {        
        // Only the top is capped: with a cap of 4, a total of 2 plus 3 gives 4.
        armourCount = Mathf.Min(armourCount + count, GameConstants.MAX_ARMOUR);
        if (armourCount > 0)
        {
            if(!gameObject.activeSelf)
                gameObject.SetActive(true);
            if (!healthBarObj.activeSelf)
                healthBarObj.SetActive(true);                        
            if (!healthBarObj.gameObject.activeSelf)
                updateHud(Essential, SegmentedHealth);
        }

        if (GameManager_Local.Instance.hud.showHealthBars)
        {
            // Tick i shows when i is below the total, so a total of 2 shows the first two; ticks
            // are left untouched while health bars are globally off.
            for (int i = 0; i < armourTicks.Count; ++i)
                armourTicks[i].SetActive(i < armourCount);
        }
    }

    public void ClearArmour()
    {
        // Adding the negated total brings armour to zero.
        SetArmour(-armourCount);
    }

    public void ShowTauntIcon(bool active)
    {
        // The HUD is re-activated only for showing; hiding the icon leaves the HUD as it is.
        if(!gameObject.activeSelf)
        {
            if(active)
                gameObject.SetActive(true);
        }
        tauntIcon.gameObject.SetActive(active);
    }
    public void ShowDetauntIcon(bool active)
    {
        if (!gameObject.activeSelf)
        {
            if (active)
                gameObject.SetActive(true);
        }
    }
}
