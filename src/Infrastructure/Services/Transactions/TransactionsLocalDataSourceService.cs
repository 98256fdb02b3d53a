/*
 * Runs once at host start to check that the transactions queue file can be read and exists, then
 * asks the data source to delete outdated files. A read that fails with one specific JSON parse
 * error marks the file as broken, so it is archived and startup goes on. Any other failure,
 * including a missing file, is logged as critical and rethrown, so the host start fails.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using FensaRix.Infrastructure.DataSources;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Infrastructure.Services.Transactions
{
 public class TransactionsLocalDataSourceService : IHostedService
 {
  private ITransactionsLocalDataSource _transactionsLocalDataSource;
  private readonly ILogger _logger;

  public TransactionsLocalDataSourceService(ITransactionsLocalDataSource transactionsLocalDataSource)
  {
   _transactionsLocalDataSource = transactionsLocalDataSource;
   _logger = LogHost.GetLogger<TransactionsLocalDataSourceService>();
  }

  public Task StartAsync(CancellationToken cancellationToken)
  {
   CheckForTransactionsQueueAccess();
   RemoveOutdatedFiles();

   return Task.CompletedTask;
  }

  private void CheckForTransactionsQueueAccess()
  {
   try
   {
    // The read comes before the existence check, so a corrupt file shows up here as a parse
    // exception.
    _transactionsLocalDataSource.GetTransactionsFromFile();
    if (!_transactionsLocalDataSource.TransactionsFileExist())
    {
     throw new TransactionsQueueFileNotFound();
    }
   }
   catch (System.Exception ex)
   {
    if (CatchBrokenTransactionsFile(ex))
    {
     // Returning only leaves this check, so StartAsync still goes on to RemoveOutdatedFiles after
     // archiving.
     ArchiveTransactionsFile();
     return;
    }

    _logger.LogCritical(ex, $"Work with transactions queue cannot be established. Shutdown plugin.");
    throw;
   }
  }

  private void ArchiveTransactionsFile()
  {
   _logger.LogInformation("Cannot read Transactions file. Will be archived.");
   _transactionsLocalDataSource.TryArchiveTransactions(System.DateTime.Now);
  }

  private bool CatchBrokenTransactionsFile(System.Exception ex)
  {
   // Only this exact JsonReaderException message counts as a broken file; any other JSON error is
   // rethrown by the caller.
   return ex is JsonReaderException && ex.Message.Contains("Error reading JObject from JsonReader");
  }

  public Task StopAsync(CancellationToken cancellationToken)
  {
   return Task.CompletedTask;
  }

  private void RemoveOutdatedFiles()
  {
   _transactionsLocalDataSource.RemoveOutdatedFiles();
  }
 }
}
