/*
 * Local file store of transactions. It checks whether the file exists, reads its document
 * collection, archives transactions by time and removes outdated files.
 */
using System;
using JsonFlatFileDataStore;
using FensaRix.Application.Dtos.JsonTransaction;

namespace FensaRix.Infrastructure.DataSources;

public interface ITransactionsLocalDataSource
{
    void RemoveOutdatedFiles();
    bool TryArchiveTransactions(DateTime archiveTime);
    bool TransactionsFileExist();
    IDocumentCollection<Transaction> GetTransactionsFromFile();
}
