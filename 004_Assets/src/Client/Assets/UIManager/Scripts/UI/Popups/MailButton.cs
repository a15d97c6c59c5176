using System;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
    [RequireComponent(typeof(Button))]
    public class MailButton : MonoBehaviour
    {
        public event Action<MailButton> OnSelect;

        [SerializeField] private TMP_Text titleLabel;
        [SerializeField] private TMP_Text dateLabel;
        [SerializeField] private GameObject unreadObj;
        [SerializeField] private GameObject attachmentObj;

        public DalleNiaMail MailData { get; private set; }

        private bool selected;
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                SelectableUIHelper.SetSelected(this, selected);
                Refresh();
            }
        }

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                if (OnSelect != null)
                {
                    OnSelect(this);
                }
            });
        }

        public void Init(DalleNiaMail mail)
        {
            MailData = mail;
            titleLabel.text = mail.Title.Localize_Get();
            dateLabel.text = mail.TimeCreated.ToShortDateString();
            Refresh();
        }

        public void SetCollected()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (MailData == null)
            {
                return;
            }

            unreadObj.SetActive(!MailData.Opened && !selected);
            attachmentObj.SetActive(MailData.Content.Items != null && !MailData.Content.Collected);
        }
    }
}
