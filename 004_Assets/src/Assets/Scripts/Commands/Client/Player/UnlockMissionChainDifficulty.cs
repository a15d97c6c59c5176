/*
 * Client command with code 47 that records the last unlocked difficulty for the mission chain
 * mcId. The difficulty travels as an int and is cast to GameConstants.DifficultySetting only when
 * processed. Validation always succeeds.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "unlock_mission_chain_difficulty")]
    public class UnlockMissionChainDifficulty : IClientAsyncCommand
    {
        public const int CommandCode = 47;

        public UnlockMissionChainDifficulty()
        {
        }

        /// <summary>
        /// This constructor takes no time stamp, so CommandTime stays at default(DateTime), which
        /// is DateTime.MinValue.
        /// </summary>
        public UnlockMissionChainDifficulty(int difficulty, int mcId)
        {
            this.difficulty = difficulty;
            this.mcId = mcId;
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
        public int mcId { get; private set; }

        [JsonProperty]
        public int difficulty { get; private set; }

        public void ProcessShared(GameContext context)
        {
            // A C# enum cast accepts any int, so the value passes to SetLastMissionChainUnlocked
            // whether or not it matches a declared DifficultySetting member.
            context.Player.SetLastMissionChainUnlocked((GameConstants.DifficultySetting)difficulty, mcId);
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
