// Stand-in for iikoFront's print markup (Resto.Framework.Common.Print.Tags.Xml) and the cheque blocks a plugin
// returns (Resto.Front.Api.Data.Cheques): tables of cells that render to plain text lines of a cheque.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Framework.Common.Print.Tags.Xml;

namespace Resto.Front.Api.Data.Cheques
{
    public class BillCheque
    {
        public Table AfterHeader { get; set; }
        public Table BeforeFooter { get; set; }
    }

    public class CashCheque
    {
        public Table AfterCheque { get; set; }
    }
}

namespace Resto.Framework.Common.Print.Tags.Xml
{
    public abstract class Attr
    {
    }

    public sealed class AlignAttr : Attr
    {
        public static readonly AlignAttr Left = new AlignAttr();
        public static readonly AlignAttr Center = new AlignAttr();
        public static readonly AlignAttr Right = new AlignAttr();

        private AlignAttr()
        {
        }
    }

    public sealed class VAlignAttr : Attr
    {
        public static readonly VAlignAttr Bottom = new VAlignAttr();

        private VAlignAttr()
        {
        }
    }

    public sealed class FormatterAttr : Attr
    {
        public static readonly FormatterAttr Split = new FormatterAttr();

        private FormatterAttr()
        {
        }
    }

    public sealed class AutoWidthAttr : Attr
    {
    }

    public sealed class ColSpanAttr : Attr
    {
        public ColSpanAttr(int span) => Span = span;
        public int Span { get; }
    }

    public class Column
    {
        /// <summary>
        /// Only the first AlignAttr is kept, and AutoWidthAttr and other attributes are dropped. In
        /// iikoFront, column attributes such as auto width shape the printed column layout.
        /// </summary>
        public Column(params Attr[] attributes) =>
            Align = attributes.OfType<AlignAttr>().FirstOrDefault() ?? AlignAttr.Left;

        internal AlignAttr Align { get; }
    }

    public class Columns
    {
        public Columns(params Column[] columns) => Items = columns;
        internal IReadOnlyList<Column> Items { get; }
    }

    public class Cell
    {
        // Content: text parts and attributes, as in the markup.
        public Cell(params object[] content)
        {
            Text = string.Concat(content.Where(x => !(x is Attr)));
            Span = content.OfType<ColSpanAttr>().FirstOrDefault()?.Span ?? 1;
        }

        internal string Text { get; }
        internal virtual int Span { get; }
    }

    public class TextCell : Cell
    {
        public TextCell(string text) : base(text)
        {
        }
    }

    // A line across the whole table drawn with the given symbol.
    public class LineCell : Cell
    {
        public LineCell(string symbol) : base(symbol)
        {
        }

        internal override int Span => int.MaxValue;
    }

    public class Cells
    {
        public Cells(params Cell[] cells) => Items = cells;
        public Cells(IEnumerable<Cell> cells) => Items = cells.ToList();
        internal IReadOnlyList<Cell> Items { get; }
    }

    public class Table
    {
        private readonly Columns _columns;
        private readonly Cells _cells;

        public Table(Columns columns, Cells cells)
        {
            _columns = columns;
            _cells = cells;
        }

        // The table as cheque lines of the given width: cells fill the columns row by row.
        public IReadOnlyList<string> Render(int width = 40)
        {
            var lines = new List<string>();
            var count = Math.Max(1, _columns.Items.Count);
            var row = new List<(Cell cell, int column)>();
            var used = 0;
            foreach (var cell in _cells.Items)
            {
                if (cell is LineCell line)
                {
                    Flush();
                    var symbol = string.IsNullOrEmpty(line.Text) ? " " : line.Text;
                    lines.Add(string.Concat(Enumerable.Repeat(symbol, width)).Substring(0, width).TrimEnd());
                    continue;
                }

                row.Add((cell, used));
                used += Math.Min(cell.Span, count);
                if (used >= count)
                    Flush();
            }

            Flush();
            return lines;

            void Flush()
            {
                if (row.Count == 0)
                    return;
                var last = row[row.Count - 1];
                var align = _columns.Items.Count > last.column ? _columns.Items[last.column].Align : AlignAttr.Left;
                if (row.Count == 1)
                {
                    foreach (var text in Wrap(last.cell.Text))
                        lines.Add(Aligned(text, align));
                }
                else
                {
                    var left = string.Join(" ", row.Take(row.Count - 1).Select(x => x.cell.Text));
                    var right = last.cell.Text;
                    if (left.Length + 1 + right.Length <= width)
                        lines.Add(left + right.PadLeft(width - left.Length));
                    else
                    {
                        lines.AddRange(Wrap(left));
                        lines.Add(Aligned(right, align));
                    }
                }

                row.Clear();
                used = 0;
            }

            string Aligned(string text, AlignAttr align) =>
                align == AlignAttr.Right ? text.PadLeft(width)
                : align == AlignAttr.Center ? text.PadLeft((width + text.Length) / 2)
                : text;

            // Long text breaks at spaces; a word longer than the line breaks where the line ends.
            IEnumerable<string> Wrap(string text)
            {
                foreach (var part in text.Replace("\r", "").TrimEnd('\n').Split('\n'))
                {
                    var rest = part;
                    while (rest.Length > width)
                    {
                        var cut = rest.LastIndexOf(' ', width);
                        if (cut <= 0)
                            cut = width;
                        yield return rest.Substring(0, cut).TrimEnd();
                        rest = rest.Substring(cut).TrimStart();
                    }

                    yield return rest;
                }
            }
        }
    }
}
