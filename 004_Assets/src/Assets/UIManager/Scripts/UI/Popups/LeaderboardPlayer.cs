using DalleNia.Server;
using DalleNia.UI.Menus;
using TMPro;
using UnityEngine;

namespace DalleNia.UI.Popups
{
    public class LeaderboardPlayer : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI rankText;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI scoreText;
        [SerializeField] private PlayerAvatar avatar;

        public void Init(LeaderboardPlayerData player)
        {
            rankText.text = player.rank.ToString();
            nameText.text = player.name;
            scoreText.text = player.score.ToString();
            avatar.Init((UnitName)player.avatarId, player.avatarBorderId);
        }
    }
}
