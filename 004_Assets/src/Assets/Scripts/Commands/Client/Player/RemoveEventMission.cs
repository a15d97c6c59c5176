/*
 * Client command with code 33 that removes one event mission entry from the player and, when that
 * entry still has rewards to collect, builds mail attachments for them. ProcessShared looks the
 * entry up by eventId and reads its loot crate at the player's level. It classifies the crate as
 * holding character or tech tokens, currency, or both, and that classification picks the
 * attachment form. The attachments collect in a private list on the command instance. Validation
 * always succeeds, so the only existence check is inside ProcessShared.
 */
using System;
using System.Collections.Generic;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "remove_event_mission")]
    public class RemoveEventMission : IClientAsyncCommand
    {
        public const int CommandCode = 33;

        private List<MailContentsRewardInfo> attachments = new List<MailContentsRewardInfo>();

        public RemoveEventMission()
        {
        }

        public RemoveEventMission(DateTime time, int eventId)
        {
            CommandTime = time;
            this.eventId = eventId;
        }

        public void Process(GameContext context)
        {
            ProcessShared(context);
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidateShared(context);
        }

        public int Code { get { return CommandCode; } }

        public DateTime CommandTime { get; private set; }

        [JsonProperty]
        public int eventId { get; private set; }

        public void ProcessShared(GameContext context)
        {
            // A missing eventId does nothing: no attachment is built and no entry is removed.
            if (context.Player.eventMissionInfo.ContainsKey(eventId))
            {
                EventInfoData eventInfoData = context.Player.eventMissionInfo[eventId];
                CrateStatic crateStatic = context.Data.allCrates.Get(eventInfoData.lootSetId);

                if (crateStatic != null)
                {
                    CrateData crateData = crateStatic.getGameData(context.Player.level);

                    bool hasBeastTokens = false, hasCurrency = false, hasStuffedToys = false;
                    // Guaranteed rewards set the flags by kind. A reward that is neither currency,
                    // character token nor tech sets no flag.
                    foreach (RewardStatic reward in crateData.GuaranteedRewards.Keys)
                    {
                        if (reward.gameData.IsCurrency())
                        {
                            hasCurrency = true;
                        }
                        else if (reward.gameData.IsCharacterToken() || reward.gameData.IsTech())
                        {
                            hasBeastTokens = true;
                        }
                    }

                    // Possible random character tokens or snap-ons also count as tokens, even when
                    // no guaranteed reward is one.
                    if (crateData.TotalPossibleCharacterToken > 0 || crateData.TotalSnapOns > 0)
                    {
                        hasBeastTokens = true;
                    }

                    if (crateData.SoftCurrency > 0 || crateData.HardCurrency > 0)
                    {
                        hasCurrency = true;
                    }

                    // Example: a crate with a guaranteed currency reward and TotalSnapOns of 2
                    // sets both flags. hasStuffedToys is then true, and the whole crate is
                    // attached by its loot set id.
                    hasStuffedToys = hasBeastTokens && hasCurrency;

                    if (eventInfoData.rewardsToCollect)
                    {
                        if (hasStuffedToys)
                        {
                            MailContentsRewardInfo attachment = new MailContentsRewardInfo(eventInfoData.lootSetId);
                            attachments.Add(attachment);
                        }
                        else if (hasBeastTokens)
                        {
                            MailContentsRewardInfo attachment = new MailContentsRewardInfo();
                            attachment.crateId = eventInfoData.lootSetId;
                            attachment.eventId = eventInfoData.ID;
                            attachments.Add(attachment);
                        }
                        else if (hasCurrency)
                        {
                            // Rewards are rolled at this point only when the crate has currency
                            // and no tokens. They use the command time and no unit, and each
                            // rolled reward becomes its own attachment with its total amount.
                            var crateGenerationData = context.Player.GenerateRewards(context, CommandTime, crateStatic, UnitName.NONE);

                            foreach (var reward in crateGenerationData)
                            {
                                MailContentsRewardInfo attachment = new MailContentsRewardInfo(reward.Key.ID, reward.Value.totalRewards());
                                attachments.Add(attachment);
                            }
                        }
                    }
                }

                // This runs whether or not the crate was found or rewards were pending, so an
                // existing entry is dropped in every case.
                context.Player.eventMissionInfo.Remove(eventId);
            }
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
