/*
 * Puts a unit into a slot of one of the player's teams, through command code 6. Validate succeeds
 * only when Player.CanEquipUnit accepts the team, slot and unit IDs, and otherwise reports
 * INSUFFICIENT_CURRENCY. ProcessShared makes the change through Player.EquipUnit. Process then
 * sends a UnitEquippedEvent for the unit through the EventManager.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using RentaLia.Server.Utilities;

using Newtonsoft.Json;

using UnityCommon.Singleton;
using DalleNia.Shared;
using DalleNia.UI;
using DalleNia.Events;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "equip_unit")]
    partial class EquipUnit : IClientAsyncCommand
    {
        public const int CommandCode = 6;

        public EquipUnit(DateTime timestamp, int teamId, int slotId, int unitId)
        {
            CommandTime = timestamp;
            this.teamId = teamId;
            this.slotId = slotId;
            this.unitId = unitId;
        }

        public EquipUnit() { }

        public void Process(GameContext context)
        {
            ProcessShared(context);
            // Sent only after ProcessShared has applied the change, with the unit ID cast to
            // UnitName, so listeners react to the updated team.
            EventManager.Instance.Send(new UnitEquippedEvent((UnitName) this.unitId));
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidateShared(context);
        }

        public int Code
        {
            get
            {
                // The literal 6 equals CommandCode, which is the code the command is registered
                // under; if either changes, the other must change with it or the two codes will
                // differ.
                return 6;
            }
        }

        public DateTime CommandTime
        {
            get;
            private set;
        } = default(DateTime);

        [JsonProperty]
        public int teamId
        {
            get; private set;
        } = default(int);

        [JsonProperty]
        public int slotId
        {
            get; private set;
        } = default(int);

        [JsonProperty]
        public int unitId
        {
            get; private set;
        } = default(int);
    }

    //All shared code
    partial class EquipUnit
    {

        public void ProcessShared(GameContext context)
        {
            // Process the command.
            context.Player.EquipUnit(teamId, slotId, unitId);
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            // Validate the command.
            if (context.Player.CanEquipUnit(teamId, slotId, unitId))
            {
                return ValidationCodes.SUCCESS;
            }
            else
            {
                return ValidationCodes.INSUFFICIENT_CURRENCY;
            }
        }
    }

}// namespace
