/*
 * Shows one arena opponent with name, team value, avatar, rank and a row of character buttons
 * built from the opponent's team, and tracks whether it is the selected opponent. Every write to
 * Selected refreshes the checkmark colour and the selection highlight.
 */
using System;
using RentaLia.UI;
using TMPro;
using DalleNia.State;
using UnityCommon.Server;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Network;

namespace DalleNia.UI.Menus
{
  public class ArenaOpponentItem : MonoBehaviour
  {
    public Action<ArenaOpponentItem> OnClickItem;

    [SerializeField]
    TextMeshProUGUI playersNameText;
    [SerializeField]
    TextMeshProUGUI bpText;
    [SerializeField]
    TextMeshProUGUI rankText;
    [SerializeField]
    TextMeshProUGUI indexText;

    [SerializeField]
    Color checkMarkSelectedColor;
    [SerializeField]
    Color checkmarkUnselectedColor;
    [SerializeField]
    Image checkMarkImage;

    [SerializeField]
    GameObject teamList;
    [SerializeField]
    GameObject characterButtonPrefab;
    [SerializeField]
    PlayerAvatar avatar;

    public ArenaOpponentData OpponentData;

    bool selected;
    public bool Selected
    {
      get { return selected; }
      set
      {
        selected = value;
        UpdateFrames();
      }
    }

    public void Init(int index, ArenaOpponentData opponent)
    {
      OpponentData = opponent;
      Selected = index == 0;
      playersNameText.text = opponent.Name;
      bpText.text = new LocalizedString("MENU_BP_DELTA", opponent.TeamValue.Format());
      avatar.Init((UnitName)opponent.avatarId, opponent.avatarBorderId);
      // The index is zero-based here. Index 0 uses the MENU_RANK_0 key, and the pre-increment
      // below shows 1 as the visible number. Only index 0 starts selected.
      rankText.text = new LocalizedString("MENU_RANK_" + index);
      indexText.text = (++index).ToString();
      
      int slot = 0;
      // One button is instantiated under teamList for each team entry, with slot counting up from
      // 0 in team order.
      foreach (var l in opponent.team)
      {
        var unit = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.GetUnitStatic(l.LeaderId);
        var go = Instantiate(characterButtonPrefab, teamList.transform);
        var charButton = go.GetComponent<CharacterButton>();
        charButton.Init(unit, 1, slot, l.Cards);
        slot++;
      }
    }

    void UpdateFrames()
    {
      checkMarkImage.color = Selected ? checkMarkSelectedColor : checkmarkUnselectedColor;
      SelectableUIHelper.SetSelected(this, Selected);
    }

    public void OnClicked()
    {
      // The callback runs while this item still has its old selection state; Selected is set only
      // afterwards.
      if (OnClickItem != null)
      {
        OnClickItem(this);
      }
      Selected = true;
    }
  }
}
