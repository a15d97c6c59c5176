using DalleNia.UI.Menus;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia
{
    public class ArenaPlayerHud : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text nameLabel;
        [SerializeField]
        private PlayerAvatar avatar;
        [SerializeField]
        private Image healthFill;
        [SerializeField]
        private GameObject[] healthChunks;

        private int chunksLost;

        public void InitPlayer()
        {
            Init(AccountManager.Current.name, AccountManager.Current.avatarId, AccountManager.Current.selectedAvatarBorder);
        }

        public void InitOpponent(ArenaOpponentData opponent)
        {
            Init(opponent.Name, (UnitName)opponent.avatarId, opponent.avatarBorderId);
        }

        private void Init(string playerName, UnitName avatarId, int borderId)
        {
            nameLabel.text = playerName;
            avatar.Init(avatarId, borderId);
            healthFill.fillAmount = 1f;
            chunksLost = 0;
            foreach (var chunk in healthChunks)
            {
                chunk.SetActive(true);
            }
        }

        public void SetHealthDisplay(float pct)
        {
            healthFill.fillAmount = Mathf.Clamp01(pct);
        }

        public void RemoveHealthChunk()
        {
            if (chunksLost < healthChunks.Length)
            {
                chunksLost++;
                healthChunks[healthChunks.Length - chunksLost].SetActive(false);
            }
        }
    }
}
