/*
 * Response carrying two payment caps: a plain maximum and a maximum with a certificate.
 */
namespace FensaRix.SelfHosting.WebApi.Dtos.Responses;

public record PaymentLimits(
    decimal maxPayment,
    decimal maxPaymentWithCertificate);
