/*
 * Writes result rows to a delimited text file, putting one header line before the first row. That
 * header joins the fixed headers passed to the constructor with the first profile's own headers.
 * WriteResult locks the instance, so callers on several threads each write whole lines. It flushes
 * after every row, so the file stays current while work goes on.
 */
namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Umbrella.Common;

    public class ResultFileWriter : IDisposable
    {
        System.IO.StreamWriter _writer;
        bool _withOutput;
        string _delim;
        bool _isHeaderWritten = false;
        string[] _profileHeaders;

        public ResultFileWriter(string path, bool withOutput, string delim, string[] header)
        {
            _writer = new System.IO.StreamWriter(path);
            _withOutput = withOutput;
            _delim = delim;
            _profileHeaders = header;
        }

        public void WriteResult(McommonProfile profile)
        {
            lock (this)
            {
                if (profile == null)
                {
                    throw new ArgumentNullException(nameof(profile));
                }

                // Only the first profile shapes the header; later profiles are written under it
                // unchecked, so they must give matching columns.
                if (!_isHeaderWritten)
                {
                    var headers = this.GetResultFileHeader().Concat(profile.GetResultFileHeader(this._withOutput));
                    this._writer.Write(Umbrella.Common.Util.CsvUtil.StringsToCsvText(new List<string[]> { headers.ToArray() }, _delim));
                    _isHeaderWritten = true;
                }
                var rowData = profile.GetResultFileData(this._withOutput);
                this._writer.Write(Umbrella.Common.Util.CsvUtil.StringsToCsvText(new List<string[]> { rowData.ToArray() }, _delim));
                // Flushing each row means rows already written are on disk even if a later one
                // fails.
                this._writer.Flush();
            }
        }

        IEnumerable<string> GetResultFileHeader()
        {
            foreach (var header in _profileHeaders)
            {
                yield return header;
            }
        }

        #region DISPOSE
        #region IDisposable Support

        bool disposedValue = false; // 重複する呼び出しを検出するには

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the explicit Dispose path closes the stream; disposedValue makes a
                    // second call do nothing.
                    this._writer.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
