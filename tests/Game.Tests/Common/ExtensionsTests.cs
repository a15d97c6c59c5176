using System;
using System.Collections.Generic;
using Xunit;

namespace Game.Tests.Common
{
    public class ExtensionsTests
    {
        [Fact]
        public void EpochConversions()
        {
            var at = new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc);
            Assert.Equal(1000000000L, at.EpochSeconds());
            Assert.Equal(1000000000000L, at.EpochMilliseconds());
            Assert.Equal(at, 1000000000000L.ToEpochMillisecondsDateTime());
            Assert.Equal(at, 1000000000L.ToEpochSecondsDateTime());
        }

        [Fact]
        public void ClampedArithmeticStopsAtTheEnds()
        {
            var day = TimeSpan.FromDays(1);
            Assert.Equal(DateTime.MaxValue, DateTime.MaxValue.AddDays(-0.5).ClampedAdd(day));
            Assert.Equal(DateTime.MinValue, DateTime.MinValue.AddDays(0.5).ClampedAdd(-day));
            Assert.Equal(DateTime.MinValue, DateTime.MinValue.AddDays(0.5).ClampedSubtract(day));
            Assert.Equal(DateTime.MaxValue, DateTime.MaxValue.AddDays(-0.5).ClampedSubtract(-day));
            Assert.Equal(new DateTime(2000, 1, 2), new DateTime(2000, 1, 1).ClampedAdd(day));
            Assert.Equal(TimeSpan.MaxValue, TimeSpan.MaxValue.ClampedAdd(day));
            Assert.Equal(TimeSpan.MinValue, TimeSpan.MinValue.ClampedSubtract(day));
            Assert.Equal(TimeSpan.FromDays(2), day.ClampedAdd(day));
        }

        [Fact]
        public void TimeSpanHelpers()
        {
            var hour = TimeSpan.FromHours(1);
            Assert.Equal(TimeSpan.FromMinutes(20), hour.Divide(3.0));
            Assert.Equal(2.5, TimeSpan.FromMinutes(150).Divide(hour));
            Assert.Equal(TimeSpan.FromMinutes(90), hour.Multiply(1.5));
            Assert.Throws<ArgumentException>(() => hour.Multiply(double.NaN));
            Assert.Throws<OverflowException>(() => TimeSpan.MaxValue.Multiply(2));
            Assert.Equal(hour, TimeSpanExtensions.Max(hour, TimeSpan.Zero));
            Assert.Equal(new DateTime(2000, 1, 1), new DateTime(2000, 1, 1).Min(new DateTime(2000, 1, 2)));
            Assert.Equal(new DateTime(2000, 1, 2), new DateTime(2000, 1, 1).Max(new DateTime(2000, 1, 2)));
        }

        [Fact]
        public void SortedSetFloorAndCeiling()
        {
            var set = new SortedSet<int> { 10, 20, 30 };
            Assert.Equal(20, set.Floor(25));
            Assert.Equal(20, set.Floor(20));
            Assert.Equal(30, set.Ceiling(25));
            Assert.Equal(10, set.Ceiling(10));
        }

        [Fact]
        public void DictionaryHelpers()
        {
            var dict = new Dictionary<string, int>();
            dict.AddIfNotPresent("a", 1);
            dict.AddIfNotPresent("a", 2);
            Assert.Equal(1, dict["a"]);
            Assert.Equal(5, dict.GetOrInsert("b", 5));
            Assert.Equal(5, dict.GetOrInsert("b", 6));
            Assert.Equal(0, dict.GetOrCreateDefault("c"));
            Assert.True(dict.ContainsKey("c"));
            Assert.Equal(11, dict.Compute("a", (k, v) => v + 10));
            Assert.Equal(11, dict["a"]);
            Assert.Equal(7, dict.GetOrDefault("zz", 7));
            Assert.False(dict.ContainsKey("zz"));
            var lists = new Dictionary<int, List<int>>();
            lists.GetOrCreateNew(1).Add(4);
            Assert.Equal(new[] { 4 }, lists[1]);
        }
    }
}
