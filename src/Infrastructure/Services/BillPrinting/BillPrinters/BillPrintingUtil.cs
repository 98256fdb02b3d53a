/*
 * Builds the rows of a customer bill as printer-tag cells and wraps them in a BillCheque. Public
 * builders return whole rows: a cell spanning both columns, or a pair of text cells from
 * CreateLine (label left, amount right). Builders return an empty sequence when their section does
 * not apply. Callers chain these sequences into one list and pass it to CreateCheque, which places
 * the cells in a two-column table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Services.BillPrinting.ChequeData;
using FensaRix.Infrastructure.Services.Extensions;
using FensaRix.Resources;
using Resto.Front.Api.Data.Cheques;
using Resto.Framework.Common.Print.Tags.Xml;
using Cell = Resto.Framework.Common.Print.Tags.Xml.Cell;
using Column = Resto.Framework.Common.Print.Tags.Xml.Column;

namespace FensaRix.Infrastructure.Services.BillPrinting.BillPrinters
{
    public static class BillPrintingUtil
    {
        /// <summary>
        /// Width of every table built here; spanning cells use it to cover the label and amount
        /// columns.
        /// </summary>
        private const int ColumnsNumber = 2;

        public static Cell CreateHeaderCell() =>
            new Cell(new object[]
            {
                "                   * * *",
                new ColSpanAttr(ColumnsNumber),
            });

        public static Cell CreateGreetingsCell(string clientFullName) =>
            new Cell(new object[]
            {
                $"{Translate.Hello}, {clientFullName}!",
                new ColSpanAttr(ColumnsNumber),
            });

        /// <summary>
        /// The configured organizations only decide whether the section appears at all. The rows
        /// themselves come from chequeData.SumToPayByOrganizations.
        /// </summary>
        public static IEnumerable<Cell> CreateSumToPayCells(
            ChequeData.ChequeData chequeData,
            IEnumerable<Organization> organizations)
        {
            return organizations.Any()
                ? new List<Cell>()
                    .AddItems(CreateSumToPayByOrganizationsCells(chequeData.SumToPayByOrganizations, chequeData.HasPrepaySum))
                : Array.Empty<Cell>();
        }

        public static IEnumerable<Cell> CreateTotalToPayment(ChequeData.ChequeData chequeData) =>
            new List<Cell>()
                .AddItems(CreateLine(Translate.TotalToPayment, chequeData.TotalSumToPay))
                .AddItems(CreateEmptyLine());

        /// <summary>
        /// Only an exact zero wallet sum hides the whole bonus block. Otherwise it prints the
        /// balance, the payable-by-bonuses amount, per-organization rows and the total after
        /// bonuses.
        /// </summary>
        public static IEnumerable<Cell> CreateBonusesCells(ChequeData.ChequeData chequeData)
        {
            if (chequeData.BonusesWallet.Sum == decimal.Zero)
            {
                return Array.Empty<Cell>();
            }

            return new List<Cell>()
                .AddItems(CreateLine(Translate.BonusesOnYourAccount, chequeData.BonusesWallet.Sum))
                .AddItems(CreateLine(Translate.CanPayWithBonuses, chequeData.CanPayByBonuses))
                .AddItems(CreateBonusesByOrganizationsCells(chequeData))
                .AddItems(CreateLine(Translate.TotalIncludingBonuses, chequeData.TotalSumToPayMinusBonuses));
        }

        private static IEnumerable<Cell> CreateSumToPayByOrganizationsCells(
            Dictionary<Organization, decimal> sumToPayByOrganizations,
            bool hasPrepaySum)
        {
            List<Cell> cells = new List<Cell>();
            // With no per-organization sums, even the "sums for legal entities" heading is left
            // out.
            if (!sumToPayByOrganizations.Any())
            {
                return cells;
            }

            cells.Add(CreateSumsForLegalEntitiesCell());
            // Each dictionary entry becomes one label/amount pair under the heading, in the
            // dictionary's enumeration order.
            foreach ((Organization organization, decimal sumToPay) in sumToPayByOrganizations.Select(x => (organization: x.Key, sumToPay: x.Value)))
            {
                cells.AddRange(CreateOrganizationSumToPayCells(organization, sumToPay, hasPrepaySum));
            }

            return cells;
        }

        private static IEnumerable<Cell> CreateOrganizationSumToPayCells(Organization organization, decimal sumToPay, bool hasPrepaySum)
        {
            // When a prepay sum exists, the amount is replaced by a blank underline. The
            // organization name is indented by one space.
            return CreateLine(" " + organization.Name, hasPrepaySum ? "_______" : sumToPay.ToNumericFormat());
        }

        public static IEnumerable<Cell> CreateDiscountCells(decimal discountSum)
        {
            // Zero or negative discounts produce no row.
            return discountSum > decimal.Zero ? CreateLine(Translate.YourDiscount, discountSum) : Array.Empty<Cell>();
        }

        private static IEnumerable<Cell> CreateLine(string left, decimal right) => CreateLine(left, right.ToNumericFormat());

        /// <summary>
        /// Emits exactly two cells, so one call fills one row of the two-column table.
        /// </summary>
        private static IEnumerable<Cell> CreateLine(string left, string right)
        {
            yield return new TextCell(left);
            yield return new TextCell(right);
        }

        private static IEnumerable<Cell> CreateBonusesByOrganizationsCells(ChequeData.ChequeData chequeData)
        {
            List<Cell> cells = new List<Cell>();

            // The heading and per-organization bonus rows appear only if ThereAreBonusesForPay
            // passes. Otherwise this part of the bonus block is empty.
            if (!ThereAreBonusesForPay(chequeData))
            {
                return cells;
            }

            cells.Add(CreateSumsForLegalEntitiesCell());
            // Iterates the sums-to-pay dictionary rather than the bonus dictionary, so the rows
            // follow the organizations that have something to pay.
            foreach (KeyValuePair<Organization, decimal> organizationSumToPay in chequeData.SumToPayByOrganizations)
            {
                cells.AddRange(CreateBonusesCells(chequeData, organizationSumToPay.Key));
            }

            return cells;
        }

        private static IEnumerable<Cell> CreateBonusesCells(ChequeData.ChequeData chequeData, Organization organization)
        {
            // With a prepay sum, both the bonus part and the amount are left as blanks to fill in
            // by hand.
            if (chequeData.HasPrepaySum)
            {
                return CreateLine($" {organization.Name}  (_______)", "_______");
            }

            decimal organizationSumToPay = chequeData.SumToPayByOrganizations[organization];
            // Every organization in SumToPayByOrganizations must also be a key here, or the
            // indexer throws KeyNotFoundException.
            decimal organizationSum = chequeData.BonusesByOrganizations[organization];

            // Example: sum to pay 500 and bonuses 120 give a label with "(-120" and the rounded
            // bonus in F format. The right cell holds 380 after ToNumericFormat. Rounding affects
            // only the label, not the subtraction.
            return CreateLine($" {organization.Name}   (-{organizationSum.RoundByConfigValue():F})", organizationSumToPay - organizationSum);
        }

        private static bool ThereAreBonusesForPay(ChequeData.ChequeData chequeData)
        {
            // Requires both a positive wallet limit and at least one per-organization bonus entry.
            return chequeData.BonusesWallet.Limit > decimal.Zero && chequeData.BonusesByOrganizations.Any();
        }

        private static Cell CreateSumsForLegalEntitiesCell()
        {
            return new Cell(new object[]
            {
                Translate.SumsForLegalEntities,
                new ColSpanAttr(ColumnsNumber),
            });
        }

        public static IEnumerable<Cell> CreateLoyaltyMessageCells(string message)
        {
            // The message goes into a single unspanned cell, and an empty line follows it.
            yield return new Cell(message);
            yield return CreateEmptyLine();
        }

        private static Cell CreateEmptyLine()
        {
            return new LineCell(" ");
        }

        /// <summary>
        /// All given cells go into BeforeFooter. AfterHeader is set only when a time is passed, and
        /// then holds one row with the label and the time as HH:mm:ss.
        /// </summary>
        public static BillCheque CreateCheque(IEnumerable<Cell> cells, DateTime? chequeTime = null)
        {
            BillCheque cheque = new BillCheque
            {
                BeforeFooter = CreateTable(cells),
            };
            if (chequeTime.HasValue)
            {
                cheque.AfterHeader = CreateTable(CreateLine(Translate.LoyaltyIsActualOnTime, $"{chequeTime:HH:mm:ss}"));
            }

            return cheque;
        }

        private static Table CreateTable(IEnumerable<Cell> cells)
        {
            // The first column uses the Split formatter for labels. The second is right-aligned,
            // bottom-aligned and auto-width for amounts.
            var columns = new Columns(
                new Column(FormatterAttr.Split),
                new Column(AlignAttr.Right, VAlignAttr.Bottom, new AutoWidthAttr()));
            var cell = new Cells(cells);
            var table = new Table(columns, cell);

            return table;
        }
    }
}
