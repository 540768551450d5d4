/*
 * Drives the spreadsheet export end to end. Most tests build tables, rows and cells in memory,
 * save a workbook to a temporary file and read it back as XML to check styles, sparse row and cell
 * indices, data types and formatting. The rest check that taken indices and cells reused across
 * rows are rejected. Every saved file is deleted in a finally block.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ExcelExportLib;
using Xunit;

namespace ExcelExportLib.Tests
{
    public class WorkbookTests
    {
        static readonly XNamespace ss = ExcelWorkbook.SpreadsheetNamespace;

        /// <summary>
        /// The lookup is in the workbook's namespace, and the cast gives null for an absent
        /// attribute, which the Null assertion on an unstyled cell relies on.
        /// </summary>
        static string Attr(XElement e, string name)
        {
            return (string)e.Attribute(ss + name);
        }

        [Fact]
        public void WritesWorkbookWithStylesRowsAndCells()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Fixes the culture so number text such as 12.5 can be compared literally; the finally
            // block restores it so later code on this thread is unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            string path = Path.GetTempFileName();
            try
            {
                ExcelCellStyle header = ExcelCellStyle.AddCellStyle("Header", "Default");
                header.fontBold = true;
                header.fontColor = Color.White;
                // The components 0x1F, 0x4E and 0x79 are expected back as the hex string #1F4E79
                // in the Interior element.
                header.BacgroundColor = Color.FromArgb(0x1F, 0x4E, 0x79);
                header.BackgroundPattern = eBackgroundPattern.Solid;
                // The Thick weight is expected to be written as Weight 3.
                header.AddBorder(eBorderPosition.Bottom, eBorderStyle.Continuous, eBorderWeight.Thick, Color.Black);

                ExcelTable table = new ExcelTable("Feeds");
                table.AddColumn(false, 120);
                ExcelRow head = table.AddRow();
                head.AddCell("Title").cellStyle = "Header";
                // SkipCell leaves a gap that produces no Cell element, so the next cell is written
                // with Index 3.
                head.SkipCell();
                head.AddCell("Read");
                // SkipRow uses up index 2, so the next row gets 3; together with the rows placed
                // below, the expected indices are 1, 3, 5, 6 and 7.
                table.SkipRow();
                ExcelRow row = table.AddRow();
                row.AddCell("Mono & co");
                row.AddCell(42L);
                // The true flag marks a percentage, so 12.5 is expected as the String text 12.5%,
                // not as a Number.
                row.AddCell(12.5, true);
                // A date cell gets the built-in Date style, which is saved with a NumberFormat,
                // and its value is written in ISO form.
                row.AddCell(eDateType.Date, new DateTime(2024, 1, 2, 14, 5, 0));
                table.AddRow(5).AddCell(2, new ExcelCell(1.5));
                // Row 5 already exists, so the placed cell joins that row instead of creating a
                // new one, leaving row 5 with cells at columns 2 and 4.
                ExcelCell placed = table.AddRow(new ExcelCellPosition(5, 4), new ExcelCell("x"));
                table.AddRow(new ExcelCellPosition(6, 1), new ExcelCell("y"));
                // A plain AddRow after explicit indices continues after the highest row, 6, and so
                // gets 7.
                table.AddRow().AddCell("last");

                Assert.Equal(5, placed.GetPosition().row);
                Assert.Equal(4, placed.GetPosition().column);

                ExcelWorkbook workbook = new ExcelWorkbook();
                workbook.tables.Add(table);
                workbook.Save(path);

                XDocument doc = XDocument.Load(path);
                Assert.Equal(ss + "Workbook", doc.Root.Name);

                XElement style = doc.Root.Element(ss + "Styles").Elements(ss + "Style").Single(s => Attr(s, "ID") == "Header");
                Assert.Equal("Default", Attr(style, "Parent"));
                Assert.Equal("1", Attr(style.Element(ss + "Font"), "Bold"));
                Assert.Equal("#1F4E79", Attr(style.Element(ss + "Interior"), "Color"));
                Assert.Equal("Solid", Attr(style.Element(ss + "Interior"), "Pattern"));
                XElement border = style.Element(ss + "Borders").Element(ss + "Border");
                Assert.Equal("Bottom", Attr(border, "Position"));
                Assert.Equal("3", Attr(border, "Weight"));
                Assert.Contains(doc.Root.Element(ss + "Styles").Elements(ss + "Style"), s => Attr(s, "ID") == "Date" && s.Element(ss + "NumberFormat") != null);

                XElement sheet = doc.Root.Element(ss + "Worksheet");
                Assert.Equal("Feeds", Attr(sheet, "Name"));
                Assert.Equal("120", Attr(sheet.Element(ss + "Table").Element(ss + "Column"), "Width"));
                XElement[] rows = sheet.Element(ss + "Table").Elements(ss + "Row").ToArray();
                Assert.Equal(new[] { "1", "3", "5", "6", "7" }, rows.Select(r => Attr(r, "Index")));

                XElement[] cells = rows[0].Elements(ss + "Cell").ToArray();
                Assert.Equal(new[] { "1", "3" }, cells.Select(c => Attr(c, "Index")));
                Assert.Equal("Header", Attr(cells[0], "StyleID"));
                Assert.Null(Attr(cells[1], "StyleID"));

                cells = rows[1].Elements(ss + "Cell").ToArray();
                Assert.Equal(new[] { "String", "Number", "String", "DateTime" }, cells.Select(c => Attr(c.Element(ss + "Data"), "Type")));
                // The ampersand is escaped on save and comes back unescaped through XDocument.
                Assert.Equal(new[] { "Mono & co", "42", "12.5%", "2024-01-02T14:05:00" }, cells.Select(c => c.Element(ss + "Data").Value));
                Assert.Equal("Date", Attr(cells[3], "StyleID"));

                cells = rows[2].Elements(ss + "Cell").ToArray();
                Assert.Equal(new[] { "2", "4" }, cells.Select(c => Attr(c, "Index")));
                Assert.Equal(new[] { "1.5", "x" }, cells.Select(c => c.Element(ss + "Data").Value));
                Assert.Equal("y", rows[3].Element(ss + "Cell").Element(ss + "Data").Value);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        /// <summary>
        /// Row 1 is added after row 3, and cell 1 after cell 2, yet both come out ascending, so
        /// output is sorted by index rather than by insertion order.
        /// </summary>
        [Fact]
        public void RowsAndCellsAreWrittenInIndexOrder()
        {
            string path = Path.GetTempFileName();
            try
            {
                ExcelTable table = new ExcelTable();
                table.AddRow(3).AddCell(2, new ExcelCell("b"));
                table.AddRow(1);
                table.GetRowAtIndex(3).AddCell(1, new ExcelCell("a"));
                ExcelWorkbook workbook = new ExcelWorkbook();
                workbook.tables.Add(table);
                workbook.Save(path);

                XElement[] rows = XDocument.Load(path).Root.Element(ss + "Worksheet").Element(ss + "Table").Elements(ss + "Row").ToArray();
                Assert.Equal(new[] { "1", "3" }, rows.Select(r => Attr(r, "Index")));
                Assert.Equal(new[] { "1", "2" }, rows[1].Elements(ss + "Cell").Select(c => Attr(c, "Index")));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TakenRowIndexThrows()
        {
            ExcelTable table = new ExcelTable();
            table.AddRow();
            table.AddRow(3);
            // The implicit first row holds index 1 and the explicit one holds 3. Assert.Throws
            // matches SystemException exactly, and the final check shows the failed calls added
            // nothing.
            Assert.Throws<SystemException>(() => table.AddRow(1));
            Assert.Throws<SystemException>(() => table.AddRow(3, new ExcelRow()));
            Assert.Equal(new[] { 1, 3 }, table.rows.Select(r => r.index));
        }

        [Fact]
        public void TakenCellIndexThrows()
        {
            ExcelTable table = new ExcelTable();
            ExcelRow row = table.AddRow();
            row.AddCell("a");
            row.AddCell(3, new ExcelCell("c"));
            Assert.Throws<SystemException>(() => row.AddCell(1, new ExcelCell("b")));
            // Position (1, 3) means row 1, column 3, which the cell c already holds.
            Assert.Throws<SystemException>(() => table.AddRow(new ExcelCellPosition(1, 3), new ExcelCell("d")));
            // Appending continues after the highest cell index, 3, so e lands at 4.
            Assert.Equal(4, row.AddCell("e").index);
        }

        [Fact]
        public void CellInAnotherRowOrInNoneThrows()
        {
            ExcelCell cell = new ExcelCell("a");
            // A cell in no row has no position, and Assert.Throws requires the thrown type to be
            // exactly Exception.
            Assert.Throws<Exception>(() => cell.GetPosition());
            new ExcelRow().AddCell(cell);
            // Once a cell belongs to one row, adding it to another throws.
            Assert.Throws<ArgumentException>(() => new ExcelRow().AddCell(cell));
        }
    }
}
