/*
 * Holds one scheduled mission entry, mapped to the schedules_missions table and to JSON with
 * matching field names: which schedule, which mission event, when it starts, and a note. The
 * parameterized constructor and editMissionInstance set the same four values and leave id
 * untouched.
 */
using System;
using Database;
using Newtonsoft.Json;
using Shared.Database;

namespace DalleNia.Shared
{
	[Table("schedules_missions")]
	public class MissionScheduleInstance : ScheduleInstance
	{
		public MissionScheduleInstance() : base()
		{		
		}

		public MissionScheduleInstance(int scheduleId, int missionEventId, DateTime start, string note)
		{		
			schedule_id = scheduleId;
			mission_event_id = missionEventId;
			startTime = start;
			this.note = note;
		}

		public void Init(ScheduleInstance scheduleInstance)
		{
			Clone(scheduleInstance);
			// Runs after Clone, so it reads this object's startTime as it stands once the copy has
			// run.
			Init(startTime);
		}

		#region Properties
		[Column("id", PrimaryKey = true)]
		[JsonProperty("id")]
		public int id { get; protected set; }
		
		[Column("schedule_id")]
		[JsonProperty("schedule_id")]
		public int schedule_id { get; protected set; }
		
		[Column("mission_event_id")]
		[JsonProperty("mission_event_id")]
		public int mission_event_id { get; protected set; }
		
		[Column("start_time")]
		[JsonProperty("start_time")]
		public DateTime startTime { get; protected set; }
		
		[Column("note")]
		[JsonProperty("note")]
		public string note { get; protected set; }
		
		#endregion

		public void editMissionInstance(int scheduleId, int missionEventId, DateTime start, string note)
		{
			schedule_id = scheduleId;
			mission_event_id = missionEventId;
			startTime = start;
			this.note = note;
		}
	}
}
