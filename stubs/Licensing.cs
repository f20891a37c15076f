// Stand-in for the licensing libraries: no licences are installed and activation is always refused.
using System;
using System.Diagnostics;

namespace Win32Security
{
    public class MySessionInfo
    {
        public string sessionSignature;

        public MySessionInfo()
        {
            int session = 0;
            try { session = Process.GetCurrentProcess().SessionId; } catch { }
            string boot = "";
            try { boot = System.IO.File.ReadAllText("/proc/sys/kernel/random/boot_id").Trim(); } catch { }
            if (boot.Length == 0)
            {
                boot = (DateTime.Now - TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue)).ToString("yyyyMMddHHmm");
            }
            sessionSignature = $"{Environment.UserName}_{session}_{boot}";
        }
    }

    public class License
    {
    }

    public static class ProductCodes
    {
        public const string CONTENT_SOLO = "CONTENT_SOLO";
        public const string CONTENT_BOTH = "CONTENT_BOTH";
        public const string MP3 = "MP3";
        public const string TTS = "TTS";
        public const string SCREEN_RECORD = "SCREEN_RECORD";
        public const string CONTENT_CLASSROOM = "CONTENT_CLASSROOM";
        public const string CONTENT_TUTOR = "CONTENT_TUTOR";
    }
}

namespace DRM
{
    using Win32Security;

    public static class LicenseHelper
    {
        public static License[] UpdateMyLicenses(string[] codes)
        {
            return new License[0];
        }

        public static bool IsUnboundTokensPresent(License[] l)
        {
            return false;
        }

        public static string[] GetContentKeys(License[] l, string[] codes)
        {
            return new string[0];
        }

        public static bool Activate(string productCode)
        {
            return false;
        }
    }
}
