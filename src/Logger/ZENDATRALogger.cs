/*
 * Appends timestamped messages to a per-plugin text file under the NopDbLogs folder mapped by
 * nopCommerce's file provider, and lets callers clear, locate or read that file. The constructor
 * builds the file name from PluginLog.SystemName, resolves the provider from the engine context
 * and creates the folder, so the engine must be running before an instance is built. Writes happen
 * only when the instance was created with showDebugInfo set to true. Failures while writing or
 * clearing are swallowed, so these calls never throw to the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.SpeedTab.Logger
{
    public class ZENDATRALogger
    {
        #region Fields

        private readonly INopFileProvider _fileProvider;
        private readonly bool _showDebugInfo;

        private string _pluginName, _logFilePath;

        #endregion

        #region Ctor

        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;

            _pluginName = PluginLog.SystemName;
            // Dots are removed, so "Misc.SpeedTab" becomes "MiscSpeedTab"; an empty result falls
            // back to a fixed name so the file is never just ".txt".
            _pluginName = _pluginName.Replace(".", "");
            if (_pluginName.Length == 0)
                _pluginName = "ZENDATRAPlugin";

            _fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            _logFilePath = _fileProvider.MapPath("~/NopDbLogs/" + _pluginName + ".txt");
            // Creating the folder here lets the append in LogMessageAsync create the file on its
            // first write.
            Directory.CreateDirectory(Path.GetDirectoryName(_logFilePath));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Log to the file
        /// </summary>
        /// <param name="message">message to log</param>
        /// <returns></returns>
        public async Task LogMessageAsync(string message)
        {
            try
            {
                // With the flag off, nothing is formatted or written.
                if (!_showDebugInfo)
                    return;

                // the message starts on a new line after the timestamp
                message = string.Format("{0}: {1}{2}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss:fff"), Environment.NewLine, message);

                // logfile не более 10 mb
                try
                {
                    // The size check runs before each write: a file over 10,485,760 bytes is
                    // deleted, and the append then starts a new file; errors in this check are
                    // ignored and the write still goes ahead.
                    if (_fileProvider.FileExists(_logFilePath))
                        if (_fileProvider.FileLength(_logFilePath) > 10L * 1024L * 1024L)
                            _fileProvider.DeleteFile(_logFilePath);
                }
                catch { }

                // write to the file
                using var fs = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                // The writer is declared after the stream, so it is disposed first and flushes the
                // message before the stream closes; FileShare.Read lets other readers open the
                // file meanwhile.
                await using var sw = new StreamWriter(fs);
                await sw.WriteLineAsync(message);
            }
            catch { }
        }

        /// <summary>
        /// Clear log file
        /// </summary>
        public void ClearLogFile()
        {
            try
            {
                if (_fileProvider.FileExists(_logFilePath))
                    _fileProvider.DeleteFile(_logFilePath);
            }
            catch { }
        }

        /// <summary>
        /// Get log file path
        /// </summary>
        /// <returns>log file path</returns>
        public string GetLogFilePath()
        {
            return _logFilePath;
        }

        /// <summary>
        /// Read all bytes
        /// </summary>
        /// <returns>Array of bytes</returns>
        public async Task<byte[]> ReadAllBytesAsync()
        {
            // A missing file gives null rather than an empty array, and a failed read also gives
            // null, so callers must check for null.
            if (!_fileProvider.FileExists(_logFilePath))
                return null;

            try
            {
                return await _fileProvider.ReadAllBytesAsync(_logFilePath);
            }
            catch 
            { 
                return null; 
            }
        }

        #endregion
    }
}
