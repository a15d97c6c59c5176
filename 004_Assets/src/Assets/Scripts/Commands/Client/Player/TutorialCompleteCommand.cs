/*
 * Client command with code 1 that marks the tutorial identified by tutorialID as completed on the
 * player. Validation always succeeds and processing is a single call into the player, so nothing
 * in this class looks at repeated or unknown ids.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "tutorial_complete")]
    class TutorialCompleteCommand : IClientAsyncCommand
    {
        public const int CommandCode = 1;

        public TutorialCompleteCommand(DateTime timestamp, int tID)
        {
            CommandTime = timestamp;
            // tutorialID has a private setter marked [JsonProperty], so it is set either here or
            // from the serialized command.
            tutorialID = tID;
        }

        public TutorialCompleteCommand()
        {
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
        public int tutorialID { get; private set; }

        public void ProcessShared(GameContext context)
        {
            context.Player.SetTutorialCompleted(tutorialID);
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            return ValidationCodes.SUCCESS;
        }
    }
}
