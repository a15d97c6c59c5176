/*
 * Client command with code 40 that restarts the arena: each of the player's arena missions is
 * reset and the current arena score goes to zero. Validation finds the arena mission chain and
 * reads its schedule from the Schedules singleton. It accepts the command only while that schedule
 * is active and otherwise returns EVENT_EXPIRED.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using DalleNia.Shared;
using UnityCommon.Diagnostics;
using UnityCommon.Singleton;
using UnityEngine;

namespace DalleNia.Server
{
    [RegisterCommand(CommandCode, "restart_arena_command")]
    public class RestartArena : IClientAsyncCommand
    {
        public const int CommandCode = 40;

        public RestartArena()
        {
        }

        public void Process(GameContext context)
        {
            ProcessShared(context);
            // The score reset sits in Process rather than ProcessShared, so calling ProcessShared
            // alone resets the missions but keeps the score.
            context.Player.CurrentArenaScore = 0;
        }

        public ValidationCode Validate(GameContext context)
        {
            return ValidateShared(context);
        }

        public int Code { get { return CommandCode; } }

        public DateTime CommandTime { get; private set; }

        public void ProcessShared(GameContext context)
        {
            foreach (ArenaMissionData data in context.Player.arenaMissions)
            {
                data.Reset();
            }
        }

        public ValidationCode ValidateShared(GameContext context)
        {
            var missionChainStatic = context.Data.allEventMissionChains.GetMissionChainStatic(MissionChainData.MissionType.ARENA);
            var schedule = Schedules.Instance.getSchedule(missionChainStatic.gameData.ID);

            if (schedule.isActive())
            {
                return ValidationCodes.SUCCESS;
            }

            return ValidationCodes.EVENT_EXPIRED;
        }
    }
}
