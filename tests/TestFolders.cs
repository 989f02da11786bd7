/*
 * Gives each caller a new directory under the system temp folder, named by a GUID so that tests
 * never share scratch files.
 */
using System;
using System.IO;

namespace Blaze.Tests
{
    /// <summary>Fresh scratch folders for the tests.</summary>
    internal static class TestFolders
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "blaze-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
