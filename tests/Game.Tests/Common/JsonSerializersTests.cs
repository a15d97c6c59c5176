using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RentaLia.Server.JsonUtilities;
using Xunit;

namespace Game.Tests.Common
{
    public class JsonSerializersTests
    {
        class Holder
        {
            [JsonConverter(typeof(DictionaryJsonConverter))] public Dictionary<string, int> counts;
            [JsonConverter(typeof(MillisecondsToDateTimeConverter))] public DateTime atMs;
            [JsonConverter(typeof(SecondsToDateTimeConverter))] public DateTime atS;
            [JsonConverter(typeof(MillisecondsToTimeSpanConverter))] public TimeSpan span;
        }

        [Fact]
        public void ConvertedValuesRoundTrip()
        {
            var at = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            var holder = new Holder {
                counts = new Dictionary<string, int> { { "cat", 1 }, { "dog", 2 } },
                atMs = at.AddMilliseconds(250), atS = at, span = TimeSpan.FromSeconds(90),
            };

            string json = JsonConvert.SerializeObject(holder);
            Assert.Contains("\"counts\":{\"keys\":[\"cat\",\"dog\"],\"values\":[1,2]}", json);
            Assert.Contains($"\"atMs\":{at.EpochMilliseconds() + 250}", json);
            Assert.Contains($"\"atS\":{at.EpochSeconds()}", json);
            Assert.Contains("\"span\":90000", json);
            Assert.Equal("{\"keys\":[\"cat\",\"dog\"],\"values\":[1,2]}", JsonConvert.SerializeObject(holder.counts, new DictionaryJsonConverter()));

            var back = JsonConvert.DeserializeObject<Holder>(json);
            Assert.Equal(holder.counts, back.counts);
            Assert.Equal(holder.atMs, back.atMs);
            Assert.Equal(holder.atS, back.atS);
            Assert.Equal(holder.span, back.span);
        }

        [Fact]
        public void NullDictionaryReadsAsEmpty()
        {
            var back = JsonConvert.DeserializeObject<Holder>("{\"counts\":null}");
            Assert.Empty(back.counts);
        }
    }
}
