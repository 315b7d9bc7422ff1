using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace SettingCommand
{
    /// <summary>
    /// The command's output: each line goes to the debug log, to the console unless withConsole is
    /// false, and, once LogPath is set (--log), appended to that file.
    /// </summary>
    class AppLogger
    {
        private FileInfo _fileInfo;

        /// <summary>
        /// Program creates its logger before Main runs, so log4net is set up here, first: from the
        /// log4net section of settingcmd.exe.config, before the common Logger writes.
        /// </summary>
        static AppLogger()
        {
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()));
        }

        public string LogPath
        {
            set
            {
                _fileInfo = new FileInfo(value);
                if (!_fileInfo.Directory.Exists)
                {
                    _fileInfo.Directory.Create();
                }
            }
        }

        public void WriteLine(string msg, bool withConsole = true)
        {
            Logger.Debug(LogCategory.SettingCommand, msg);
            if (withConsole)
            {
                Console.WriteLine(msg);
            }

            if (_fileInfo == null)
            {
                return;
            }

            lock (this)
            {
                File.AppendAllText(_fileInfo.FullName, msg + Environment.NewLine);
            }
        }
    }
}
