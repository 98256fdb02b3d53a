/*
 * Request payload naming an organization, an order and the order's discounted sum.
 */
using System;

namespace FensaRix.Application.Dtos.Api;

public record ReturnOrderRequest(
    Guid OrganizationId,
    Guid OrderId,
    decimal OrderSumWithDiscount);
