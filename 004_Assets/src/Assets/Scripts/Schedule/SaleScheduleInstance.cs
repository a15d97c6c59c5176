/*
 * Holds one scheduled sale entry, mapped to the schedules_sales table and to JSON with matching
 * field names: which schedule, which store item, when it starts, and a note. The parameterized
 * constructor and editSaleInstance set the same four values and leave id untouched.
 */
using System;
using Database;
using Newtonsoft.Json;
using Shared.Database;

namespace DalleNia.Shared
{
	[Table("schedules_sales")]
	public class SaleScheduleInstance : ScheduleInstance
	{
		public SaleScheduleInstance() : base()
		{		
		}

		public SaleScheduleInstance(int scheduleId, int storeItemId, DateTime start, string note)
		{		
			schedule_id = scheduleId;
			store_item_id = storeItemId;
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
		
		[Column("store_item_id")]
		[JsonProperty("store_item_id")]
		public int store_item_id { get; protected set; }
		
		[Column("start_time")]
		[JsonProperty("start_time")]
		public DateTime startTime { get; protected set; }
		
		[Column("note")]
		[JsonProperty("note")]
		public string note { get; protected set; }
		
		#endregion

		public void editSaleInstance(int scheduleId, int storeItemId, DateTime start, string note)
		{
			schedule_id = scheduleId;
			store_item_id = storeItemId;
			startTime = start;
			this.note = note;
		}
	}
}
