/*
 * Builds one item per opponent of an arena mission and keeps the selected one for
 * ArenaMenu.StartMission.
 */
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using UnityEngine;
using UnityCommon.Singleton;

using RentaLia.Client.Commands;
using RSG;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.UI.Dialogs;

namespace DalleNia.UI.Menus
{
	public class ArenaOpponentMenu : MonoBehaviour
	{
		[SerializeField]
		private GameObject arenaOpponentPrefab;

		[SerializeField]
		private RectTransform opponentHolder;

		private ArenaOpponentItem selectedOpponent;

		private List<ArenaOpponentItem> opponents = new List<ArenaOpponentItem>();

		public ArenaOpponentItem SelectedOpponent
		{
			get { return selectedOpponent; }
		}

		public void LoadOpponents(int missionIndex)
		{
			ClientUtils.DestroyChildren(opponentHolder.transform);

			opponents.Clear();

			// Reads the opponents stored in the account state for this mission index, such as
			// those saved by SetArenaMissionOpponents.
			List<ArenaOpponentData> missionOpponents = AccountManager.Current.GetArenaMissionOpponents(missionIndex);
            for (int i = 0; i < missionOpponents.Count; i++)
			{
				GameObject go = GameObject.Instantiate(arenaOpponentPrefab, opponentHolder.transform);
				ArenaOpponentItem opponentItem = go.GetComponent<ArenaOpponentItem>();
				opponentItem.Init(i, missionOpponents[i]);
				opponentItem.OnClickItem += OnOpponentSelected;

				opponents.Add(opponentItem);
			}

			// The first opponent is preselected; First throws if the list is empty.
			selectedOpponent = opponents.First();
		}

		/// <summary>
		/// Only the other items are cleared; the clicked item's own Selected flag is left
		/// unchanged.
		/// </summary>
		public void OnOpponentSelected(ArenaOpponentItem selectedOpponent)
		{
			foreach(ArenaOpponentItem opponent in opponents)
			{
				if(selectedOpponent == opponent)
				{
					this.selectedOpponent = opponent;
				}
				else
				{
					opponent.Selected = false;
				}
			}
		}
	}
}
