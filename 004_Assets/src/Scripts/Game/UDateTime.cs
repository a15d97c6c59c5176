using System;
using RentaLia.Util;

namespace DalleNia
{
    // A point in time as UTC milliseconds since the Unix epoch
    [Serializable]
    public struct UDateTime
    {
        public long Milliseconds;

        public UDateTime(long milliseconds)
        {
            Milliseconds = milliseconds;
        }

        public DateTime Date
        {
            get { return EpochTime.UTCMilliseconds(Milliseconds); }
        }

        public static implicit operator DateTime(UDateTime t)
        {
            return t.Date;
        }

        public static implicit operator UDateTime(DateTime d)
        {
            DateTime utc = d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d;
            return new UDateTime((utc.Ticks - EpochTime.UTCMilliseconds(0).Ticks) / TimeSpan.TicksPerMillisecond);
        }

        public static implicit operator UDateTime(long milliseconds)
        {
            return new UDateTime(milliseconds);
        }

        public static explicit operator long(UDateTime t)
        {
            return t.Milliseconds;
        }

        public static DateTime operator +(UDateTime t, TimeSpan span) { return t.Date + span; }
        public static bool operator ==(UDateTime a, UDateTime b) { return a.Milliseconds == b.Milliseconds; }
        public static bool operator !=(UDateTime a, UDateTime b) { return a.Milliseconds != b.Milliseconds; }
        public static bool operator <(UDateTime a, UDateTime b) { return a.Milliseconds < b.Milliseconds; }
        public static bool operator >(UDateTime a, UDateTime b) { return a.Milliseconds > b.Milliseconds; }
        public static bool operator <=(UDateTime a, UDateTime b) { return a.Milliseconds <= b.Milliseconds; }
        public static bool operator >=(UDateTime a, UDateTime b) { return a.Milliseconds >= b.Milliseconds; }
        public static bool operator <(UDateTime a, DateTime b) { return a.Date < b; }
        public static bool operator >(UDateTime a, DateTime b) { return a.Date > b; }
        public static bool operator <=(UDateTime a, DateTime b) { return a.Date <= b; }
        public static bool operator >=(UDateTime a, DateTime b) { return a.Date >= b; }
        public static bool operator <(DateTime a, UDateTime b) { return a < b.Date; }
        public static bool operator >(DateTime a, UDateTime b) { return a > b.Date; }
        public static bool operator <=(DateTime a, UDateTime b) { return a <= b.Date; }
        public static bool operator >=(DateTime a, UDateTime b) { return a >= b.Date; }

        public override bool Equals(object obj)
        {
            return obj is UDateTime && ((UDateTime)obj).Milliseconds == Milliseconds;
        }

        public override int GetHashCode()
        {
            return Milliseconds.GetHashCode();
        }
    }
}
