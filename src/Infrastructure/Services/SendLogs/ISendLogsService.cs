/*
 * Lists log files up to a maximum count, reads dates from their names, and sends one file,
 * returning a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FensaRix.Infrastructure.Services.SendLogs
{
    public interface ISendLogsService
    {
        Task<string> SendLog(string logFilePath);
        List<string> GetDatesFromNames(List<string> logFilesPaths);
        List<string> GetLogFiles(int maxLogsFiles);
    }
}
