/*
 * Background loop that wakes every five seconds, walks the stored transactions and tries to pay
 * each one's order through the loyalty repository once the front order is Closed. A transaction is
 * skipped while its recorded error is neither a network error nor an internal server error, and
 * also for five minutes after any error. On success the transaction is removed. On failure its
 * message, error type and any rebuilt plugin order are stored, and the next pass uses them in
 * those skip checks.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Application.Api.Exceptions.NetworkExceptions;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Repositories.TransactionsRepository;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Infrastructure.Services.Transactions
{
 public sealed class TransactionsWorker : BackgroundService
 {
  private IOperationService _operationService;
  private IFensaRixRepository _fensaRixRepository;
  private ITransactionsRepository _transactions;
  private IOptionsMonitor<Configuration> _configuration;
  private ITransactionsWorkerService _transactionsWorkerService;
  public const int MinutesBetweenSendingErrorTransactions = 5;
  private const int AwakeTimeoutSeconds = 5;
  private readonly ILogger<TransactionsWorker> _logger;

  public TransactionsWorker(IOperationService operationService,
                            IFensaRixRepository fensaRixRepository,
                            ITransactionsRepository transactions,
                            IOptionsMonitor<Configuration> configuration,
                            ITransactionsWorkerService transactionsWorkerService)
  {
   _operationService = operationService;
   _fensaRixRepository = fensaRixRepository;
   _transactions = transactions;
   _configuration = configuration;
   _transactionsWorkerService = transactionsWorkerService;
   _logger = LogHost.GetLogger<TransactionsWorker>();
  }

  private Configuration Configuration => _configuration.CurrentValue;

  public override Task StartAsync(CancellationToken cancellationToken)
  {
   _logger.LogInformation("TransactionsWorker started");
   return base.StartAsync(cancellationToken);
  }

  protected override async Task ExecuteAsync(CancellationToken stoppingToken)
  {
   while (!stoppingToken.IsCancellationRequested)
   {
    try
    {
     // An exception outside a single transaction, such as from GetAll, lands in the catch below,
     // and the whole pass is retried after the delay.
     foreach (var transaction in _transactions.GetAll().AsQueryable())
     {
      await CloseTransaction(transaction).ConfigureAwait(false);
     }
    }
    catch (Exception ex)
    {
     _logger.LogError(ex, "An error occured in Background Service Transaction Worker");
    }

    // The stopping token makes the delay throw on shutdown, and because the delay is outside the
    // try this ends ExecuteAsync.
    await Task.Delay(TimeSpan.FromSeconds(AwakeTimeoutSeconds), stoppingToken);
   }
  }

  public async Task CloseTransaction(Transaction transaction)
  {
   // Declared before the try so that the error record gets the rebuilt order if the failure
   // happens after RecreatePluginOrder, and null if it happens before.
   IPluginOrder pluginOrder = null;
   try
   {
    if (IsBusinessException(transaction))
    {
     return;
    }

    if (NotEnoughTimeHasPassedToSendTheErrorTransaction(transaction))
    {
     return;
    }

    var order = _operationService.GetOrderById(transaction.Order.Id);
    if (order.Status != OrderStatus.Closed)
    {
     return;
    }

    await _transactions.UpdateTransactionOrderInfo(transaction, order).ConfigureAwait(false);
    pluginOrder = await _transactionsWorkerService.RecreatePluginOrder(order, transaction).ConfigureAwait(false);
    // With anonymous cards off and neither a client nor a gift card known to the loyalty system
    // (missing, or id 0), the transaction is dropped without a payment being sent.
    if (AnonymousCardDisabled() && OrderHasNoGuests(pluginOrder))
    {
     await _transactions.Remove(transaction).ConfigureAwait(false);
     return;
    }

    _logger.LogInformation($"Try to close transaction:\n{transaction}");
    await _fensaRixRepository.PayOrderAsync(pluginOrder).ConfigureAwait(false);
    await _transactions.Remove(transaction).ConfigureAwait(false);
   }
   catch (Exception ex)
   {
    _logger.LogError(ex, "An error occured while processing transaction");

    // Tagging network failures keeps them retryable. Any other error type blocks retries unless
    // its message mentions Internal Server Error.
    var errorType = ex is INetworkException
     ? ErrorType.NetworkException
     : ErrorType.Unknown;

    await _transactions.UpdateTransactionError(transaction, ex.Message, errorType, pluginOrder).ConfigureAwait(false);
   }
  }

  private bool AnonymousCardDisabled()
  {
   return !Configuration.AnonymousCardEnabled;
  }

  private static bool IsBusinessException(Transaction transaction)
  {
   // Example: an Unknown error with the message "Internal Server Error" gives false, so it is
   // retried; an Unknown error with any other message gives true, and the transaction stays
   // parked.
   return transaction.TransactionError != null
          && transaction.TransactionError.ErrorType != ErrorType.NetworkException
          && !IsInternalServerError(transaction.TransactionError);
  }

  private static bool IsInternalServerError(TransactionError transactionError)
  {
   return transactionError != null
          && transactionError.ErrorMessage.Contains("Internal Server Error");
  }

  private static bool NotEnoughTimeHasPassedToSendTheErrorTransaction(Transaction transaction)
  {
   // Compares against local time. An error recorded 3 minutes ago gives 3 < 5, so the send waits.
   // A transaction without an error always passes.
   return transaction.TransactionError != null
          && (System.DateTime.Now - transaction.TransactionError.ErrorDate).TotalMinutes < MinutesBetweenSendingErrorTransactions;
  }

  private bool OrderHasNoGuests(IPluginOrder pluginOrder)
  {
   return (pluginOrder.Client == null || pluginOrder.Client.FensaRixId == 0)
          && (pluginOrder.GiftCard == null || pluginOrder.GiftCard.FensaRixId == 0);
  }
 }
}
