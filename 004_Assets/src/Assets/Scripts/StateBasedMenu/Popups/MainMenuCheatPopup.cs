/*
 * Holds the references for a cheat popup: a card dropdown, its options and abilities, an XP slider
 * with its label and amount, and a card index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DalleNia.UI.Popups
{
	public class MainMenuCheatPopup
	{
		[SerializeField]
		private Dropdown cardDropDownMenu;
		private List<Dropdown.OptionData> cards;
		private AbilityStatic[] abilities;
		public GameObject content;
		public Slider xpSlider;
		public TextMeshProUGUI xpAmountLabel;
		private int xpAmount;

		public int cardIndex {get;private set;}
	}
}
