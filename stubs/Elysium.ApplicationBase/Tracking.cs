// Stand-in for the application base library's tracking log (Elysium.ApplicationBase.Model.Tracking) and its
// resources; only the members 006 JobScheduler calls. Each tracking writes the log file <folder>/<name>.log.
using System;
using System.IO;

namespace Elysium.ApplicationBase.Model
{
    public class Tracking : IDisposable
    {
        private readonly StreamWriter _writer;

        private Tracking(string path)
        {
            _writer = new StreamWriter(path, true) { AutoFlush = true };
        }

        public void Info(string format, params object[] args)
        {
            Write("INFO", string.Format(format, args));
        }

        public void Error(Exception ex)
        {
            Write("ERROR", ex.ToString());
        }

        private void Write(string level, string message)
        {
            lock (_writer)
            {
                _writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, message);
            }
        }

        public void Dispose()
        {
            _writer.Dispose();
        }

        public class Factory
        {
            private readonly string _folder;

            public Factory(string folder)
            {
                _folder = folder;
            }

            public Tracking Create(string name)
            {
                Directory.CreateDirectory(_folder);
                return new Tracking(Path.Combine(_folder, name + ".log"));
            }
        }
    }
}

namespace Elysium.ApplicationBase.Properties
{
    public static class Resources
    {
        public static string LocalUserSetting { get { return "Local User Setting"; } }
        public static string CommonUtilitySetting { get { return "Common Utility Setting"; } }
        public static string UserCommonSetting { get { return "User Common Setting"; } }
        public static string ApplicationSetting { get { return "{0} Setting"; } }
        public static string Preference { get { return "Preference"; } }
        public static string Exit { get { return "Exit"; } }
    }
}
