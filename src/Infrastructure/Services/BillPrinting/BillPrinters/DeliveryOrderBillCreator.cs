/*
 * Bill creator for delivery orders that returns a new BillCheque without assigning any section.
 */
using Resto.Front.Api.Data.Cheques;

namespace FensaRix.Infrastructure.Services.BillPrinting.BillPrinters
{
    public class DeliveryOrderBillCreator : IBillCreator
    {
        public BillCheque CreateBillCheque()
        {
            return new BillCheque();
        }
    }
}
