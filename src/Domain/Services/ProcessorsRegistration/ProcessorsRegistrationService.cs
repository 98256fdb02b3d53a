/*
 * Registers four injected processors with the front API and keeps the registration handles until
 * disposal. The constructor puts the processors into one fixed-order list. RegisterProcessors
 * walks that list and registers each processor as a payment system or as a cheque-task processor,
 * depending on which interface it implements, storing every handle returned. Dispose then disposes
 * the stored handles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.ChequeTaskProcessors;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.PaymentProcessors;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Devices;

namespace FensaRix.Domain.Services.ProcessorsRegistration
{
    [Singletone(typeof(IProcessorsRegistrationService))]
    public class ProcessorsRegistrationService : IProcessorsRegistrationService, IDisposable
    {
        private readonly ILogger<ProcessorsRegistrationService> _logger;
        /// <summary>
        /// Holds the handles returned by each registration call. RegisterProcessors fills it and
        /// Dispose releases it; nothing else reads it.
        /// </summary>
        private readonly List<IDisposable> _registrations;
        /// <summary>
        /// Typed as IDisposable so both processor kinds fit in one list. The concrete interface is
        /// checked only when registering.
        /// </summary>
        private readonly IReadOnlyList<IDisposable> _processors;

        public ProcessorsRegistrationService(
            FensaRixPaymentProcessor fensaRixPaymentProcessor,
            GiftCardPaymentProcessor giftCardPaymentProcessor,
            GiftCardTopUpPaymentProcessor giftCardTopUpPaymentProcessor,
            ChequeTaskProcessor chequeTaskProcessor)
        {
            _logger = LogHost.GetLogger<ProcessorsRegistrationService>();
            _registrations = new List<IDisposable>();
            _processors = new List<IDisposable>
            {
                fensaRixPaymentProcessor,
                giftCardPaymentProcessor,
                giftCardTopUpPaymentProcessor,
                chequeTaskProcessor
            };
        }

        public void RegisterProcessors()
        {
            foreach (var processor in _processors)
            {
                // The payment-processor test comes first. An object implementing both interfaces
                // is therefore registered only as a payment system.
                if (processor is IPaymentProcessor paymentProcessor)
                {
                    _registrations.Add(PluginContext.Operations
                        .RegisterPaymentSystem(paymentProcessor, false));
                }
                else if (processor is IChequeTaskProcessor chequeTaskProcessor)
                {
                    _registrations.Add(PluginContext.Operations
                        .RegisterChequeTaskProcessor(chequeTaskProcessor));
                }

                // This runs for every processor, including one that matches neither interface and
                // so was never registered.
                _logger.LogInformation(processor.GetType().Name + " registered");
            }
        }

        public void Dispose()
        {
            // Disposes the handles in registration order. The list is not cleared afterwards.
            _registrations.ForEach(x => x.Dispose());
        }
    }
}
