/*
 * Static random-number helpers that give each thread its own Random, so callers on different
 * threads never share one instance.
 */
using System;
using System.Threading;

namespace RentaLia.Server {
    public static class ThreadLocalRandom {
        private static int seed = Environment.TickCount;

        private static readonly ThreadLocal<Random> random =
            new ThreadLocal<Random>(() => new Random(Interlocked.Increment(ref seed)));

        public static int Next() {
            return random.Value.Next();
        }

        public static int Next(int maxValue) {
            return random.Value.Next(maxValue);
        }

        public static int Next(int minValue, int maxValue) {
            return random.Value.Next(minValue, maxValue);
        }

        public static double NextDouble() {
            return random.Value.NextDouble();
        }

        public static void NextBytes(byte[] buffer) {
            random.Value.NextBytes(buffer);
        }
    }
}
