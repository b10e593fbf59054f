/*
 * Appends timestamped debug text to one plugin log file and lets callers clear, locate or read
 * that file back as bytes. Every instance shares one static path, resolved once on first use, and
 * one static semaphore that serializes writes, deletes and reads across the process. Messages are
 * written only when the instance was created with debug output turned on. Every I/O failure is
 * swallowed.
 */
using System;
using System.IO;

using System.Threading;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger
{
    public class ZENDATRALogger
    {
        /// <summary>
        /// Ten mebibytes (10,485,760 bytes). A file larger than this is deleted before the next
        /// write, so the log starts over instead of growing without bound.
        /// </summary>
        private const long LogFileMaxSize = 10 * 1024 * 1024;
        private readonly bool _showDebugInfo;
        private static string _logFilePath; 
        /// <summary>
        /// A count of one makes this a process-wide mutex shared by all instances, so no two file
        /// operations overlap.
        /// </summary>
        private static readonly SemaphoreSlim _fileLock = new SemaphoreSlim(1, 1); 

        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;
        }

        private static string ResolveLogFilePath()
        {
            // The path is resolved lazily the first time it is needed. The directory is created
            // here so that the first append has a folder to write into.
            if (_logFilePath == null)
            {
                string name = PluginLog.SystemName.Replace("MelveVo.Plugin.Misc", ""); 
                // When removing the prefix leaves nothing, this fallback becomes the file-name
                // suffix.
                if (name.Length == 0)
                    name = "Services";
                
                _logFilePath = EngineContext.Current.Resolve<INopFileProvider>().MapPath(@"Logs/MelveVo/Services" + name + ".txt"); 
                Directory.CreateDirectory(Path.GetDirectoryName(_logFilePath));
            }
            return _logFilePath;
        }
        
        public async Task LogMessageAsync(string message)
        {
            try
            {
                if (!_showDebugInfo)
                    return;

                // The timestamp sits on its own line, and the message text starts on the next one.
                message = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] {Environment.NewLine}{message}";
                
                await _fileLock.WaitAsync();
                
                try
                {
                    var fi = new FileInfo(ResolveLogFilePath()); 
                    // An oversized file is removed, and the append that follows starts a fresh
                    // file, because Append mode creates the file when it is missing.
                    if (fi.Exists && fi.Length > LogFileMaxSize)
                        fi.Delete();

                    using (var fs = new FileStream(fi.FullName, FileMode.Append, FileAccess.Write, FileShare.Read))
                    {
                        using (var sw = new StreamWriter(fs))
                        {
                            await sw.WriteLineAsync(message);
                        }
                    }
                }
                finally
                {
                    _fileLock.Release(); 
                }
            }
            catch
            {
            }
        }

        public void ClearLogFile()
        {
            // Unlike the async waits elsewhere in the class, this blocks the calling thread until
            // no write or read holds the lock.
            _fileLock.Wait();
            try
            {
                var fi = new FileInfo(ResolveLogFilePath()); 
                if (fi.Exists)
                    fi.Delete();
            }
            catch
            {
            }
            finally
            {
                _fileLock.Release();
            }
        }
        public string GetLogFilePath()
        {
            return ResolveLogFilePath();
        }
        public async Task<byte[]> ReadAllBytesAsync()
        {
            await _fileLock.WaitAsync();
            try
            {
                string path = ResolveLogFilePath();
                
                // Null stands for both a missing file and any read error, so callers cannot tell
                // the two cases apart.
                if (!File.Exists(path))
                    return null; 

                return await File.ReadAllBytesAsync(path); 
            }
            catch
            {
                return null;
            }
            finally
            {
                _fileLock.Release(); 
            }
        }
    }
}
