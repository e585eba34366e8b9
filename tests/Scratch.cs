using System;
using System.IO;
using Xunit;

// BurnIn works in the process's working folder and the stand-ins read UVC_DEVICES, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A scratch folder that is the working folder while a test runs.
    /// </summary>
    sealed class Scratch : IDisposable
    {
        private readonly string m_strOldDirectory = Environment.CurrentDirectory;
        public readonly string strPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Scratch()
        {
            Directory.CreateDirectory(strPath);
            Environment.CurrentDirectory = strPath;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_strOldDirectory;
            Directory.Delete(strPath, true);
        }
    }
}
