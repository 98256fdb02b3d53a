/*
 * Request payload pairing an organization id with its list of discounts.
 */
using System;
using System.Collections.Generic;
using FensaRix.Domain.Entities;

namespace FensaRix.Application.Dtos.Api;

public record UpdateDiscountsRequest(Guid OrganizationId, List<Discount> Discounts);
