// Stand-in for the engine's SystemInfo and QualitySettings (UnityEngine): machine facts from the .NET runtime where it
// knows them, "no graphics device" otherwise; quality settings keep what is set.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public enum BatteryStatus { Unknown = 0, Charging = 1, Discharging = 2, NotCharging = 3, Full = 4 }

    public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }

    public sealed partial class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        private static string uniqueId;
        private static string cpuName;

        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                return OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX
                    : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
            }
        }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int processorFrequency { get { return 0; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string deviceModel { get { return RuntimeInformation.OSArchitecture.ToString(); } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static float batteryLevel { get { return -1f; } }
        public static BatteryStatus batteryStatus { get { return BatteryStatus.Unknown; } }
        public static string graphicsDeviceName { get { return "None"; } }
        public static string graphicsDeviceVendor { get { return "None"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static string graphicsDeviceVersion { get { return "Null"; } }
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 50; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static bool graphicsUVStartsAtTop { get { return false; } }
        public static int maxTextureSize { get { return 16384; } }
        public static int maxRenderTextureSize { get { return 16384; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
        public static bool supportsAsyncGPUReadback { get { return true; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsAudio { get { return true; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        public static bool supportsLocationService { get { return false; } }

        public static string processorType
        {
            get
            {
                if (cpuName == null)
                {
                    cpuName = RuntimeInformation.ProcessArchitecture.ToString();
                    try
                    {
                        foreach (string line in File.ReadLines("/proc/cpuinfo"))
                        {
                            if (line.StartsWith("model name"))
                            {
                                cpuName = line.Substring(line.IndexOf(':') + 1).Trim();
                                break;
                            }
                        }
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                    }
                }
                return cpuName;
            }
        }

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId == null)
                {
                    string seed = Environment.MachineName;
                    foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    {
                        try
                        {
                            if (File.Exists(file))
                            {
                                seed = File.ReadAllText(file).Trim();
                                break;
                            }
                        }
                        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                        {
                        }
                    }
                    uniqueId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(seed))).ToLowerInvariant();
                }
                return uniqueId;
            }
        }

        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return true;
        }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return true;
        }

        public static bool IsFormatSupported(UnityEngine.Experimental.Rendering.GraphicsFormat format, UnityEngine.Experimental.Rendering.FormatUsage usage)
        {
            return true;
        }
    }

    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    public sealed partial class QualitySettings
    {
        private static int level = 0;

        public static string[] names { get; } = { "Default" };
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 4;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int masterTextureLimit { get; set; }
        public static int globalTextureMipmapLimit { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static bool realtimeReflectionProbes { get; set; }
        public static bool softParticles { get; set; }
        public static int maxQueuedFrames { get; set; } = 2;
        public static ColorSpace activeColorSpace { get { return ColorSpace.Gamma; } }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Math.Clamp(index, 0, names.Length - 1);
        }
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
}
