using System;
using System.IO;
using Xunit;

// The programs keep their state in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Folders
    {
        /// <summary>
        /// A new empty folder beside the test assembly, so that the build's clean-up takes it too.
        /// </summary>
        public static string New(string name)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestFolders", name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The path with backslashes, as the programs build their paths; MONO_IOMAP maps them back.
        /// </summary>
        public static string Win(string path)
        {
            return path.Replace('/', '\\');
        }
    }
}
