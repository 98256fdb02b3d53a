/*
 * Runs when the cafe session is closing: it reads the saved transactions from the local
 * transactions file, shows a popup about them if any remain, and then archives the file. The popup
 * text is split into deposit write-off errors, bonus write-off errors and all other problem
 * orders. The lines are ordered by order close time. The archive call runs after the popup whether
 * or not any transactions were found.
 */
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Infrastructure.DataSources;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Microsoft.Extensions.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FensaRix.Resources;

namespace FensaRix.Infrastructure.FrontNotifications;

[Transient]
public class CafeSessionClosingNotification : FrontNotification
{
    private readonly ITransactionsLocalDataSource _transactionsFile;

    public CafeSessionClosingNotification(
        INotificationService notificationService,
        ITransactionsLocalDataSource transactionsFile)
        : base(notificationService)
    {
        _transactionsFile = transactionsFile;
    }
    
    public override ILogger Logger { get; } = LogHost.GetLogger<CafeSessionClosingNotification>();

    protected override IDisposable Subscribe(INotificationService notificationService)
    {
        return notificationService.CafeSessionClosing.SafeSubscribe(Handle);
    }

    private void Handle((IReceiptPrinter printer, IViewManager vm) args)
    {
        Logger.LogInformation(nameof(CafeSessionClosingNotification));

        // The ordered query is not materialised, so each later Where in ShowErrorMessage
        // enumerates the file's list again in CloseTime order.
        var transactions = _transactionsFile.GetTransactionsFromFile().AsQueryable().OrderBy(x => x.Order.CloseTime);
        if (transactions.Any())
        {
            // The popup is shown only when at least one transaction was read; an empty file skips
            // straight to archiving.
            ShowErrorMessage(args.vm, transactions);
        }

        // Archiving is stamped with the current local time.
        _transactionsFile.TryArchiveTransactions(DateTime.Now);
    }

    /// Отобразить сообщение об ошибках в файле транзакций
    private static void ShowErrorMessage(IViewManager vm, IOrderedEnumerable<Transaction> transactions)
    {
        vm.ChangeProgressBarMessage(Translate.AnalyzingTransactions);
        var sb = new StringBuilder();

        // The local functions capture sb and transactions, so the sections are appended to one
        // buffer in the order of the calls below.
        void AddDepositErrorInfo()
        {
            var depositErrors = GetDepositErrorTransactions();
            if (depositErrors.Any())
            {
                sb.Append(
                    $"{Translate.NotWrittenOffSumDeposits}:\n " +
                    $"{string.Join("\n", depositErrors.Select(x => x.GetDepositErrorInfo()))}\n\n");
            }
        }

        void AddBonusErrorInfo()
        {
            var bonusErrors = GetBonusErrorTransactions();
            if (bonusErrors.Any())
            {
                sb.Append(
                    $"{Translate.NotWrittenOffSumBonuses}:\n " +
                    $"{string.Join("\n", bonusErrors.Select(x => x.GetBonusErrorInfo()))}\n\n");
            }
        }

        void AddOtherErrorsInfo()
        {
            // A transaction lands here only when both write-off amounts are zero; a null
            // TransactionError counts as zero on both. A transaction with both amounts non-zero is
            // listed under deposits and under bonuses, never here.
            var othersError = transactions
                .Where(x =>
                    (x.TransactionError?.BonusWriteOff ?? 0) == 0
                    && (x.TransactionError?.DepositWriteOff ?? 0) == 0)
                .ToList();
            if (othersError.Any())
            {
                sb.Append(
                    $"{Translate.OtherProblemOrders}:\n" +
                    $" {string.Join("\n", othersError.Select(x => x.GetShortUserInfo()))}\n\n");
            }
        }

        List<Transaction> GetDepositErrorTransactions()
        {
            return transactions
                .Where(x => (x.TransactionError?.DepositWriteOff ?? 0) != 0)
                .ToList();
        }

        List<Transaction> GetBonusErrorTransactions()
        {
            return transactions
                .Where(x => (x.TransactionError?.BonusWriteOff ?? 0) != 0)
                .ToList();
        }

        // The manual write-off line is added only if some transaction has a non-zero deposit or
        // bonus write-off; the logs hint line always follows.
        if (GetDepositErrorTransactions().Any() || GetBonusErrorTransactions().Any())
        {
            sb.Append($"{Translate.NeedToManualWriteOff}\n");
        }

        sb.Append($"{Translate.FindDetailsInLogs}\n\n");
        AddDepositErrorInfo();
        AddBonusErrorInfo();
        AddOtherErrorsInfo();
        // Each section ends with a blank line, so the trailing newlines are trimmed to avoid empty
        // space at the bottom of the popup.
        var text = sb.ToString().TrimEnd('\n');
        vm.ShowClosePopup(Translate.FensaRixError, text);
    }
}
