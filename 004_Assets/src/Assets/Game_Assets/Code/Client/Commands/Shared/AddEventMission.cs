/*
 * Command with code 16 that adds an event-mission entry for the player, taking its type from the
 * event's mission chain data. Process and Validate both delegate to the Shared methods, and
 * validation fails when the event id has no chain data.
 */
using System;
using RentaLia.Client.Commands;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleNia.Server;
using DalleNia.Shared;

namespace DalleNia.Server
{
	[RegisterCommand(CommandCode, "add_event_mission")]
	public class AddEventMission : IClientAsyncCommand
	{
		public const int CommandCode = 16;

		public AddEventMission ()
		{}

		public AddEventMission(DateTime time, int eventId, DateTime endDate)
		{
			this.CommandTime = time;
			this.eventId = eventId;
			this.endDate = endDate;
		}

		public void Process(GameContext context)
		{
			ProcessShared(context);
		}

		public ValidationCode Validate(GameContext context) {
			return ValidateShared (context);
		}

		public int Code {
			get {
				return CommandCode;
			}
		}

		public DateTime CommandTime { get; private set; }

		[JsonProperty("eventId")]
		public int eventId { get; private set; }

		[JsonProperty("end_date")]
		public DateTime endDate { get; private set; }

		public void ProcessShared(GameContext context)
		{
			// Adding only when the id is absent makes a repeated command a no-op, and the existing
			// entry keeps its end date.
			if (!context.Player.eventMissionInfo.ContainsKey(eventId)) {
				context.Player.eventMissionInfo.Add(eventId, new EventInfoData(eventId, context.Data.allEventMissionChains.missionchain[eventId].gameData.type, endDate));
			}
		}

		public ValidationCode ValidateShared(GameContext context) {
			// GetMissionChainData returning null marks the event id as unknown, and Execute then
			// rejects the command without processing it.
			return context.Data.allEventMissionChains.GetMissionChainData (eventId) == null ? ValidationCodes.INVALID_EVENT_MISSION_ID : ValidationCodes.SUCCESS;
		}
	}
}
