/*
 * Collects the rows and column settings of one worksheet and writes the Worksheet element's name
 * and its Table body. Rows get indices the same way cells do in ExcelRow. A counter serves
 * appended rows and SkipRow leaves gaps. The explicit-index overloads reject indices already taken
 * and raise the counter. The position-based AddRow finds or creates the target row and passes the
 * cell to that row's explicit-index AddCell.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace ExcelExportLib
{
    /// <summary>
    /// A worksheet holding its columns and rows. Rows are written sorted by index, whatever the
    /// order they were added in.
    /// </summary>
    [XmlRoot("Worksheet")]
    public class ExcelTable : IXmlSerializable
    {

        /// <summary>
        /// Highest row index assigned or skipped so far; the next appended row gets one more.
        /// </summary>
        private int lastRowIndex = 0;
        public readonly string tableName;
        public List<ExcelRow> rows = new List<ExcelRow>();
        public List<ExcelColumn> columns = new List<ExcelColumn>();

        public ExcelTable(string name)
        {
            this.tableName = name;
        }

        public ExcelTable()
        {
            this.tableName = "Table 1";
        }

        /// <summary>
        /// Appends with the next index, overwriting any index the row had. There is no duplicate
        /// check: the counter stays at or above every index this class assigns.
        /// </summary>
        public void AddRow(ExcelRow erow)
        {
            this.lastRowIndex++;
            erow.index = this.lastRowIndex;
            this.rows.Add(erow);
        }

        public ExcelRow AddRow() 
        {
            ExcelRow res = new ExcelRow();
            this.AddRow(res);
            return res;
        }

        /// <summary>
        /// Throws if the index is taken. For example, AddRow(5) on a table whose counter is 2 moves
        /// the counter to 5, so the next AddRow() gives 6.
        /// </summary>
        public ExcelRow AddRow(int index)
        {
            if (this.CheckRowIndex(index))
            {
                throw new SystemException("Row with index " + index + " already exists!");
            }
            else
            {
                if (this.lastRowIndex < index) this.lastRowIndex = index;
                ExcelRow res = new ExcelRow();
                res.index = index;
                this.rows.Add(res);
                return res;
            }
        }

        /// <summary>
        /// Creates the row at position.row when it is missing. Then, like ExcelRow.AddCell(int,
        /// ExcelCell), it throws if that column is taken. Returns the cell, not the row.
        /// </summary>
        public ExcelCell AddRow(ExcelCellPosition position, ExcelCell cell)
        {
            ExcelRow row = this.GetRowAtIndex(position.row);
            if (row == null)
            {
                row = this.AddRow(position.row);
            }
            return row.AddCell(position.column, cell);
        }

        /// <summary>
        /// Same as AddRow(int), but keeps the caller's row object and sets its index.
        /// </summary>
        public void AddRow(int index, ExcelRow erow)
        {
            if (this.CheckRowIndex(index))
            {
                throw new SystemException("Row with index " + index + " already exists!");
            }
            else
            {
                if (this.lastRowIndex < index) this.lastRowIndex = index;
                erow.index = index;
                this.rows.Add(erow);
            }
        }

        public bool CheckRowIndex(int index)
        {
            foreach (ExcelRow row in this.rows)
            {
                if (row.index == index) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first row with that index, or null; each call scans the rows one by one.
        /// </summary>
        public ExcelRow GetRowAtIndex(int index)
        {
            foreach (ExcelRow row in this.rows)
            {
                if (row.index == index) return row;
            }
            return null;
        }

        public void SkipRow() 
        {
            this.lastRowIndex++;
        }
        public void SkipRow(int n)
        {
            this.lastRowIndex += n;
        }

        /// <summary>
        /// Columns carry no index and are written in the order they are added.
        /// </summary>
        public void AddColumn(bool autofit, int width)
        {
            this.columns.Add(new ExcelColumn(autofit, width));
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

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ss", "Name", null, this.tableName);
            // Column elements are written first inside Table, then the rows.
            writer.WriteStartElement("Table");

            foreach (ExcelColumn ex in this.columns)
            {
                writer.WriteStartElement("Column");
                ex.WriteXml(writer);
                writer.WriteEndElement();
            }

            foreach (ExcelRow row in this.rows.OrderBy(r => r.index))
            {
                writer.WriteStartElement("Row");
                row.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }


        #endregion
    }

    /// <summary>
    /// Width and autofit setting for one column, written as AutoFitWidth 1 or 0 and as Width.
    /// </summary>
    [XmlRoot("Column")]
    public class ExcelColumn : IXmlSerializable
    {
        public bool autoFit = true;
        public int width = 20;

        public ExcelColumn() { }

        public ExcelColumn(bool autofit, int width) 
        {
            this.autoFit = autofit;
            this.width = width;
        }

        #region IXmlSerializable Members
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ss", "AutoFitWidth", null, this.autoFit.ToIntString());
            writer.WriteAttributeString("ss", "Width", null, this.width.ToString());
        }

        #endregion
    }

}
