/*
 * Shows the player's team and mode info for a selected event mission. On first Init it
 * instantiates NUM_LEADERS character buttons and reuses them on later calls. Each call fills the
 * buttons from the first wave of the current loadout, with clicks disabled. It shows a
 * weekday-keyed buff text only for daily-mission chains, and copies the mission's title and
 * description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Client.Commands;
using Localization;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Shared;
using TMPro;

namespace DalleNia.UI.Menus
{
	public class EventTeamMenu : MonoBehaviour
	{
		[SerializeField]
		private GameObject characterButtonPrefab;
		[SerializeField]
		private TMP_Text modeTitleLabel;
		[SerializeField]
		private TMP_Text modeDescriptionLabel;
		[SerializeField]
		private TMP_Text dailyBuffDescriptionLabel;
		[SerializeField]
		private GameObject dailyBuffObj;
		[SerializeField]
		private RectTransform teamHolder;

		private List<CharacterButton> team;

		public void Init(MissionButton mission, EventMissionChainStatic eventMissionChain)
		{
			if(team == null)
			{
				this.team = new List<CharacterButton>();
				for (var i = 0; i < GameConstants.NUM_LEADERS; i++)
				{
					var btnObj = Instantiate(this.characterButtonPrefab, this.teamHolder);
					btnObj.transform.localScale = Vector3.one;
					btnObj.transform.localPosition = Vector3.zero;
					var btn = btnObj.GetComponent<CharacterButton>();
					this.team.Add(btn);
				}
			}
			var _team = team.ToArray();

			//Setup the team
			var loadout = AccountManager.Current.currentLoadout.player;
			for (int j = 0; j < _team.Length; j++)
			{
				// Slot j reads loadout entry j of wave 0, so the loadout must have at least
				// NUM_LEADERS character entries.
				var charUnitId = (int)loadout.waves[0].characterLoadouts[j].characterUnitID;
				// FirstOrDefault returns null when no unit has this ID, and that null is passed to
				// Init.
				UnitStatic leader = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.units.FirstOrDefault(x => x.gameData.ID == charUnitId);
				(_team[j]).Init(leader, 0, j);
				(_team[j]).GetComponent<Button>().enabled = false;
			}

			//Setup daily buff
			if(eventMissionChain.gameData.type == Shared.MissionChainData.MissionType.DAILY_MISSIONS)
			{
				this.dailyBuffObj.SetActive(true);
				var dayOfweek = PlayerTime.Now.Date.DayOfWeek;
				// DayOfWeek counts from Sunday as 0, so Sunday looks up DAILY_BONUS00 and Saturday
				// DAILY_BONUS06.
				this.dailyBuffDescriptionLabel.text = $"DAILY_BONUS{(int)dayOfweek:D2}".Localize_Get();
			}
			else this.dailyBuffObj.SetActive(false);

			//Title and description
			this.modeTitleLabel.text = mission.Title;
			this.modeDescriptionLabel.text = mission.Description;
		}

	}
}
