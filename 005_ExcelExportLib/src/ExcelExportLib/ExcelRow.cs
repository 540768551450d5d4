/*
 * Builds one worksheet row from cells and writes the contents of a Row element. A running counter
 * gives each appended cell the next column, and SkipCell leaves gaps by moving that counter
 * forward. The explicit-index AddCell places a cell at a chosen column and moves the counter past
 * it. Adding a cell links it back to this row, and the cell's GetPosition relies on that link.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace ExcelExportLib
{
    [XmlRoot("Row")]
    public class ExcelRow : IXmlSerializable
    {
        /// <summary>
        /// 1-based row index; the table replaces it when the row is added.
        /// </summary>
        public int index = 1;

        /// <summary>
        /// Highest column index handed out or skipped so far; the next appended cell gets one more.
        /// </summary>
        private int lastCellIndex = 0;

        private List<ExcelCell> cells = new List<ExcelCell>();

        public ExcelRow()
        {
            this.index = 1;
        }

        public ExcelCell AddCell(ExcelCell ec)
        {
            // A cell can belong to only one row, because adding it overwrites its index and
            // parent.
            if (ec.parent_row != null)
            {
                throw new ArgumentException("Same cell object already added in some row. Create new cell object!");
            }
            // Example: after two cells and one SkipCell(), the counter is 3, so this cell gets
            // index 4.
            this.lastCellIndex++;
            ec.index = this.lastCellIndex;
            ec.parent_row = this;
            this.cells.Add(ec);
            return ec;
        }

        public ExcelCell AddCell(eDateType edt, DateTime date)
        {
            ExcelCell ec = new ExcelCell(edt, date);
            this.AddCell(ec);
            ec.parent_row = this;
            return ec;
        }

        public ExcelCell AddCell(long num)
        {
            ExcelCell ec = new ExcelCell(num);
            this.AddCell(ec);
            ec.parent_row = this;
            return ec;
        }

        public ExcelCell AddCell(double num)
        {
            ExcelCell ec = new ExcelCell(num);
            this.AddCell(ec);
            ec.parent_row = this;
            return ec;
        }

        public ExcelCell AddCell(decimal num)
        {
            ExcelCell ec = new ExcelCell(num);
            this.AddCell(ec);
            ec.parent_row = this;
            return ec;
        }

        public ExcelCell AddCell(string s)
        {
            ExcelCell ec = new ExcelCell(s);
            this.AddCell(ec);
            ec.parent_row = this;
            return ec;
        }

        public ExcelCell AddCell(double v, bool percent)
        {
            ExcelCell ec = new ExcelCell(v, percent);
            this.AddCell(ec);
            ec.parent_row = this;
            return ec;
        }

        /// <summary>
        /// Throws if the column is taken. Otherwise the counter rises to cindex when cindex is
        /// higher, so after AddCell(10, c) the next appended cell gets 11. A lower cindex leaves
        /// the counter as it is, so later appends still go past every column used.
        /// </summary>
        public ExcelCell AddCell(int cindex, ExcelCell ec)
        {
            if (this.CheckCellIndex(cindex))
            {
                throw new SystemException("Cell with index " + cindex + " already exists!");
            }
            else
            {
                if (this.lastCellIndex < cindex) this.lastCellIndex = cindex;
                ec.index = cindex;
                this.cells.Add(ec);
                ec.parent_row = this;
                return ec;
            }
        }

        /// <summary>
        /// Scans the cells one by one.
        /// </summary>
        public bool CheckCellIndex(int index)
        {
            foreach (ExcelCell ec in this.cells)
            {
                if (ec.index == index) return true;
            }
            return false;
        }

        public void SkipCell()
        {
            this.lastCellIndex++;
        }
        /// <summary>
        /// n is added as given; a skip of 3 after column 2 makes the next appended cell column 6.
        /// </summary>
        public void SkipCell(int n)
        {
            this.lastCellIndex += n;
        }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Cells are written in index order, whatever order they were added in, and each
            // carries its own Index so gaps are kept.
            writer.WriteAttributeString("ss", "Index", null, index.ToString());
            foreach (ExcelCell ec in this.cells.OrderBy(c => c.index))
            {
                writer.WriteStartElement("Cell");
                ec.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
