// Stand-in for the NuGet package QuestPDF, which is not served here: the members the email report
// calls (a page with header, content and footer; a table of relative columns with a header row;
// text with size, weight and colour; border, padding and alignment of cells; the page number),
// laid out here and drawn through PdfSharpCore. Table rows that do not fit go on to a new page,
// which repeats the header row.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Infrastructure
{
    public enum Unit { Centimetre }

    public interface IContainer { }

    public interface IDocumentContainer
    {
        void Page(Action<PageDescriptor> handler);
    }

    public class TextStyle
    {
        internal float? Size;
        internal bool? Bold;
        internal string? Color;
    }

    public record PageSize(float Width, float Height)
    {
        public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
    }

    internal static class Units
    {
        public static float ToPoints(this float value, Unit unit) => value * 72f / 2.54f;
    }
}

namespace QuestPDF.Helpers
{
    public static class PageSizes
    {
        public static PageSize A4 => new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public const string White = "#FFFFFF";
        public const string Black = "#000000";

        public static class Grey
        {
            public const string Lighten1 = "#BDBDBD";
        }
    }
}

namespace QuestPDF.Fluent
{
    /// <summary>A box: border, padding and alignment around one child (text or table).</summary>
    public class Container : IContainer
    {
        internal float Top, Bottom, Left, Right, BorderWidth;
        internal string BorderColor = "#000000";
        internal XStringAlignment Horizontal = XStringAlignment.Near;
        internal XLineAlignment Vertical = XLineAlignment.Near;
        internal object? Child;
    }

    public class TextSpanDescriptor
    {
        internal readonly TextStyle Style = new();
        internal readonly List<Func<int, string>> Parts = new();

        public TextSpanDescriptor Bold() { Style.Bold = true; return this; }
        public TextSpanDescriptor SemiBold() => Bold();
        public TextSpanDescriptor FontSize(float size) { Style.Size = size; return this; }
        public TextSpanDescriptor FontColor(string color) { Style.Color = color; return this; }
    }

    public class TextDescriptor
    {
        internal readonly TextSpanDescriptor Block = new();

        public TextSpanDescriptor Span(string text) { Block.Parts.Add(_ => text); return Block; }
        public TextSpanDescriptor CurrentPageNumber() { Block.Parts.Add(page => page.ToString()); return Block; }
    }

    public class TableColumnsDefinitionDescriptor
    {
        internal readonly List<float> Columns = new();

        public void RelativeColumn(float size = 1) => Columns.Add(size);
    }

    public class TableCellDescriptor
    {
        internal readonly List<Container> Cells = new();

        public IContainer Cell() { var cell = new Container(); Cells.Add(cell); return cell; }
    }

    public class TableDescriptor
    {
        internal readonly TableColumnsDefinitionDescriptor Definition = new();
        internal readonly TableCellDescriptor HeaderCells = new();
        internal readonly TableCellDescriptor BodyCells = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(Definition);
        public void Header(Action<TableCellDescriptor> handler) => handler(HeaderCells);
        public IContainer Cell() => BodyCells.Cell();
    }

    public static class ContainerExtensions
    {
        private static Container Box(IContainer container) => (Container)container;

        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> style) => style(container);
        public static IContainer Border(this IContainer container, float width) { Box(container).BorderWidth = width; return container; }
        public static IContainer BorderColor(this IContainer container, string color) { Box(container).BorderColor = color; return container; }
        public static IContainer Padding(this IContainer container, float points) { var box = Box(container); box.Top += points; box.Bottom += points; box.Left += points; box.Right += points; return container; }
        public static IContainer PaddingVertical(this IContainer container, float value, Unit unit) { Box(container).Top += value.ToPoints(unit); Box(container).Bottom += value.ToPoints(unit); return container; }
        public static IContainer AlignCenter(this IContainer container) { Box(container).Horizontal = XStringAlignment.Center; return container; }
        public static IContainer AlignMiddle(this IContainer container) { Box(container).Vertical = XLineAlignment.Center; return container; }

        public static TextSpanDescriptor Text(this IContainer container, string? text)
        {
            var block = new TextSpanDescriptor();
            block.Parts.Add(_ => text ?? "");
            Box(container).Child = block;
            return block;
        }

        public static void Text(this IContainer container, Action<TextDescriptor> content)
        {
            var descriptor = new TextDescriptor();
            content(descriptor);
            Box(container).Child = descriptor.Block;
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var table = new TableDescriptor();
            handler(table);
            Box(container).Child = table;
        }

        public static TextStyle FontSize(this TextStyle style, float size) { style.Size = size; return style; }
    }

    public class PageDescriptor
    {
        internal PageSize PageSize = QuestPDF.Helpers.PageSizes.A4;
        internal float MarginPoints;
        internal string Background = "#FFFFFF";
        internal TextStyle DefaultStyle = new();
        internal readonly Container HeaderBox = new(), ContentBox = new(), FooterBox = new();

        public void Size(PageSize size) => PageSize = size;
        public void Margin(float value, Unit unit) => MarginPoints = value.ToPoints(unit);
        public void PageColor(string color) => Background = color;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => DefaultStyle = style(new TextStyle());
        public IContainer Header() => HeaderBox;
        public IContainer Content() => ContentBox;
        public IContainer Footer() => FooterBox;
    }

    public class Document : IDocumentContainer
    {
        private readonly List<PageDescriptor> _pages = new();

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document);
            return document;
        }

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            _pages.Add(page);
        }

        public void GeneratePdf(Stream stream)
        {
            using var pdf = new PdfDocument();
            foreach (var page in _pages)
                new PageRenderer(pdf, page).Render();
            pdf.Save(stream, false);
        }
    }

    /// <summary>Lays out one page descriptor over as many PDF pages as its content needs.</summary>
    internal class PageRenderer(PdfDocument pdf, PageDescriptor page)
    {
        private const string FontFamily = "DejaVu Sans";
        private XGraphics? _graphics;
        private int _pageNumber;

        public void Render()
        {
            var area = NewPage();
            if (page.ContentBox.Child is TableDescriptor table)
                RenderTable(table, area);
            else
                DrawBox(page.ContentBox, area, Measure(page.ContentBox, area.Width));
            _graphics!.Dispose();
        }

        // Starts a page with its colour, header and footer; returns the area left for the content.
        private XRect NewPage()
        {
            _graphics?.Dispose();
            var pdfPage = pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
            pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
            _graphics = XGraphics.FromPdfPage(pdfPage);
            _pageNumber++;
            _graphics.DrawRectangle(new XSolidBrush(Color(page.Background)), 0, 0, page.PageSize.Width, page.PageSize.Height);
            var margin = page.MarginPoints;
            var width = page.PageSize.Width - 2 * margin;
            var headerHeight = Measure(page.HeaderBox, width);
            var footerHeight = Measure(page.FooterBox, width);
            DrawBox(page.HeaderBox, new XRect(margin, margin, width, headerHeight), headerHeight);
            DrawBox(page.FooterBox, new XRect(margin, page.PageSize.Height - margin - footerHeight, width, footerHeight), footerHeight);
            return new XRect(margin, margin + headerHeight, width, page.PageSize.Height - 2 * margin - headerHeight - footerHeight);
        }

        private void RenderTable(TableDescriptor table, XRect area)
        {
            var box = page.ContentBox;
            var columns = table.Definition.Columns;
            var left = area.X + box.Left;
            var width = area.Width - box.Left - box.Right;
            var widths = columns.Select(c => width * c / columns.Sum()).ToList();
            var rows = table.BodyCells.Cells.Chunk(columns.Count).ToList();
            var header = table.HeaderCells.Cells.ToArray();
            var top = area.Y + box.Top;
            var bottom = area.Bottom - box.Bottom;
            var y = header.Length > 0 ? DrawRow(header, widths, left, top) : top;
            foreach (var row in rows)
            {
                if (y + RowHeight(row, widths) > bottom && y > top + (header.Length > 0 ? RowHeight(header, widths) : 0))
                {
                    area = NewPage();
                    top = area.Y + box.Top;
                    bottom = area.Bottom - box.Bottom;
                    y = header.Length > 0 ? DrawRow(header, widths, left, top) : top;
                }
                y = DrawRow(row, widths, left, y);
            }
        }

        private double RowHeight(Container[] cells, List<double> widths) => cells.Select((cell, i) => Measure(cell, widths[i])).DefaultIfEmpty(0).Max();

        private double DrawRow(Container[] cells, List<double> widths, double left, double y)
        {
            var height = RowHeight(cells, widths);
            for (var i = 0; i < cells.Length; i++)
            {
                DrawBox(cells[i], new XRect(left, y, widths[i], height), height);
                left += widths[i];
            }
            return y + height;
        }

        private static XColor Color(string hex) => XColor.FromArgb(unchecked((int)0xFF000000) | Convert.ToInt32(hex.TrimStart('#'), 16));

        private XFont Font(TextSpanDescriptor text) =>
            new(FontFamily, text.Style.Size ?? page.DefaultStyle.Size ?? 12, text.Style.Bold ?? page.DefaultStyle.Bold ?? false ? XFontStyle.Bold : XFontStyle.Regular);

        // Breaks the text into lines that fit the width, at spaces where it can, else anywhere.
        private List<string> Lines(TextSpanDescriptor text, double width)
        {
            var font = Font(text);
            var lines = new List<string>();
            var current = "";
            foreach (var ch in string.Concat(text.Parts.Select(part => part(_pageNumber))))
            {
                if (current.Length > 0 && _graphics!.MeasureString(current + ch, font).Width > width)
                {
                    var cut = ch != ' ' && current.LastIndexOf(' ') > 0 ? current.LastIndexOf(' ') : current.Length;
                    lines.Add(current[..cut].TrimEnd());
                    current = current[cut..].TrimStart();
                }
                current += ch;
            }
            lines.Add(current);
            return lines;
        }

        private double Measure(Container box, double width)
        {
            var inner = box.Top + box.Bottom;
            return box.Child is TextSpanDescriptor text
                ? inner + Lines(text, width - box.Left - box.Right).Count * Font(text).GetHeight()
                : inner;
        }

        private void DrawBox(Container box, XRect rect, double height)
        {
            if (box.BorderWidth > 0)
                _graphics!.DrawRectangle(new XPen(Color(box.BorderColor), box.BorderWidth), rect.X, rect.Y, rect.Width, height);
            if (box.Child is not TextSpanDescriptor text)
                return;
            var font = Font(text);
            var inner = new XRect(rect.X + box.Left, rect.Y + box.Top, rect.Width - box.Left - box.Right, height - box.Top - box.Bottom);
            var lines = Lines(text, inner.Width);
            var lineHeight = font.GetHeight();
            var y = box.Vertical == XLineAlignment.Center ? inner.Y + (inner.Height - lines.Count * lineHeight) / 2 : inner.Y;
            var brush = new XSolidBrush(Color(text.Style.Color ?? page.DefaultStyle.Color ?? "#000000"));
            var format = new XStringFormat { Alignment = box.Horizontal, LineAlignment = XLineAlignment.Near };
            foreach (var line in lines)
            {
                _graphics!.DrawString(line, font, brush, new XRect(inner.X, y, inner.Width, lineHeight), format);
                y += lineHeight;
            }
        }
    }
}
