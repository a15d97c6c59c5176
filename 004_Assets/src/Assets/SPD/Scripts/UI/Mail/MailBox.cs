/*
 * Keeps a player's mail list with unread and highest-seen ID counters, and turns selected messages
 * into granted rewards. AddMail merges fetched mail and skips IDs already held.
 * TryToAutoCollectMail only builds a collect command for auto-open mail and hands it to the
 * account command queue. Reward granting happens in Collect, which needs a game context and a
 * command time. RemoveMail collects the listed mail before deleting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RentaLia.Client.Mail;
using RentaLia.Extensions;
using Localization;
using RentaLia.EasyUI;
using DalleNia.Shared;
using UnityCommon.Singleton;

namespace DalleNia {
    [Serializable]
    public class MailBox {
        public int numUnreadMail = 0;
        public bool hasNewMail = false;
        public List<DalleNiaMail> mailMessages = new List<DalleNiaMail>();
        public ulong highestMailIDSeen;

        /// <summary>
        /// IDs already stored are skipped, including repeats within the same batch, so re-fetching
        /// mail leaves the counters unchanged. For example, receiving IDs 5 and 9 when 5 is held
        /// adds only 9 and raises highestMailIDSeen to 9 if it was lower. hasNewMail is set even
        /// for opened mail, and nothing in this class lowers numUnreadMail.
        /// </summary>
        public void AddMail(List<DalleNiaMail> newMail) {
            foreach (DalleNiaMail m in newMail) {
                if (!mailMessages.Any(x => x.ID == m.ID)) { 
                    if (!m.Opened) numUnreadMail++;
                    hasNewMail = true;
                    mailMessages.Add(m);
                    if (m.ID > highestMailIDSeen) {
                        highestMailIDSeen = m.ID;
                    }
                }
            }
        }

        // check to see if any mail should be automatically collected
        public bool TryToAutoCollectMail()
        {                        
            var autoMail = new List<DalleNiaMail>();
            // A candidate must be flagged auto-open, unread and not yet collected. This method
            // changes none of those flags itself.
            var mailToAutoOpen = mailMessages.FindAll(x => x.AutoOpen && !x.Opened && !x.Content.Collected);
            foreach (var mail in mailToAutoOpen)
            {
                autoMail.Add(mail);
            }

            if (autoMail.Count > 0)
            {
                var cmd = new Server.CollectMailCommand(autoMail, PlayerTime.Now);
                SingletonBehaviour<AccountManager>.Instance.commandQueue.Execute(cmd);
                // True means a collect command was passed to the queue.
                return true;
            }

            return false;         
        }

        /// <summary>
        /// Marks the mail dirty, opened and collected before granting anything, then walks its
        /// items, treating a null list as empty. An item with a non-negative rewardId grants that
        /// reward, with stack as the base amount and zero bonus. Otherwise a non-negative crateId
        /// rolls the crate through GenerateRewards and adds each result, passing whether the crate
        /// is locked. An item with both IDs negative grants nothing.
        /// </summary>
        void CollectMail(DalleNiaMail mail, RentaLia.Server.Commands.Shared.GameContext context, DateTime commandTime) {
            mail.dirty = true;
            mail.Opened = true;
            mail.Content.Collected = true;

            foreach (MailContentsRewardInfo info in mail.Content.Items ?? new List<MailContentsRewardInfo>()) {
                if (info.rewardId >= 0) {
                    RewardData rd = context.Data.allRewards.Get(info.rewardId).gameData;
                    context.Player.AddReward(context.Data, rd, new RewardAmount(info.stack, 0));
                }
                else if(info.crateId >= 0) {
                    CrateStatic crate = context.Data.allCrates.Get(info.crateId);
                    Dictionary<RewardData, RewardAmount> rewards = context.Player.GenerateRewards(context, commandTime, crate, UnitName.NONE, -1);
                    foreach (var reward in rewards) {
                        context.Player.AddReward(context.Data, reward.Key, reward.Value, crate.IsLockedCrate());
                    }
                }
            }
        }



        public void Collect(List<ulong> mailIDs, RentaLia.Server.Commands.Shared.GameContext context, DateTime commandTime) {
            // IDs not in the box are ignored, and mail that is already collected is skipped, so
            // collecting the same ID twice grants its rewards only once.
            foreach (DalleNiaMail m in mailMessages.Where(x => !x.Content.Collected && mailIDs.Contains(x.ID))) {
                if (!m.Content.Collected) {
                    CollectMail(m, context, commandTime);
                }
            }
        }

        public void RemoveMail(List<ulong> mailIDs, RentaLia.Server.Commands.Shared.GameContext context, DateTime commandTime) {
            // this call will collect mail if it's not collected
            Collect(mailIDs, context, commandTime);
            // Runs after Collect, so uncollected rewards are granted before the entries disappear.
            // Every entry with a listed ID is removed, whether it was collected or not.
            mailMessages.RemoveAll(x => mailIDs.Contains(x.ID));
        }
    }
}
