/*
 * Shows the top players of a leaderboard fetched through the account command queue. Awake starts
 * in a loading state, and Init issues GetLeaderboardCommand and waits on its promise. On success
 * Populate creates one prefab row per player under itemHolder. On failure or an empty list the
 * no-results panel replaces the content.
 */
using System.Collections.Generic;
using RentaLia;
using RSG;
using UnityCommon.Singleton;
using DG.Tweening;
using DG.Tweening.Core;
using DalleNia;
using DalleNia.Assets.Scripts;
using DalleNia.Events;
using DalleNia.Scripts;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups.States;
using DalleNia.Virality;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RentaLia.Client;
using RentaLia.Client.Commands;

namespace DalleNia.UI.Popups 
{
    public class LeaderboardsPopup : PopupBehaviour<LeaderboardPopupState>
    {
        [SerializeField] private RectTransform itemHolder;
        [SerializeField] private GameObject leaderboardPlayerPrefab;
        [SerializeField] private GameObject contentObj;
        [SerializeField] private GameObject noResultsObj;
        [SerializeField] private GameObject loadingObj;

        /// <summary>
        /// Only the loading indicator is visible until the request finishes.
        /// </summary>
        private void Awake()
        {
            contentObj.SetActive(false);
            noResultsObj.SetActive(false);
            loadingObj.SetActive(true);
        }

        public override void Init(LeaderboardPopupState state)
        {
            base.Init(state);

            IPromise<GetLeaderboardResponse> executeCommand = null;
            var result = AccountManager.CommandQueue.Execute(new GetLeaderboardCommand());
            executeCommand = result.Promise;
            // Done takes a success handler and a failure handler; a failed request skips Populate
            // and shows no results directly.
            executeCommand.Done(response =>
            {
                Populate(response.topPlayers);
            }, exception =>
            {
                loadingObj.SetActive(false);
                contentObj.SetActive(false);
                noResultsObj.SetActive(true);
            });
        }

        private void Populate(List<LeaderboardPlayerData> players)
        {
            // A null or empty list counts as no results; the loading indicator is hidden in both
            // branches.
            if (players != null && players.Count > 0)
            {
                foreach (LeaderboardPlayerData player in players)
                {
                    var item = Instantiate(leaderboardPlayerPrefab, itemHolder);
                    LeaderboardPlayer info = item.GetComponent<LeaderboardPlayer>();
                    info.Init(player);
                }
                
                contentObj.SetActive(true);
                noResultsObj.SetActive(false);
            }
            else
            {
                contentObj.SetActive(false);
                noResultsObj.SetActive(true);
            }
            loadingObj.SetActive(false);
        }
    }
}
