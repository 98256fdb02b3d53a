/*
 * Builds the bill shown when an error text is recorded for an order. It starts from CreateCheque
 * with no cells and the current time, so the header carries the time row. It then swaps the body
 * for a centered error table.
 */
using System;
using System.Linq;
using Resto.Front.Api.Data.Cheques;
using Resto.Framework.Common.Print.Tags.Xml;
using Cells = Resto.Framework.Common.Print.Tags.Xml.Cells;
using Column = Resto.Framework.Common.Print.Tags.Xml.Column;
using Table = Resto.Framework.Common.Print.Tags.Xml.Table;
using Translate = FensaRix.Resources.Translate;

namespace FensaRix.Infrastructure.Services.BillPrinting.BillPrinters
{
    public class ErrorBillCreator : IBillCreator
    {
        private readonly string _errorText;

        public ErrorBillCreator(string errorText)
        {
            _errorText = errorText;
        }

        public BillCheque CreateBillCheque()
        {
            BillCheque cheque = BillPrintingUtil.CreateCheque(Enumerable.Empty<Cell>(), DateTime.Now);

            // Overwrites the empty table that CreateCheque put in BeforeFooter. The error table
            // has one centered column with a marker, the translated error label and the stored
            // text.
            cheque.BeforeFooter = new Table(new Columns(new Column(AlignAttr.Center)),
                new Cells(new TextCell("* * *"),
                    new TextCell(Translate.Error),
                    new TextCell(_errorText)));

            return cheque;
        }
    }
}
