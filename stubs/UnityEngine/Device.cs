// Stand-in for the device classes: Screen (a size and safe area that the host or a test may set), SystemInfo (plain
// facts of this machine; the unique id is kept in the player's folder) and QualitySettings (levels kept, no effect).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        static Rect? safe;

        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        // The whole screen unless set.
        public static Rect safeArea { get { return safe ?? new Rect(0f, 0f, width, height); } set { safe = value; } }
        // -2: the system's setting.
        public static int sleepTimeout { get; set; } = -2;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class SystemInfo
    {
        static string id;

        static string Read(string path) { try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; } }

        public static string deviceModel { get { return Read("/sys/devices/virtual/dmi/id/product_name") ?? RuntimeInformation.OSArchitecture + " " + RuntimeInformation.OSDescription; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        // MHz, from /proc/cpuinfo where the machine tells it; 0 where it does not.
        public static int processorFrequency
        {
            get
            {
                var line = Read("/proc/cpuinfo")?.Split('\n').FirstOrDefault(l => l.StartsWith("cpu MHz"));
                return line != null && double.TryParse(line.Split(':')[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double mhz) ? (int)mhz : 0;
            }
        }
        // MB.
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(PlayerLoop.dataRoot, "device-id");
                if (id != null && File.Exists(path)) return id;
                id = Read(path);
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(PlayerLoop.dataRoot);
                    File.WriteAllText(path, id);
                }
                return id;
            }
        }
    }

    public static class QualitySettings
    {
        static int level = 2;
        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static int asyncUploadBufferSize { get; set; } = 4;
    }
}
