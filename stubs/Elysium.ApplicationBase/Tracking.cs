// Stand-in for the application base library's tracking log (Elysium.ApplicationBase.Model.Tracking) and its
// resources; only the members 006 JobScheduler calls. Each tracking appends to the log file <folder>/<name>.log.
using System;
using System.IO;

namespace Elysium.ApplicationBase.Model
{
    public class Tracking : IDisposable
    {
        private static readonly object _lock = new object();
        private readonly string _path;

        private Tracking(string path)
        {
            _path = path;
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
            lock (_lock)
            {
                File.AppendAllText(_path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }

        /// <summary>
        /// 書くたびにファイルを開くので、閉じるものはない (ジョブは終わったあとも書く)
        /// </summary>
        public void Dispose()
        {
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
