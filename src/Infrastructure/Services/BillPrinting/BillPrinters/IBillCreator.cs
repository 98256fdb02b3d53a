/*
 * Builds a front BillCheque from no arguments.
 */
using Resto.Front.Api.Data.Cheques;

namespace FensaRix.Infrastructure.Services.BillPrinting.BillPrinters
{
    public interface IBillCreator
    {
        BillCheque CreateBillCheque();
    }
}
