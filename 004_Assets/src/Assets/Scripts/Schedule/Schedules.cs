/*
 * Singleton cache of plain schedules, mission schedules and sale schedules, filled from one server
 * response and keyed by id. Plain schedules load first, because each mission and sale schedule is
 * initialised from the plain schedule its schedule_id points to. Queries then filter these
 * instances by whether they are active at the current player date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RSG;
using DalleNia;
using UnityCommon.Singleton;
namespace DalleNia.Shared
{
public class Schedules : SingletonBehaviour<Schedules>
{
    private Dictionary<int, ScheduleInstance> schedules_ = new Dictionary<int, ScheduleInstance>();
    private Dictionary<int, MissionScheduleInstance> mission_schedules = new Dictionary<int, MissionScheduleInstance>();
    private Dictionary<int, SaleScheduleInstance> sale_schedules = new Dictionary<int, SaleScheduleInstance>();

    public IPromise GetScheduleData (GameServer gameServer)
    {
        // The path combines the device platform, the client revision and the current account's
        // cohort. Any response code other than 200 rejects with the server's error message and
        // leaves the cached dictionaries unchanged.
        return gameServer.Get(string.Format("/schedules/{0}/{1}/{2}", UnityCommon.DeviceInfo.Platform, ClientVersion.Revision, AccountManager.Current.cohortID)).Then(response =>
        {
            if (response.responseCode == 200)
            {
                JObject jobject = JObject.Parse(response.stringValue);
                InitSchedules(JsonConvert.DeserializeObject<IEnumerable<ScheduleInstance>>(jobject.GetValue("s").ToString()));
                InitMissionSchedules(JsonConvert.DeserializeObject<IEnumerable<MissionScheduleInstance>>(jobject.GetValue("m").ToString()));
                InitSaleSchedules(JsonConvert.DeserializeObject<IEnumerable<SaleScheduleInstance>>(jobject.GetValue("sa").ToString()));
                return Promise.Resolved();
            }
            return Promise.Rejected(new Exception(response.errorMessage));
        });
    }

    private void InitSchedules (IEnumerable<ScheduleInstance> sis)
    {
        schedules_.Clear();
        foreach (ScheduleInstance si in sis)
        {
            // Add throws on a duplicate id, leaving the dictionary partly filled.
            schedules_.Add(si.id, si);
        }
    }

    private void InitMissionSchedules (IEnumerable<MissionScheduleInstance> sis)
    {
        mission_schedules.Clear();
        foreach (MissionScheduleInstance si in sis)
        {
            // Throws KeyNotFoundException if schedule_id names a schedule missing from the "s"
            // list.
            si.Init(schedules_[si.schedule_id]);
            mission_schedules.Add(si.id, si);
        }
    }

    public List<MissionScheduleInstance> getActiveMissionSchedules ()
    {
        return mission_schedules.Values.Where(x => x.isActive()).ToList();
    }

    public MissionScheduleInstance getSchedule (int missionId)
    {
        // Returns the first schedule whose mission_event_id matches, or null when none does, since
        // a default KeyValuePair has a null Value.
        return mission_schedules.FirstOrDefault(x => x.Value.mission_event_id == missionId).Value;
    }

    /// <summary>
    /// Among inactive mission schedules, picks the one with the earliest next start; returns null
    /// if every schedule is active or none are loaded.
    /// </summary>
    public MissionScheduleInstance getNextActiveMissionSchedule ()
    {
        MissionScheduleInstance nextSchedule = null;
        List<MissionScheduleInstance> instances = mission_schedules.Values.Where(x => !x.isActive()).ToList();
        foreach (MissionScheduleInstance si in instances)
        {
            if (nextSchedule == null || (nextSchedule != null && si.getNextStartTime() < nextSchedule.getNextStartTime()))
            {
                nextSchedule = si;
            }
        }
        return nextSchedule;
    }

    private void InitSaleSchedules (IEnumerable<SaleScheduleInstance> sis)
    {
        sale_schedules.Clear();
        foreach (SaleScheduleInstance si in sis)
        {
            si.Init(schedules_[si.schedule_id]);
            sale_schedules.Add(si.id, si);
        }
    }

    public List<SaleScheduleInstance> getActiveSaleSchedules ()
    {
        return sale_schedules.Values.Where(x => x.isActive()).ToList();
    }
}
}
