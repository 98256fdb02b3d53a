/*
 * Packs one log file into memory and uploads it through the API provider, returning the result's
 * error message. Files whose extension contains "zip" are copied as they are. Other files are
 * compressed into a new zip with a single entry named after the file. It also lists the newest
 * plugin log files and labels each with a date taken from its name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using FensaRix.Application.Api.FensaRixApi;
using FensaRix.Application.Dtos;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;
using System.Text.RegularExpressions;

namespace FensaRix.Infrastructure.Services.SendLogs
{
    [Singletone(typeof(ISendLogsService))]
    public class SendLogsService : ISendLogsService
    {
        private readonly IApiProvider _apiProvider;

        public SendLogsService(IApiProvider apiProvider)
        {
            _apiProvider = apiProvider;
        }

        public async Task<string> SendLog(string logFilePath)
        {
            var memoryStream = new MemoryStream();
            try
            {
                // The check matches any extension containing "zip", not only ".zip".
                if (Path.GetExtension(logFilePath).Contains("zip"))
                {
                    CopyZipIntoMemoryStream(memoryStream, logFilePath);
                }
                else
                {
                    await ArchiveLogFile(memoryStream, logFilePath).ConfigureAwait(false);
                }

                // Both branches leave the stream rewound to position 0, so the upload reads the
                // whole content.
                var logFile = new FileDto(memoryStream, Path.GetFileNameWithoutExtension(logFilePath), "LogFile");
                var result = await _apiProvider.SendLogs(logFile).ConfigureAwait(false);
                return result.ErrorMessage;
            }
            finally
            {
                // Runs after the upload has been awaited, so the stream stays open for the whole
                // send.
                memoryStream?.Dispose();
            }
        }

        private void CopyZipIntoMemoryStream(MemoryStream memoryStream, string logFilePath)
        {
            using (var fileStream = File.OpenRead(logFilePath))
            {
                fileStream.CopyTo(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Disposing the archive writes the zip trailer; IsStreamOwner false keeps the memory
        /// stream open for the rewind that follows.
        /// </summary>
        private static async Task ArchiveLogFile(Stream memoryStream, string logFilePath)
        {
            using (var archive = CreateArchive(memoryStream))
            {
                await AddFileToArchive(archive, logFilePath).ConfigureAwait(false);
            }
            memoryStream.Seek(0, SeekOrigin.Begin);
        }

        private static ZipOutputStream CreateArchive(Stream memoryStream)
        {
            var archive = new ZipOutputStream(memoryStream) {IsStreamOwner = false};
            // Level 1 favours speed over compression ratio.
            archive.SetLevel(1);
            return archive;
        }

        private static async Task AddFileToArchive(ZipOutputStream archive, string filePath)
        {
            await archive.PutNextEntryAsync(new ZipEntry(Path.GetFileName(filePath))).ConfigureAwait(false);
            // FileShare.ReadWrite lets the log be read while the logger still has it open for
            // writing.
            using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                await fileStream.CopyToAsync(archive, 4096).ConfigureAwait(false);
        }

        public List<string> GetDatesFromNames(List<string> logFilesPaths)
        {
            return logFilesPaths.Select(GetDate).ToList();
        }

        private string GetDate(string filePath)
        {
            // Takes the first run of ten digits or hyphens in the file name, as in a yyyy-MM-dd
            // stamp; a name without one is labelled with Translate.Today.
            var match = new Regex("([\\d-]{10})").Match(Path.GetFileName(filePath)).Value;
            if(!string.IsNullOrWhiteSpace(match))
                return match;

            return Translate.Today;
        }

        public List<string> GetLogFiles(int maxLogsFiles)
        {
            // Sorting full paths in descending order puts date-stamped names newest first, and
            // Take keeps at most maxLogsFiles of them.
            var pattern = $"*plugin-{PluginInfo.Name}.*";
            return Directory.EnumerateFiles(LogDirectory.GetPath(), pattern)
                .OrderByDescending(x => x)
                .Take(maxLogsFiles)
                .ToList();
        }
    }
}
