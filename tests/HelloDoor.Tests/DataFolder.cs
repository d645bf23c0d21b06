using System;
using System.Configuration;
using System.IO;
using Xunit;

// Every test class shares the program's data folder, so none runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HelloDoor.Tests
{
    /// <summary>The shared data folder (CommonApplicationData/appName) that the program reads.</summary>
    static class DataFolder
    {
        public static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ConfigurationManager.AppSettings["appName"]);

        public static string File(string fileName)
        {
            Directory.CreateDirectory(Folder);
            return Path.Combine(Folder, fileName);
        }

        public static string Write(string fileName, string content)
        {
            string file = File(fileName);
            System.IO.File.WriteAllText(file, content);
            return file;
        }
    }
}
