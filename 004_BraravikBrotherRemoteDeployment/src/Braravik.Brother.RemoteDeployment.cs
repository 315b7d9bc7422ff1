/*
 * Sends each message to the Umbrella debug logger and, by default, to the console, and appends it
 * as a line to a file once LogPath has been set. Setting LogPath creates the file's directory if
 * needed; file writes are serialized by locking the instance.
 */
using System;
using System.IO;

using Umbrella.Common.Log;

using Umbrella.Common.Data.Log;

namespace Braravik.Brother.RemoteDeployment {

    class AppLogger {

        private FileInfo _fileInfo;

        public void WriteLine(string msg, bool withConsole = true) {
            Logger.Debug(LogCategory.Process, msg);

            if (withConsole)
                Console.WriteLine(msg);

            if (_fileInfo == null)
                return;

            lock (this) {

                Stream stream = null;

                try {

                    stream = _fileInfo.Open(FileMode.Append, FileAccess.Write);

                    using (StreamWriter streamWriter = new StreamWriter(stream)) {

                        // The writer now owns the stream and disposes it, so the finally block
                        // disposes the stream only if the StreamWriter constructor threw.
                        stream = null;
                        streamWriter.WriteLine(msg);
                    }
                }
                finally {

                    if (stream != null)
                        stream.Dispose();
                }

            }
        }

        public string LogPath {

            set {

                _fileInfo = new FileInfo(value);

                if (!_fileInfo.Directory.Exists)
                    _fileInfo.Directory.Create();
            }
        }

        /// <summary>
        /// On finalization, appends an empty line to the file without console output.
        /// </summary>
        ~AppLogger() {
            try {
                WriteLine("", false);
            }
            catch (Exception) {
                // Nothing can be reported from the finalizer thread.
            }
        }

    }
}
