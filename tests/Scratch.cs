using System;
using System.IO;
using Xunit;

// BurnIn works in the process's working folder and the stand-ins read UVC_DEVICES, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A scratch folder that is the working folder while a test runs, with its own simulated
    /// cameras in devices/ (UVC_DEVICES).
    /// </summary>
    sealed class Scratch : IDisposable
    {
        private readonly string m_strOldDirectory = Environment.CurrentDirectory;
        public readonly string strPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private int m_nCameraCount = 0;

        public Scratch()
        {
            Directory.CreateDirectory(Path.Combine(strPath, "devices"));
            Environment.CurrentDirectory = strPath;
            Environment.SetEnvironmentVariable("UVC_DEVICES", Path.Combine(strPath, "devices"));
        }

        /// <summary>
        /// A display name with the PID at offset 33, as the cameras report it.
        /// </summary>
        public static string DisplayName(string strPid)
        {
            return @"@device:pnp:\\?\usb#vid_1bcf&pid_" + strPid + @"&mi_00#7&2a3b4c5d&0&0000#{65e8773d-8f56-11d0-a3b9-00a0c9223196}\global";
        }

        /// <summary>
        /// Adds a camera after the others and returns its folder. A null unit is left out.
        /// </summary>
        public string AddCamera(string strName, string strUnit11, string strUnit12 = null)
        {
            string strCamera = Path.Combine(strPath, "devices", "camera" + m_nCameraCount++);
            Directory.CreateDirectory(strCamera);
            File.WriteAllText(Path.Combine(strCamera, "name"), strName);
            if (strUnit11 != null) File.WriteAllText(Path.Combine(strCamera, "11"), strUnit11);
            if (strUnit12 != null) File.WriteAllText(Path.Combine(strCamera, "12"), strUnit12);
            return strCamera;
        }

        public static string Unit(string strCamera, int nId)
        {
            return File.ReadAllText(Path.Combine(strCamera, nId.ToString())).Trim();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_strOldDirectory;
            Environment.SetEnvironmentVariable("UVC_DEVICES", null);
            Directory.Delete(strPath, true);
        }
    }
}
