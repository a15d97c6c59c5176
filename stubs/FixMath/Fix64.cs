// Stand-in for FixMath.NET's Fix64: a Q31.32 fixed-point number; arithmetic saturates at MinValue/MaxValue.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace FixMath.NET
{
    [Serializable, JsonConverter(typeof(Fix64JsonConverter))]
    public struct Fix64
    {
        const long ONE = 1L << 32;
        readonly long m_rawValue;

        public static readonly Fix64 MaxValue = new Fix64(long.MaxValue);
        public static readonly Fix64 MinValue = new Fix64(long.MinValue);
        public static readonly Fix64 One = new Fix64(ONE);
        public static readonly Fix64 Zero = new Fix64(0L);

        Fix64(long rawValue) { m_rawValue = rawValue; }

        public long RawValue => m_rawValue;

        static Fix64 Saturate(Int128 raw) => new Fix64(raw > long.MaxValue ? long.MaxValue : raw < long.MinValue ? long.MinValue : (long)raw);

        public static Fix64 Abs(Fix64 value) => value.m_rawValue < 0 ? -value : value;

        public static Fix64 Min(Fix64 a, Fix64 b) => a < b ? a : b;

        public static Fix64 Max(Fix64 a, Fix64 b) => a > b ? a : b;

        public static Fix64 Clamp(Fix64 value, Fix64 min, Fix64 max) => value < min ? min : value > max ? max : value;

        public static Fix64 Lerp(Fix64 a, Fix64 b, Fix64 t) => a + (b - a) * Clamp(t, Zero, One);

        public static Fix64 FastAdd(Fix64 x, Fix64 y) => x + y;

        public static Fix64 FastMul(Fix64 x, Fix64 y) => x * y;

        public static Fix64 Sqrt(Fix64 x)
        {
            if (x.m_rawValue < 0)
                throw new ArgumentOutOfRangeException(nameof(x), "Negative value passed to Sqrt");
            UInt128 n = (UInt128)(ulong)x.m_rawValue << 32, root = 0, bit = (UInt128)1 << 126;
            while (bit > n) bit >>= 2;
            while (bit != 0)
            {
                if (n >= root + bit) { n -= root + bit; root = (root >> 1) + bit; }
                else root >>= 1;
                bit >>= 2;
            }
            if (n > root) root++;
            return new Fix64((long)root);
        }

        public static Fix64 Atan2(Fix64 y, Fix64 x) => Math.Atan2(y, x);

        public static Fix64 operator +(Fix64 x, Fix64 y) => Saturate((Int128)x.m_rawValue + y.m_rawValue);
        public static Fix64 operator -(Fix64 x, Fix64 y) => Saturate((Int128)x.m_rawValue - y.m_rawValue);
        public static Fix64 operator *(Fix64 x, Fix64 y) => Saturate((Int128)x.m_rawValue * y.m_rawValue / ONE);
        public static Fix64 operator /(Fix64 x, Fix64 y)
        {
            if (y.m_rawValue == 0) throw new DivideByZeroException();
            return Saturate(((Int128)x.m_rawValue << 32) / y.m_rawValue);
        }
        public static Fix64 operator %(Fix64 x, Fix64 y) => new Fix64(y.m_rawValue == -1 ? 0 : x.m_rawValue % y.m_rawValue);
        public static Fix64 operator -(Fix64 x) => x.m_rawValue == long.MinValue ? MaxValue : new Fix64(-x.m_rawValue);
        public static bool operator ==(Fix64 x, Fix64 y) => x.m_rawValue == y.m_rawValue;
        public static bool operator !=(Fix64 x, Fix64 y) => x.m_rawValue != y.m_rawValue;
        public static bool operator <(Fix64 x, Fix64 y) => x.m_rawValue < y.m_rawValue;
        public static bool operator >(Fix64 x, Fix64 y) => x.m_rawValue > y.m_rawValue;
        public static bool operator <=(Fix64 x, Fix64 y) => x.m_rawValue <= y.m_rawValue;
        public static bool operator >=(Fix64 x, Fix64 y) => x.m_rawValue >= y.m_rawValue;

        // Mixed forms: without them `fix * 0.5` or `fix > 1f` would be ambiguous between Fix64 and the number type.
        public static Fix64 operator +(Fix64 x, long y) => x + (Fix64)y;
        public static Fix64 operator +(long x, Fix64 y) => (Fix64)x + y;
        public static Fix64 operator +(Fix64 x, float y) => x + (Fix64)y;
        public static Fix64 operator +(float x, Fix64 y) => (Fix64)x + y;
        public static Fix64 operator +(Fix64 x, double y) => x + (Fix64)y;
        public static Fix64 operator +(double x, Fix64 y) => (Fix64)x + y;
        public static Fix64 operator -(Fix64 x, long y) => x - (Fix64)y;
        public static Fix64 operator -(long x, Fix64 y) => (Fix64)x - y;
        public static Fix64 operator -(Fix64 x, float y) => x - (Fix64)y;
        public static Fix64 operator -(float x, Fix64 y) => (Fix64)x - y;
        public static Fix64 operator -(Fix64 x, double y) => x - (Fix64)y;
        public static Fix64 operator -(double x, Fix64 y) => (Fix64)x - y;
        public static Fix64 operator *(Fix64 x, long y) => x * (Fix64)y;
        public static Fix64 operator *(long x, Fix64 y) => (Fix64)x * y;
        public static Fix64 operator *(Fix64 x, float y) => x * (Fix64)y;
        public static Fix64 operator *(float x, Fix64 y) => (Fix64)x * y;
        public static Fix64 operator *(Fix64 x, double y) => x * (Fix64)y;
        public static Fix64 operator *(double x, Fix64 y) => (Fix64)x * y;
        public static Fix64 operator /(Fix64 x, long y) => x / (Fix64)y;
        public static Fix64 operator /(long x, Fix64 y) => (Fix64)x / y;
        public static Fix64 operator /(Fix64 x, float y) => x / (Fix64)y;
        public static Fix64 operator /(float x, Fix64 y) => (Fix64)x / y;
        public static Fix64 operator /(Fix64 x, double y) => x / (Fix64)y;
        public static Fix64 operator /(double x, Fix64 y) => (Fix64)x / y;
        public static Fix64 operator %(Fix64 x, long y) => x % (Fix64)y;
        public static Fix64 operator %(long x, Fix64 y) => (Fix64)x % y;
        public static Fix64 operator %(Fix64 x, float y) => x % (Fix64)y;
        public static Fix64 operator %(float x, Fix64 y) => (Fix64)x % y;
        public static Fix64 operator %(Fix64 x, double y) => x % (Fix64)y;
        public static Fix64 operator %(double x, Fix64 y) => (Fix64)x % y;
        public static bool operator ==(Fix64 x, long y) => x == (Fix64)y;
        public static bool operator ==(long x, Fix64 y) => (Fix64)x == y;
        public static bool operator ==(Fix64 x, float y) => x == (Fix64)y;
        public static bool operator ==(float x, Fix64 y) => (Fix64)x == y;
        public static bool operator ==(Fix64 x, double y) => x == (Fix64)y;
        public static bool operator ==(double x, Fix64 y) => (Fix64)x == y;
        public static bool operator !=(Fix64 x, long y) => x != (Fix64)y;
        public static bool operator !=(long x, Fix64 y) => (Fix64)x != y;
        public static bool operator !=(Fix64 x, float y) => x != (Fix64)y;
        public static bool operator !=(float x, Fix64 y) => (Fix64)x != y;
        public static bool operator !=(Fix64 x, double y) => x != (Fix64)y;
        public static bool operator !=(double x, Fix64 y) => (Fix64)x != y;
        public static bool operator <(Fix64 x, long y) => x < (Fix64)y;
        public static bool operator <(long x, Fix64 y) => (Fix64)x < y;
        public static bool operator <(Fix64 x, float y) => x < (Fix64)y;
        public static bool operator <(float x, Fix64 y) => (Fix64)x < y;
        public static bool operator <(Fix64 x, double y) => x < (Fix64)y;
        public static bool operator <(double x, Fix64 y) => (Fix64)x < y;
        public static bool operator >(Fix64 x, long y) => x > (Fix64)y;
        public static bool operator >(long x, Fix64 y) => (Fix64)x > y;
        public static bool operator >(Fix64 x, float y) => x > (Fix64)y;
        public static bool operator >(float x, Fix64 y) => (Fix64)x > y;
        public static bool operator >(Fix64 x, double y) => x > (Fix64)y;
        public static bool operator >(double x, Fix64 y) => (Fix64)x > y;
        public static bool operator <=(Fix64 x, long y) => x <= (Fix64)y;
        public static bool operator <=(long x, Fix64 y) => (Fix64)x <= y;
        public static bool operator <=(Fix64 x, float y) => x <= (Fix64)y;
        public static bool operator <=(float x, Fix64 y) => (Fix64)x <= y;
        public static bool operator <=(Fix64 x, double y) => x <= (Fix64)y;
        public static bool operator <=(double x, Fix64 y) => (Fix64)x <= y;
        public static bool operator >=(Fix64 x, long y) => x >= (Fix64)y;
        public static bool operator >=(long x, Fix64 y) => (Fix64)x >= y;
        public static bool operator >=(Fix64 x, float y) => x >= (Fix64)y;
        public static bool operator >=(float x, Fix64 y) => (Fix64)x >= y;
        public static bool operator >=(Fix64 x, double y) => x >= (Fix64)y;
        public static bool operator >=(double x, Fix64 y) => (Fix64)x >= y;

        public static implicit operator Fix64(int value) => new Fix64((long)value << 32);
        public static implicit operator Fix64(long value) => Saturate((Int128)value << 32);
        public static implicit operator Fix64(float value) => (double)value;
        public static implicit operator Fix64(double value) => new Fix64((long)Math.Round(Math.Clamp(value * ONE, long.MinValue, long.MaxValue)));
        public static implicit operator Fix64(decimal value) => new Fix64((long)Math.Round(Math.Clamp(value * ONE, long.MinValue, long.MaxValue)));
        public static implicit operator float(Fix64 value) => (float)(double)value;
        public static implicit operator double(Fix64 value) => (double)value.m_rawValue / ONE;
        public static explicit operator decimal(Fix64 value) => (decimal)value.m_rawValue / ONE;
        public static explicit operator long(Fix64 value) => value.m_rawValue / ONE;
        public static explicit operator int(Fix64 value) => (int)(value.m_rawValue / ONE);

        public override bool Equals(object obj) => obj is Fix64 other && other.m_rawValue == m_rawValue;

        public override int GetHashCode() => m_rawValue.GetHashCode();

        public override string ToString() => Shortest().ToString();

        internal decimal Shortest()
        {
            decimal value = (decimal)this;
            for (int digits = 0; ; digits++)
            {
                decimal rounded = Math.Round(value, digits);
                if (rounded < 2147483648m && ((Fix64)rounded).m_rawValue == m_rawValue) return rounded;
            }
        }
    }

    class Fix64JsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(Fix64);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(((Fix64)value).Shortest());

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => reader.Value switch
        {
            decimal d => (Fix64)d,
            double f => (Fix64)f,
            _ => (Fix64)Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture)
        };
    }
}
