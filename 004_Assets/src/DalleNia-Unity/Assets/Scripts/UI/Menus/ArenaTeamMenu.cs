/*
 * Builds the arena team row once and lets the player pick which leader's bonus is active. The
 * first LoadTeam call creates one disabled character button per leader from the first wave of the
 * current team. It puts each leader's toggle in a shared group and switches on the first unlocked
 * one. Later calls only reapply the remembered slot. OnToggleVIP shows the chosen bonus's name and
 * description and stores its ID for SelectedLeaderBonusId.
 */
using Localization;
using RentaLia.UI;
using DG.Tweening;
using MTF.Json;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.Tooltips;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityCommon.Game;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
  public class ArenaTeamMenu : MonoBehaviour
  {
    [SerializeField]
    GameObject characterButtonPrefab;
    [SerializeField]
    RectTransform teamHolder;
    [SerializeField]
    TMP_Text leaderBonusNameText;
    [SerializeField]
    TMP_Text leaderBonusDescriptionText;

    List<CharacterButton> team;
    [SerializeField]
    ToggleGroup vipToggleGroup;
    List<Toggle> vipToggles = new List<Toggle>();
    int activeLeaderBonusIdx = -1;
    LeaderBonusId selectedLeaderBonusId;

    public LeaderBonusId SelectedLeaderBonusId { get { return selectedLeaderBonusId; } }

    public void LoadTeam()
    {
      // These texts are reset on every call; they keep the inactive text only when no slot is
      // unlocked.
      leaderBonusNameText.text = new LocalizedString("MENU_LEADER_BONUS_INACTIVE");
      leaderBonusDescriptionText.text = new LocalizedString("MENU_LEADER_BONUS_INACTIVE_DESCRIPTION");
      
      // team doubles as the built-once flag, so buttons and listeners are not added a second time.
      if (team == null)
      {
        AccountManager.Current.ReloadPlayerTeam();
        var currentTeam = AccountManager.Current.CurrentTeam;
        team = new List<CharacterButton>();
        for (int i = 0; i < GameConstants.NUM_LEADERS; i++)
        {
          var go = Instantiate(characterButtonPrefab, teamHolder.transform);
          go.transform.localScale = Vector3.one;
          go.transform.localPosition = Vector3.zero;
          var charButton = go.GetComponent<CharacterButton>();
          charButton.GetComponent<Button>().enabled = false;
          var unitId = (int)currentTeam.waves[0].characterLoadouts[i].characterUnitID;
          var unit = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.units.FirstOrDefault(x => x.gameData.ID == unitId);
          charButton.Init(unit, 0, i);
          team.Add(charButton);
          var toggle = charButton.GetComponentInChildren<Toggle>(true);
          toggle.group = vipToggleGroup;
          toggle.isOn = false;
          
          var lbs = SingletonScriptableObjectWithPath<StaticData>.Instance.allLeaderBonuses.Get((int)unit.leaderBonusId);
          var leaderAbilityData = AccountManager.Current.CurrentMissionLoadout.FirstOrDefault(x => GameAbilityData.SpawnLeader(x.attackType) && x.unitId == (int)lbs.unitId);
          // A bonus unlocks when the mission loadout holds that leader's spawn ability at or above
          // the activation level.
          bool unlocked = leaderAbilityData != null && leaderAbilityData.level >= GameConstants.LEADER_BONUS_ACTIVATION_LEVEL;

          if (unlocked && activeLeaderBonusIdx < 0)
          {
            activeLeaderBonusIdx = i;
          }

          if (!unlocked)
          {
            DalleNiaTooltip.AddTooltip(toggle.gameObject, "LEADER_BONUS_ACTIVATION_LEVEL_TOOLTIP".Localize_Get());
          }

          toggle.gameObject.SetActive(true);
          toggle.interactable = unlocked;
          // A per-iteration copy, so each listener keeps its own slot instead of sharing the loop
          // variable.
          int slot = i;

          // This fires when the toggle turns on or off. Only turning on records the active slot,
          // but OnToggleVIP runs in both cases.
          toggle.onValueChanged.AddListener((value) =>
          {
            if (value)
            {
              activeLeaderBonusIdx = slot;
            }
            OnToggleVIP(slot);
          });

          vipToggles.Add(toggle);
        }

        if (activeLeaderBonusIdx != -1)
        {
          // Turning the toggle on runs its listener, which records the slot and fills in the bonus
          // texts.
          vipToggles[activeLeaderBonusIdx].isOn = true;
        }
      }
      else if (activeLeaderBonusIdx != -1)
      {
        OnToggleVIP(activeLeaderBonusIdx);
      }
    }

    public void OnToggleVIP(int slot)
    {
      var lbs = SingletonScriptableObjectWithPath<StaticData>.Instance.allLeaderBonuses.leaderBonuses.FirstOrDefault(x => x.gameData.ID == (int)team[slot].staticData.leaderBonusId);
      leaderBonusNameText.text = new LocalizedString("MENU_LEADER_BONUS_NAME", lbs.Name);
      leaderBonusDescriptionText.text = lbs.Description;
      selectedLeaderBonusId = lbs.leaderBonusId;
    }
  }
}
