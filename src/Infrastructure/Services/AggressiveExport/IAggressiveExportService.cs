/*
 * Contract that runs the aggressive export asynchronously.
 */
using System.Threading.Tasks;

namespace FensaRix.Infrastructure.Services.AggressiveExport
{
    public interface IAggressiveExportService
    {
        Task ExecuteAggressiveExport();
    }
}
