/*
 * Shows the account's mailbox as a list of buttons, newest first, with a detail pane for the
 * selected message. Init builds one MailButton per message, keeps them in mailButtons, and selects
 * the newest. SelectMessage fills the subject, body, date and attachments and shows either the
 * collect or the delete button. CollectRewards either opens an event reward popup or runs
 * CollectMailCommand. DeleteMail runs DeleteMailCommand and then selects the neighbouring message.
 */
using RentaLia;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RentaLia.Events;
using DG.Tweening.Core;
using RentaLia.EditorTools;
using Localization;
using DalleNia.UI;
using DalleNia.UI.Popups.States;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Util;
using TMPro;
using UnityCommon.Singleton;
using DalleNia;
using DalleNia.Events;
using DalleNia.UI.Menus;
using RentaLia.Client.Commands;
using DalleNia.Client.Commands;
using RentaLia.Client;
using DalleNia.Server;

namespace DalleNia.UI.Popups
{
    public class InboxPopup : PopupBehaviour<InboxPopupState>
    {
        [SerializeField] private GameObject messageContentObj;
        [SerializeField] private GameObject noMailObj;
        [SerializeField] private ScrollRect mailScrollRect;
        [SerializeField] private RectTransform mailList;
        [SerializeField] private RectTransform attachmentList;
        [SerializeField] private TMP_Text subjectLabel;
        [SerializeField] private TMP_Text bodyLabel;
        [SerializeField] private TMP_Text dateLabel;

        [Space]
        [SerializeField] private Button collectBtn;
        [SerializeField] private Button deleteBtn;

        [Space]
        [SerializeField] private GameObject mailItemPrefab;
        [SerializeField] private GameObject attachmentItemPrefab;

        /// <summary>
        /// The message whose content is shown; CollectRewards and DeleteMail act on it.
        /// </summary>
        private MailButton selectedMail;
        /// <summary>
        /// This list follows the on-screen order, so DeleteMail can use its indices to pick a
        /// neighbour.
        /// </summary>
        List<MailButton> mailButtons = new List<MailButton>();

        public override void Init(InboxPopupState state)
        {
            base.Init(state);

            List<DalleNiaMail> mailMessages = AccountManager.Current.mailbox.mailMessages;
            // Old buttons are destroyed before the list is rebuilt.
            ClientUtils.DestroyChildren(mailList.transform);
            // ToList makes a new sorted list, so the mailbox's own list keeps its order.
            mailMessages = mailMessages.OrderByDescending(x => x.TimeCreated).ToList();
            if (mailMessages.Count > 0)
            {
                // create button for each message in the mailbox
                MailButton lastMessage = null;
                foreach (DalleNiaMail mailMessage in mailMessages)
                {
                    GameObject button = Instantiate(mailItemPrefab, mailList);
                    MailButton buttonInfo = button.GetComponent<MailButton>();
                    buttonInfo.Init(mailMessage);
                    buttonInfo.OnSelect += SelectMessage;
                    mailButtons.Add(buttonInfo);
                    // Only the first button created, the newest message, is remembered.
                    if (lastMessage == null)
                    {
                        lastMessage = buttonInfo;
                    }
                }
                // select the first message in the mailbox
                if (lastMessage != null)
                {
                    SelectMessage(lastMessage);
                }
                ShowNoMail(false);
            }
            else
            {
                ShowNoMail(true);
            }
        }

        //  Updates the UI to show the currently selected mail message
        private void SelectMessage(MailButton m)
        {
            // ignore click if already selected
            if (selectedMail != null && m == selectedMail)
            {
                // Re-clicking the current message does nothing, so the attachments are not
                // rebuilt.
                return;
            }


            // select or deselect appropriate message
            if (selectedMail != null)
            {
                selectedMail.Selected = false;
            }
            selectedMail = m;
            selectedMail.Selected = true;
            // Selecting a message marks its data as opened.
            m.MailData.Opened = true;

            messageContentObj.SetActive(true);

            // show subject & body
            subjectLabel.text = m.MailData.Title.Localize_Get();
            bodyLabel.text = m.MailData.Content.Text.Localize_Get();
            dateLabel.text = m.MailData.TimeCreated.ToShortDateString();
            // enable collect button if message has items & there's items left to collect; else enable delete button
            collectBtn.gameObject.SetActive(m.MailData.Content.Items != null && !m.MailData.Content.Collected);
            deleteBtn.gameObject.SetActive(!collectBtn.gameObject.activeSelf);

            // Attachment rows are rebuilt on every selection and show the message's collected
            // state.
            ClientUtils.DestroyChildren(attachmentList.transform);
            if (m.MailData.Content.Items != null)
            {
                // populate rewards from message in attachments list
                foreach (MailContentsRewardInfo item in m.MailData.Content.Items)
                {
                    GameObject reward = Instantiate(attachmentItemPrefab, attachmentList);
                    MailAttachmentItem attachmentInfo = reward.GetComponent<MailAttachmentItem>();
                    attachmentInfo.Init(item, m.MailData.Content.Collected);
                }
            }
        }

        // checks for event mission chain rewards, if found, opens the event reward popup to collect. otherwise collects rewards from currently selected mail message
        public void CollectRewards()
        {
            MailContentsRewardInfo rewardInfo = null;
            // This assumes selectedMail is set and has Items; SelectMessage only shows the collect
            // button in that case.
            foreach (MailContentsRewardInfo reward in selectedMail.MailData.Content.Items)
            {
                // An eventId other than -1 marks an event mission chain reward; the first such
                // item decides the path.
                if (reward.eventId != -1)
                {
                    rewardInfo = reward;
                    break;
                }
            }

            if (rewardInfo != null)
            {
                var missionChainData = StaticData.Instance.allEventMissionChains.GetMissionChainData(rewardInfo.eventId);
                // The event popup gets the chain data and the reward's crate id; its collect
                // callback here does nothing.
                EventRewardPopupState state = new EventRewardPopupState(missionChainData, rewardInfo.crateId);
                state.OnCollectReward += () => 
                {
                };

                PopupManager.Instance.PushPopup(state);
            }
            else
            {
                // Collection is stamped with the player's current time and only updates the UI
                // when it validates as SUCCESS.
                ExecutionResult collectResult = AccountManager.CommandQueue.Execute(new CollectMailCommand(new List<DalleNiaMail> { selectedMail.MailData }, PlayerTime.Now));
                if (collectResult.ValidationCode == ValidationCodes.SUCCESS)
                {
                    selectedMail.SetCollected();
                    UIManager.Instance.playerBar.UpdateAllCurrencies();
                    deleteBtn.gameObject.SetActive(true);
                    collectBtn.gameObject.SetActive(false);

                    // Every attachment row is switched to its collected look to match the mail.
                    MailAttachmentItem[] buttons = attachmentList.GetComponentsInChildren<MailAttachmentItem>();
                    foreach (MailAttachmentItem button in buttons)
                    {
                        button.SetCollected();
                    }

                    // redirect to lootscene if new rewards exist
                    if (AccountManager.Current.RewardsExist())
                    {
                        // When the account has pending rewards, the popup closes and the loot
                        // scene loads.
                        UIManager.Instance.LoadScene("AwesomeLootScene");
                        Close();
                    }
                }
            }
        }

        private void ShowNoMail(bool toggle)
        {
            // true hides the content pane and the list and shows the empty-mailbox panel; false
            // does the reverse.
            messageContentObj.SetActive(!toggle);
            mailScrollRect.gameObject.SetActive(!toggle);
            noMailObj.SetActive(toggle);
        }

        public void DeleteMail()
        {
            ExecutionResult deleteResult = AccountManager.CommandQueue.Execute(new DeleteMailCommand(new List<DalleNiaMail> { selectedMail.MailData }, PlayerTime.Now));
            if (deleteResult.ValidationCode == ValidationCodes.SUCCESS)
            {
                // The index is read before removal. With three messages, deleting index 2 leaves
                // two and the clamp picks index 1; deleting index 0 selects the former second
                // message, now at 0.
                int removeIndex = mailButtons.IndexOf(selectedMail);
                mailButtons.Remove(selectedMail);
                DestroyObject(selectedMail.gameObject);

                // after successful deletion, select the mail now at the deleted mail's position
                if (mailButtons.Count > 0)
                {
                    removeIndex = Mathf.Clamp(removeIndex, 0, mailButtons.Count - 1);
                    SelectMessage(mailButtons[removeIndex]);
                }
                else
                {
                    ShowNoMail(true);
                }
            }
        }

        public override void Close()
        {
            // The close event is sent before the base close runs.
            EventManager.Instance.Send(new CloseInboxEvent());
            base.Close();
        }
    }
}
