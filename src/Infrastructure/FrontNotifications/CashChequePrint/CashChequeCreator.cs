/*
 * Builds the text block printed after a cash cheque for an order with a client. The block holds a
 * blank line, a farewell with the client's name in upper case, and the client's loyalty message if
 * there is one. The cells are placed in a two-column table whose first column sizes itself and
 * whose second column aligns right.
 */
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;
using Resto.Front.Api.Data.Cheques;
using Resto.Framework.Common.Print.Tags.Xml;
using System.Collections.Generic;

namespace FensaRix.Infrastructure.FrontNotifications.CashChequePrint
{
    [Transient(typeof(ICashChequeCreator))]
    public class CashChequeCreator : ICashChequeCreator
    {
        public CashCheque Create(IPluginOrder pluginOrder)
        {
            var client = pluginOrder.Client;

            // Each text cell spans both columns, so the right-aligned column stays empty in these
            // rows.
            var cells = new List<Cell>
            {
                new LineCell(" "),
                new Cell(
                    string.Format(Translate.UntilNextTime, client.FullName.ToUpper()),
                    new ColSpanAttr(2))
            };

            if (!string.IsNullOrEmpty(client.Loyalty.Message))
            {
                cells.Add(
                    new Cell(
                        client.Loyalty.Message ?? "",
                        new ColSpanAttr(2)));

                cells.Add(new LineCell(" "));
            }

            var cellsArray = cells.ToArray();

            var cashCheque =
                new CashCheque
                {
                    AfterCheque = new Table(
                        new Columns(
                            new Column(new AutoWidthAttr()),
                            new Column(AlignAttr.Right)),
                        new Cells(cellsArray)
                    )
                };

            return cashCheque;
        }
    }
}
