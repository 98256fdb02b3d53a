/*
 * Manages the local JSON flat-file store of transactions. Transactions.json in the plugin data
 * directory is opened through one lazily created DataStore. Archiving moves it aside into a
 * timestamped TransactionsDate file, and pruning deletes the oldest archives. Archiving reloads
 * the cached store so later reads do not see the moved contents. Reads retry while another process
 * holds the file, and failures while archiving or pruning are logged instead of propagating.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JsonFlatFileDataStore;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.DataSources;

[Singletone(typeof(ITransactionsLocalDataSource))]
public class TransactionsLocalDataSource : ITransactionsLocalDataSource
{
    private readonly IPluginIntegrationService _pluginIntegrationService;

    public const string FileExtension = ".json";
    public const string TransactionsFileName = "Transactions";
    public const string ArchiveFileName = "TransactionsDate";
    /// <summary>
    /// Number of archive files RemoveOutdatedFiles keeps.
    /// </summary>
    public const int MaxTransactionsFiles = 30;

    private readonly ILogger<TransactionsLocalDataSource> _logger;

    /// <summary>
    /// Created on the first GetDataStore call and reused afterwards. It stays null if creation
    /// throws, so the next call tries again.
    /// </summary>
    private DataStore? _store;

    public TransactionsLocalDataSource(IPluginIntegrationService pluginIntegrationService)
    {
        _pluginIntegrationService = pluginIntegrationService ??
                                    throw new ArgumentNullException(nameof(_pluginIntegrationService),
                                        "PluginContext.Integration cannot be null");
        _logger = LogHost.GetLogger<TransactionsLocalDataSource>();
    }

    public void RemoveOutdatedFiles()
    {
        try
        {
            var filesInDirectory = Directory.EnumerateFiles(_pluginIntegrationService.GetDataStorageDirectoryPath())
                .Where(x => x.Contains(ArchiveFileName))
                .ToList();

            if (filesInDirectory.Count <= MaxTransactionsFiles)
                return;

            // Archive names embed yyyy-MM-dd HH.mm.ss, so descending string order puts the newest
            // first. With 33 archives, the 3 oldest are deleted.
            var unnecessaryFiles = filesInDirectory
                .OrderByDescending(x => x)
                .Skip(MaxTransactionsFiles)
                .ToList();

            foreach (var unnecessaryFile in unnecessaryFiles)
            {
                // A file that cannot be deleted is logged and skipped, so the remaining files are
                // still removed.
                try
                {
                    File.Delete(unnecessaryFile);
                    _logger.LogInformation($"'{unnecessaryFile}' removed");
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Can't delete transactions file '{unnecessaryFile}'");
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error during RemoveOutdatedFiles");
        }
    }

    public bool TryArchiveTransactions(DateTime archiveTime)
    {
        try
        {
            if (TransactionsFileExist())
            {
                var backupFileName = GetArchiveFileNameWithTime(archiveTime);

                // File.Move throws if the target already exists, for example when two archives
                // fall in the same second. The catch below handles that and the method returns
                // false.
                File.Move(GetFullFileName(TransactionsFileName), GetFullFileName(backupFileName) ?? "");
                _logger.LogInformation($"'Transactions' archived into '{backupFileName}'");
                _store?.Reload();
                return true;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Could not archive transactions.");
        }

        // Returns false both when there is no transactions file and when archiving failed.
        return false;
    }

    public bool TransactionsFileExist()
    {
        return File.Exists(GetFullFileName(TransactionsFileName));
    }

    public static string GetArchiveFileNameWithTime(DateTime archiveTime)
    {
        // The result has no extension; GetFullFileName adds FileExtension.
        return $"{ArchiveFileName}_{archiveTime:yyyy-MM-dd HH.mm.ss}";
    }

    public IDocumentCollection<Transaction> GetTransactionsFromFile()
    {
        // Allows eight attempts with 500 ms between them. A locked file is waited on for about 3.5
        // s before the IOException reaches the caller, and the caller's thread blocks throughout.
        var timesToRepeat = 8;

        return RepeatGetTransactionFile(timesToRepeat)
            .GetAwaiter()
            .GetResult();
    }

    private async Task<IDocumentCollection<Transaction>> RepeatGetTransactionFile(int timesToRepeat)
    {
        try
        {
            // Only file-in-use IOExceptions are retried, recognized by their English or Russian
            // message text. Every other exception propagates at once.
            return GetDataStore().GetCollection<Transaction>();
        }
        catch (IOException x) when (x.Message.Contains("because it is being used by another process") || x.Message.Contains("так как этот файл используется другим процессом"))
        {
            timesToRepeat--;

            if (timesToRepeat <= 0)
                throw;

            // ConfigureAwait(false) keeps continuations off the caller's context, which the
            // blocking GetResult is holding.
            await Task.Delay(500).ConfigureAwait(false);

            return await RepeatGetTransactionFile(timesToRepeat).ConfigureAwait(false);
        }
    }

    public DataStore GetDataStore()
    {
        return _store ??= new DataStore(GetFullFileName(TransactionsFileName), true);
    }

    private string GetFullFileName(string fileName = TransactionsFileName)
    {
        // For example, "Transactions" becomes the data directory path followed by
        // /Transactions.json.
        return _pluginIntegrationService.GetDataStorageDirectoryPath() + "/" + fileName + FileExtension;
    }
}
