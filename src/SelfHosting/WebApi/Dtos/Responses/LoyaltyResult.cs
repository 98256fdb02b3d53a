/*
 * Loyalty response holding string lists of free products and suggestions, plus the client's
 * wallets.
 */
using System.Collections.Generic;

namespace FensaRix.SelfHosting.WebApi.Dtos.Responses;

public record LoyaltyResult(
    List<string> freeProducts,
    List<ClientWallet> wallets,
    List<string> suggestions);
