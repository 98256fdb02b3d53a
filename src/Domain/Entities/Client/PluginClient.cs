/*
 * Represents a front client inside the plugin. It is built either from a stored model, copying
 * every field, or from a front client that can then be overwritten by GuestInfo. Guest info
 * replaces the name and the balance sums. The front id links back to the front client for lookups.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using System;
using System.Collections.Generic;
using System.Linq;
using FensaRix.Domain.Entities.Client;
using FensaRix.Infrastructure.Models.PluginClient;

namespace FensaRix.Domain.Entities.Client;

public class PluginClient : IPluginClient, IGuestInfoEntity
{
	public Guid FrontId { get; }
	public int FensaRixId { get; private set; }
	public string FullName { get; private set; }
	public string CardNumber { get; }
	public DateTime? Birthday { get; private set; }
	public IReadOnlyList<Phone> Phones { get; }
	public Loyalty Loyalty { get; }
	public bool IsCheckinedFromPaymentScreen { get; set; }

	/// <summary>
	/// Uses the first phone in the list, not necessarily the main one; with no phones the phone
	/// part is empty.
	/// </summary>
	public string GetInfo() =>
		$"Client '{this.FullName}' [Card({this.CardNumber}), Phone({this.Phones.FirstOrDefault()?.Value})] Checkined from payment screen: {this.IsCheckinedFromPaymentScreen}";

	public PluginClient(PluginClientModel pluginClientModel)
    {
	    FrontId = pluginClientModel.FrontId;
	    FensaRixId = pluginClientModel.FensaRixId;
	    FullName = pluginClientModel.FullName;
	    CardNumber = pluginClientModel.CardNumber;
	    Birthday = pluginClientModel.Birthday;
	    Phones = pluginClientModel.Phones;
	    IsCheckinedFromPaymentScreen = pluginClientModel.IsCheckinedFromPaymentScreen;
	    Loyalty = pluginClientModel.Loyalty;
    }

    /// <summary>
    /// Name and surname are joined with a space; FensaRixId stays 0 and Birthday null until guest
    /// info is applied.
    /// </summary>
    public PluginClient(IClient frontClient)
    {
	    if (frontClient is null)
			throw new ArgumentNullException(nameof(frontClient), "can't be null");

		FrontId = frontClient.Id;
		FullName = frontClient.Name + ' ' + frontClient.Surname;
		CardNumber = frontClient.CardNumber;
		Phones = frontClient.Phones
			.Select(x => new Phone { Value = x.Value, IsMain = x.IsMain })
			.ToList();
		Loyalty = new Loyalty();
    }

    public PluginClient(IClient frontClient, GuestInfo fensaRixInfo) : this(frontClient)
    {
	    UpdateGuestInfo(fensaRixInfo);
    }

    /// <summary>
    /// Overwrites FullName with Fio and sets the balance sums, leaving wallet limits untouched.
    /// </summary>
    public void UpdateGuestInfo(GuestInfo guestInfo)
    {
	    FensaRixId = guestInfo.ClientId;
		Birthday = guestInfo.Birthday;
		FullName = guestInfo.Fio;
		Loyalty.Balance.SetBalance(guestInfo.BonusBalance, guestInfo.DepositBalance);
    }

    /// <summary>
    /// Looks the client up again by FrontId on each call.
    /// </summary>
    public IClient GetBrdClient()
    {
	    return PluginContext.Operations.GetClientById(FrontId);
    }
}
