using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace FensaRix.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
public class Translate
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static ResourceManager ResourceManager
	{
		get
		{
			if (resourceMan == null)
			{
				resourceMan = new ResourceManager("FensaRix.Resources.Translate", typeof(Translate).Assembly);
			}
			return resourceMan;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static CultureInfo Culture
	{
		get
		{
			return resourceCulture;
		}
		set
		{
			resourceCulture = value;
		}
	}

	public static string AdminPin => ResourceManager.GetString("AdminPin", resourceCulture);

	public static string AdminPinNotSet => ResourceManager.GetString("AdminPinNotSet", resourceCulture);

	public static string AnalyzingTransactions => ResourceManager.GetString("AnalyzingTransactions", resourceCulture);

	public static string ApplyBonuses => ResourceManager.GetString("ApplyBonuses", resourceCulture);

	public static string ApplyDiscount => ResourceManager.GetString("ApplyDiscount", resourceCulture);

	public static string ApplyDiscountAndBonuses => ResourceManager.GetString("ApplyDiscountAndBonuses", resourceCulture);

	public static string ApplyDiscountQuestion => ResourceManager.GetString("ApplyDiscountQuestion", resourceCulture);

	public static string Birthday => ResourceManager.GetString("Birthday", resourceCulture);

	public static string BonusBalance => ResourceManager.GetString("BonusBalance", resourceCulture);

	public static string Bonuses => ResourceManager.GetString("Bonuses", resourceCulture);

	public static string BonusesOnYourAccount => ResourceManager.GetString("BonusesOnYourAccount", resourceCulture);

	public static string CanNotUpdateMenuContactSupport => ResourceManager.GetString("CanNotUpdateMenuContactSupport", resourceCulture);

	public static string CanPay => ResourceManager.GetString("CanPay", resourceCulture);

	public static string CanPayWithBonuses => ResourceManager.GetString("CanPayWithBonuses", resourceCulture);

	public static string CantAddMoreThanOnePayment => ResourceManager.GetString("CantAddMoreThanOnePayment", resourceCulture);

	public static string CantApplyCertificateWhenPayingForCertificate => ResourceManager.GetString("CantApplyCertificateWhenPayingForCertificate", resourceCulture);

	public static string CantApplyDiscountOrBonusesCertificate => ResourceManager.GetString("CantApplyDiscountOrBonusesCertificate", resourceCulture);

	public static string CantApplyDiscountOrBonusesGiftcard => ResourceManager.GetString("CantApplyDiscountOrBonusesGiftcard", resourceCulture);

	public static string CantTopUpCertificateDeleteItFromOrder => ResourceManager.GetString("CantTopUpCertificateDeleteItFromOrder", resourceCulture);

	public static string CantTopUpCertificateDiscountInOrder => ResourceManager.GetString("CantTopUpCertificateDiscountInOrder", resourceCulture);

	public static string ChangeGuest => ResourceManager.GetString("ChangeGuest", resourceCulture);

	public static string ChooseDate => ResourceManager.GetString("ChooseDate", resourceCulture);

	public static string CommonTokenRegistrationFailed => ResourceManager.GetString("CommonTokenRegistrationFailed", resourceCulture);

	public static string CompoundItemsNotSupported => ResourceManager.GetString("CompoundItemsNotSupported", resourceCulture);

	public static string CouldNotFindGuest => ResourceManager.GetString("CouldNotFindGuest", resourceCulture);

	public static string CreateGuest => ResourceManager.GetString("CreateGuest", resourceCulture);

	public static string CustomerHasPendingTransaction => ResourceManager.GetString("CustomerHasPendingTransaction", resourceCulture);

	public static string Delivery => ResourceManager.GetString("Delivery", resourceCulture);

	public static string DeliveryByCourierTokenRegistrationFailed => ResourceManager.GetString("DeliveryByCourierTokenRegistrationFailed", resourceCulture);

	public static string Deposit => ResourceManager.GetString("Deposit", resourceCulture);

	public static string DepositBalance => ResourceManager.GetString("DepositBalance", resourceCulture);

	public static string DiscountAppliedForGuest => ResourceManager.GetString("DiscountAppliedForGuest", resourceCulture);

	public static string DiscountCantBeConvertedIntoBonuses => ResourceManager.GetString("DiscountCantBeConvertedIntoBonuses", resourceCulture);

	public static string DiscountSum => ResourceManager.GetString("DiscountSum", resourceCulture);

	public static string EnterAmount => ResourceManager.GetString("EnterAmount", resourceCulture);

	public static string EnterCardNumber => ResourceManager.GetString("EnterCardNumber", resourceCulture);

	public static string EnterPhoneNumber => ResourceManager.GetString("EnterPhoneNumber", resourceCulture);

	public static string Error => ResourceManager.GetString("Error", resourceCulture);

	public static string ErrorDataCheckSettings => ResourceManager.GetString("ErrorDataCheckSettings", resourceCulture);

	public static string ErrorLoyaltySystem => ResourceManager.GetString("ErrorLoyaltySystem", resourceCulture);

	public static string FailedToFixPaymentAmount => ResourceManager.GetString("FailedToFixPaymentAmount", resourceCulture);

	public static string FailedToGetGuestInfo => ResourceManager.GetString("FailedToGetGuestInfo", resourceCulture);

	public static string FindDetailsInLogs => ResourceManager.GetString("FindDetailsInLogs", resourceCulture);

	public static string FullName => ResourceManager.GetString("FullName", resourceCulture);

	public static string GiftCertificate => ResourceManager.GetString("GiftCertificate", resourceCulture);

	public static string GiftCertificateFoundOnSystem => ResourceManager.GetString("GiftCertificateFoundOnSystem", resourceCulture);

	public static string GiftDishes => ResourceManager.GetString("GiftDishes", resourceCulture);

	public static string GuestInfo => ResourceManager.GetString("GuestInfo", resourceCulture);

	public static string Hello => ResourceManager.GetString("Hello", resourceCulture);

	public static string InvalidDishToTopUpCertificate => ResourceManager.GetString("InvalidDishToTopUpCertificate", resourceCulture);

	public static string LookingForGuest => ResourceManager.GetString("LookingForGuest", resourceCulture);

	public static string LoyaltyIsActualOnTime => ResourceManager.GetString("LoyaltyIsActualOnTime", resourceCulture);

	public static string LoyaltyLevel => ResourceManager.GetString("LoyaltyLevel", resourceCulture);

	public static string NeedToInputCardToTopUp => ResourceManager.GetString("NeedToInputCardToTopUp", resourceCulture);

	public static string NeedToManualWriteOff => ResourceManager.GetString("NeedToManualWriteOff", resourceCulture);

	public static string NoCommonTokenConfigValue => ResourceManager.GetString("NoCommonTokenConfigValue", resourceCulture);

	public static string NoDeliveryByCourierTokenConfigValue => ResourceManager.GetString("NoDeliveryByCourierTokenConfigValue", resourceCulture);

	public static string NoInternetConnection => ResourceManager.GetString("NoInternetConnection", resourceCulture);

	public static string NoPickupTokenConfigValue => ResourceManager.GetString("NoPickupTokenConfigValue", resourceCulture);

	public static string NotWrittenOffSumBonuses => ResourceManager.GetString("NotWrittenOffSumBonuses", resourceCulture);

	public static string NotWrittenOffSumDeposits => ResourceManager.GetString("NotWrittenOffSumDeposits", resourceCulture);

	public static string Order => ResourceManager.GetString("Order", resourceCulture);

	public static string OrderInBillStatusEnterAdminPin => ResourceManager.GetString("OrderInBillStatusEnterAdminPin", resourceCulture);

	public static string OrderInBillStatusLoyaltyCantApplied => ResourceManager.GetString("OrderInBillStatusLoyaltyCantApplied", resourceCulture);

	public static string OtherProblemOrders => ResourceManager.GetString("OtherProblemOrders", resourceCulture);

	public static string PaymentTypeNotFound => ResourceManager.GetString("PaymentTypeNotFound", resourceCulture);

	public static string PaymentWithMaxAmountAlreadyAdded => ResourceManager.GetString("PaymentWithMaxAmountAlreadyAdded", resourceCulture);

	public static string PayWithBonusesQuestion => ResourceManager.GetString("PayWithBonusesQuestion", resourceCulture);

	public static string Pickup => ResourceManager.GetString("Pickup", resourceCulture);

	public static string PickupTokenRegistrationFailed => ResourceManager.GetString("PickupTokenRegistrationFailed", resourceCulture);

	public static string PinCodeDoesntMatchWithConfig => ResourceManager.GetString("PinCodeDoesntMatchWithConfig", resourceCulture);

	public static string FensaRixError => ResourceManager.GetString("FensaRixError", resourceCulture);

	public static string QRCode => ResourceManager.GetString("QRCode", resourceCulture);

	public static string RememberToAddAppropraitePayment => ResourceManager.GetString("RememberToAddAppropraitePayment", resourceCulture);

	public static string RemoveGuest => ResourceManager.GetString("RemoveGuest", resourceCulture);

	public static string Save => ResourceManager.GetString("Save", resourceCulture);

	public static string SendingLogs => ResourceManager.GetString("SendingLogs", resourceCulture);

	public static string SendingLogsFailed => ResourceManager.GetString("SendingLogsFailed", resourceCulture);

	public static string SendLogs => ResourceManager.GetString("SendLogs", resourceCulture);

	public static string Sum => ResourceManager.GetString("Sum", resourceCulture);

	public static string SumsForLegalEntities => ResourceManager.GetString("SumsForLegalEntities", resourceCulture);

	public static string Today => ResourceManager.GetString("Today", resourceCulture);

	public static string TotalIncludingBonuses => ResourceManager.GetString("TotalIncludingBonuses", resourceCulture);

	public static string TotalToPayment => ResourceManager.GetString("TotalToPayment", resourceCulture);

	public static string UntilNextTime => ResourceManager.GetString("UntilNextTime", resourceCulture);

	public static string UpdateGuest => ResourceManager.GetString("UpdateGuest", resourceCulture);

	public static string WillRecieveGiftCardData => ResourceManager.GetString("WillRecieveGiftCardData", resourceCulture);

	public static string WillRecieveTheGuestData => ResourceManager.GetString("WillRecieveTheGuestData", resourceCulture);

	public static string WriteOffEntireAmount => ResourceManager.GetString("WriteOffEntireAmount", resourceCulture);

	public static string YourDiscount => ResourceManager.GetString("YourDiscount", resourceCulture);

	internal Translate()
	{
	}
}
