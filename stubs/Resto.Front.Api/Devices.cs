// Stand-in for the iikoFront plugin API (Resto.Front.Api): cheque tasks and their processor, the client edit
// session, and the namespaces the FensaRix plugin imports without naming a type of theirs.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Devices
{
    /// <summary>
    /// Gives the cheque task, register and result types few or no members, with ChequeTask carrying
    /// only an order id and a refund flag, and fills the other imported namespaces with empty
    /// marker classes.
    /// </summary>
    public interface IChequeTaskProcessor
    {
        // Runs before the fiscal register prints a cheque; an exception cancels the cheque.
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
        public ChequeTask(Guid orderId, bool isRefund)
        {
            OrderId = orderId;
            IsRefund = isRefund;
        }

        public Guid OrderId { get; }
        public bool IsRefund { get; }
    }

    public class CashRegisterChequeExtensions
    {
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class BeforeDoCheckActionResult
    {
    }

    public class PostResult
    {
    }
}

namespace Resto.Front.Api.Editors
{
    public interface IEditSession
    {
        IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated);
        void ChangeClientBirthDate(DateTime? birthDate, IClient client);
        void ChangeClientEmails(List<EmailDto> emails, IClient client);
        void ChangeClientGender(Gender gender, IClient client);
    }

    public class PhoneDto
    {
        public string PhoneValue { get; set; }
        public bool IsMain { get; set; }
    }

    public class EmailDto
    {
        public string EmailValue { get; set; }
        public string Comment { get; set; }
        public bool IsMain { get; set; }
    }
}

namespace Resto.Front.Api.Attributes
{
    internal static class NamespaceMarker
    {
    }
}

namespace Resto.Front.Api.OperationContexts
{
    internal static class NamespaceMarker
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Resto.Front.Api.Data.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Resto.Front.Api.Data.Terminal
{
    internal static class NamespaceMarker
    {
    }
}
