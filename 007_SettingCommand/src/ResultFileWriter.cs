/*
 * Writes profile results as delimited rows to one file, with a header row before the first record.
 * The header joins the headers given to the constructor with those of the first profile written,
 * and withOutput selects which of each profile's columns appear. A lock keeps writes from
 * interleaving, and each record is flushed after it is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Umbrella.Common.Util;

namespace SettingCommand
{
    public class ResultFileWriter : IDisposable
    {
        #region Field
        private StreamWriter _writer;
        private bool _withOutput;
        private string _delim;
        /// <summary>
        /// Set after the first write, so later profiles reuse the first profile's header columns.
        /// </summary>
        private bool _isHeaderWritten;
        private string[] _profileHeaders;
        private bool disposedValue;
        #endregion

        #region Method
        public ResultFileWriter(string path, bool withOutput, string delim, string[] header)
        {
            _writer = new StreamWriter(path);
            _withOutput = withOutput;
            _delim = delim;
            _profileHeaders = header;
        }

        /// <summary>
        /// The lock is taken before the null check, so header and record text from concurrent
        /// callers cannot interleave.
        /// </summary>
        public void WriteResult(McommonProfile profile)
        {
            lock (this)
            {
                if (profile == null)
                    throw new ArgumentNullException(nameof(profile));

                if (!_isHeaderWritten)
                {
                    var header = GetResultFileHeader().Concat(profile.GetResultFileHeader(_withOutput));

                    _writer.Write(CsvUtil.StringsToCsvText(new List<string[]> { header.ToArray() }, _delim));

                    _isHeaderWritten = true;
                }

                var record = profile.GetResultFileData(_withOutput);
                _writer.Write(CsvUtil.StringsToCsvText(new List<string[]> { record.ToArray() }, _delim));

                // Flushing after each record leaves every written row in the file even if Dispose
                // is never reached.
                _writer.Flush();
            }
        }

        private IEnumerable<string> GetResultFileHeader()
        {
            foreach (string h in _profileHeaders)
                yield return h;
        }

        /// <summary>
        /// Disposing the StreamWriter closes the file, and disposedValue makes a second call do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _writer.Dispose();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
