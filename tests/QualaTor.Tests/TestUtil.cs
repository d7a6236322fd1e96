using System;
using System.IO;
using System.Threading;
using Xunit;

using QualaTor.Device;

namespace QualaTor.Tests
{
    /// <summary>
    /// Temp folders, devices on them, and polling with a deadline.
    /// </summary>
    static class TestUtil
    {
        /// <summary>
        /// A new empty folder under the temp folder.
        /// </summary>
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "qualator-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static LocalStorageDevice NewDevice(string id, string root, bool bCanWrite = true, bool bSyncDelete = true)
        {
            return new LocalStorageDevice(id, id, root, id, null, false, false, bCanWrite, bSyncDelete);
        }

        /// <summary>
        /// Writes a file below root, making its folders.
        /// </summary>
        public static string Write(string root, string path, string text)
        {
            string full = Path.Combine(root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            System.IO.File.WriteAllText(full, text);
            return full;
        }

        /// <summary>
        /// Polls until the condition holds; fails after ten seconds.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
