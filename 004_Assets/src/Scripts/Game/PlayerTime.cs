/*
 * Keeps a millisecond offset between the server clock and the device clock and derives the
 * player's current time and daily boundaries from it. SyncPlayerTime or either SetTimeDifference
 * overload sets the offset, Now adds it to the device's UTC epoch time, and NewDay and NextNewDay
 * are built from Now with NEW_DAY_OFFSET hours.
 */
using System;
using RentaLia.Client;
using RentaLia.ELOFactors;
using RentaLia.Promotion;
using RentaLia.Util;
using Newtonsoft.Json;
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia
{
    public class PlayerTime
    {
        /// <summary>
        /// Server minus client in milliseconds; it starts at 0, so before any sync Now is device
        /// time.
        /// </summary>
        private static long differenceInMS_ = 0;

        public static UDateTime Now
        {
            get
            {
                return RealNow;
            }
        }

        public static UDateTime RealNow
        {
            get
            {
                return new UDateTime((long)EpochTime.NowUTCMilliseconds + differenceInMS_);
            }
        }

        public static void SetTimeDifference(UDateTime server, UDateTime client)
        {
            // This overload also stores the offset on the current account when one exists; the
            // long overload does not.
            differenceInMS_ = server.Milliseconds - client.Milliseconds;

            if (AccountManager.Current != null)
            {
                AccountManager.Current.PlayerTimeDiff = differenceInMS_;
            }
        }

        public static void SetTimeDifference(long differenceInMS)
        {
            differenceInMS_ = differenceInMS;
        }

        public static void SyncPlayerTime(UnityWebResponse response)
        {
            string dateStr;
            // Uses the HTTP Date header; a response without it leaves the offset unchanged, and
            // DateTime.Parse throws on a malformed value.
            if (response.responseHeaders.TryGetValue("Date", out dateStr))
            {
                DateTime serverTime = DateTime.Parse(dateStr).ToUniversalTime();
                // The device clock is read when the response is handled, so transfer delay is part
                // of the offset.
                SetTimeDifference(serverTime, DateTime.UtcNow);
            }
        }

        public static UDateTime NewDay
        {
            get
            {
                DateTime d = Now.Date;

                DateTime start = new DateTime(d.Year, d.Month, d.Day).AddHours(GameConstants.NEW_DAY_OFFSET);
                // Before the offset hour, the current day is the one that began yesterday; with an
                // offset of 4, 02:00 belongs to the day that started at 04:00 the previous day.
                if ((DateTime)Now < start)
                {
                    start = start.AddDays(-1);
                }
                return start;
            }
        }

        public static UDateTime NextNewDay
        {
            get
            {
                DateTime d = NewDay.Date.AddDays(1);
                return d;
            }
        }

        public static TimeSpan TimeUntilNextNewDay
        {
            get
            {
                return ((DateTime)NextNewDay).Subtract((DateTime)Now);
            }
        }
    }
}
