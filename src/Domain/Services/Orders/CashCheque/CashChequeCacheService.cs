/*
 * Keeps a per-order marker in the cash-cheque repository: Add records an order id once,
 * ContainsOrder asks the repository, and Remove deletes the marker if there is one. Each write is
 * logged inside a scope named by the order id, so the log entries can be matched to that order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.CashChequeCacheRepository;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Domain.Services.Orders.CashCheque
{
    [Singletone(typeof(ICashChequeCacheService))]
    public class CashChequeCacheService : ICashChequeCacheService
    {
        private readonly ICashChequeCacheRepository _cashChequeRepository;

        private readonly ILogger<CashChequeCacheService> _logger;

        /// <inheritdoc />
        public CashChequeCacheService(ICashChequeCacheRepository cashChequeRepository)
        {
            _cashChequeRepository = cashChequeRepository;
            _logger = LogHost.GetLogger<CashChequeCacheService>();
        }

        public void Add(Guid orderId)
        {
            using (_logger.BeginScope(orderId.ToString()))
            {
                // Checking first makes Add idempotent: a second Add for the same id writes nothing
                // and logs nothing.
                if (ContainsOrder(orderId)) return;

                _cashChequeRepository.Add(orderId);
                _logger.LogInformation("CashCheque added");
            }
        }

        public bool ContainsOrder(Guid orderId)
        {
            return _cashChequeRepository.ContainsCashChequeFor(orderId);
        }

        public void Remove(Guid orderId)
        {
            using (_logger.BeginScope(orderId.ToString()))
            {
                // Remove does not fail on an unknown id; it only logs that no cheque was found.
                if (_cashChequeRepository.ContainsCashChequeFor(orderId))
                {
                    _cashChequeRepository.Remove(orderId);
                    _logger.LogInformation("CashCheque for order deleted");
                }
                else
                {
                    _logger.LogInformation("CashCheque for order not found.");
                }
            }
        }
    }
}
