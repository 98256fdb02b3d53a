/*
 * Plugin view of a guest that adds front-side data and loyalty to the FensaRix id and name.
 * IsCheckinedFromPaymentScreen is the only member that can be set.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;

namespace FensaRix.Domain.Entities.Client;

public interface IPluginClient : IGuestInfoEntity
{
	Guid FrontId { get; }
	string CardNumber { get; }
	DateTime? Birthday { get; }
	IReadOnlyList<Phone> Phones { get; }
	Loyalty Loyalty { get; }
	bool IsCheckinedFromPaymentScreen { get; set; }

	string GetInfo();
	void UpdateGuestInfo(GuestInfo guestInfo);
	IClient GetBrdClient();
}
