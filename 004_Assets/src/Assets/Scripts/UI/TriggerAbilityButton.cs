/*
 * Configures an ability button as locked or unlocked. The first Init looks up view data for the
 * ability. For a super ability it also loads the unit's special-attack icon and always unlocks.
 * Other types unlock at the deploy-bonus activation level. The second Init does the same for a
 * leader bonus against its own level constant. Both Inits add a tooltip key when locked and end in
 * SetUnlocked. SetUnlocked removes the tooltip when unlocking and sets each child Button's
 * interactable to match.
 */
using UnityEngine;
using UnityEngine.UI;
using DalleNia;
using DalleNia.State;
using DalleNia.Tooltips;
using Localization;
using DalleNia.Shared;

public class TriggerAbilityButton : MonoBehaviour
{
    public enum TriggerAbilityType
    {
        SUPER_ABILITY,
        LEADER_BONUS,
        DEPLOY_BONUS,
    }

    [SerializeField] private Image icon;
    [SerializeField] private Image lockedIcon;

    public Transform popupPosition;
    public TriggerAbilityType type;

    public GameAbilityData GameData
    {
        get; private set;
    }

    public ViewAbilityData ViewData
    {
        get; private set;
    }

    public LeaderBonusStatic leaderStatic
    {
        get; private set;
    }

    public bool Unlocked { get; set; }
    
    public void Init(GameAbilityData ability)
    {
        GameData = ability;
        ViewData = SingletonScriptableObjectWithPath<StaticData>.Instance.ability(GameData.ID).viewData;

        if (type == TriggerAbilityType.SUPER_ABILITY)
        {
            var unitStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.GetUnitStatic(ability.unitId);
            if (unitStatic)
            {
                DalleNiaCaching.icons.Get(unitStatic.viewData.specialAttackIcon).Then((spr) => { icon.sprite = spr; });
            }
            Unlocked = true;
        }
        else
        {
            // Traced with a constant of 5: a level 3 ability stays locked and gets the tooltip,
            // while level 5 unlocks.
            Unlocked = ability.level >= GameConstants.DEPLOY_BONUS_ACTIVATION_LEVEL;

            if (!Unlocked)
            {
                DalleNiaTooltip.AddTooltip(gameObject, "DEPLOY_BONUS_ACTIVATION_LEVEL_TOOLTIP");
            }
        }

        SetUnlocked(Unlocked);            
    }

    public void Init(LeaderBonusStatic leaderStatic, int level, Rarity rarity)
    {
        this.leaderStatic = leaderStatic;
        Unlocked = level >= GameConstants.LEADER_BONUS_ACTIVATION_LEVEL;
        // Cleared first so a bonus with captainAbilityId 0 leaves it null instead of holding a
        // previous ability.
        GameData = null;

        if (leaderStatic.captainAbilityId != 0)
        {
            GameData = GameAbilityData.Get((int)leaderStatic.captainAbilityId, level, rarity);
        }
        
        if (!Unlocked)
        {
            DalleNiaTooltip.AddTooltip(gameObject, "LEADER_BONUS_ACTIVATION_LEVEL_TOOLTIP");
        }

        SetUnlocked(Unlocked);
    }

    public void SetUnlocked(bool unlocked)
    {
        Unlocked = unlocked;

        if (!unlocked)
        {
            // GetComponentsInChildren includes this object's own Button and only active children.
            foreach (var child in GetComponentsInChildren<Button>())
            {
                child.interactable = false;
            }
        }
        else
        {
            DalleNiaTooltip.RemoveTooltip(gameObject);

            foreach (var child in GetComponentsInChildren<Button>())
            {
                child.interactable = true;
            }
        }
    }
}
