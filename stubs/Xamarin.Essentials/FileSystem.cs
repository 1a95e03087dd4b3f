// Stand-in for Xamarin.Essentials' FileSystem (written from TorreVia's calls): the app's data folder is
// the phone's data folder, named by the environment variable TORREVIA_DATA_DIR (default <temp>/TorreVia).
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var dataDir = Environment.GetEnvironmentVariable("TORREVIA_DATA_DIR");
                if (string.IsNullOrEmpty(dataDir)) dataDir = Path.Combine(Path.GetTempPath(), "TorreVia");
                Directory.CreateDirectory(dataDir);
                return dataDir;
            }
        }
    }
}
