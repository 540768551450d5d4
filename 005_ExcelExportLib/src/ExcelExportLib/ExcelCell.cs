/*
 * Represents one worksheet cell. The constructors turn dates and numbers into text and record a
 * cell kind, and WriteXml later turns that kind into the written data type, style and value. A
 * cell gets its column index and owning row only when a row adds it, and GetPosition depends on
 * that link. Without an explicit style, the style name comes from the cell kind through the shared
 * map in ExcelCellStyle, so date cells pick up date number formats.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Globalization;

namespace ExcelExportLib
{
    [XmlRoot("Cell")]
    public class ExcelCell:IXmlSerializable
    {

        /// <summary>
        /// Value as written; for numbers it is culture-formatted ToString text, which WriteXml
        /// normalizes.
        /// </summary>
        public string text;

        public eCellType type;

        /// <summary>
        /// 1-based column index; the row overwrites it when the cell is added.
        /// </summary>
        public int index = 1;

        private string _cellStyle;

        /// <summary>
        /// Returns the explicit style name if set, else the one registered for the cell's kind. The
        /// static setup registers none for String, Number or Percent, so those give null and no
        /// StyleID is written.
        /// </summary>
        public string cellStyle
        {
            get
            {
                if (_cellStyle == null)
                {
                    return ExcelCellStyle.GetStyleForCellType(this.type);
                }
                else
                {
                    return _cellStyle;
                }
            }
            set
            {
                _cellStyle = value;
            }
        }

        /// <summary>
        /// Set when a row adds the cell; while it is non-null, ExcelRow.AddCell(ExcelCell) refuses
        /// the cell.
        /// </summary>
        internal ExcelRow parent_row;

        public ExcelCell() { }

        /// <summary>
        /// Every date kind stores the full date-and-time text; only the style's number format
        /// decides whether the date, the time or both show.
        /// </summary>
        public ExcelCell(eDateType edt, DateTime date) 
        {
            this.text = date.GetExcelDate();
            switch (edt)
            {
                case eDateType.Date:
                    this.type = eCellType.Date;
                    break;
                case eDateType.DateTime:
                    this.type = eCellType.DateTime;
                    break;
                case eDateType.Time:
                    this.type = eCellType.Time;
                    break;
            }
        }

        public ExcelCell(long num)
        {
            this.text = num.ToString();
            this.type = eCellType.Number;
        }

        public ExcelCell(double num)
        {
            this.text = num.ToString();
            this.type = eCellType.Number;
        }

        public ExcelCell(decimal num)
        {
            this.text = num.ToString();
            this.type = eCellType.Number;
        }

        /// <summary>
        /// At write time a percent cell gets '%' appended to its text, so 12.5 is written as
        /// "12.5%", not 0.125.
        /// </summary>
        public ExcelCell(double num, bool percent)
        {
            if (percent)
            {
                this.text = num.ToString();
                this.type = eCellType.Percent;
            }
            else 
            {
                this.text = num.ToString();
                this.type = eCellType.Number;
            }
        }

        public ExcelCell(string s) 
        {
            this.text = s;
            this.type = eCellType.String;
        }

        /// <summary>
        /// Throws until a row has added the cell, because the row number comes from the owning row.
        /// </summary>
        public ExcelCellPosition GetPosition()
        {
            if (this.parent_row == null)
            {
                throw new Exception("This cell is not addded to row therefore no cell position exists!");
            }
            else 
            {
                return new ExcelCellPosition(parent_row.index, this.index);
            }
        }
        
        /// <summary>
        /// Read from the current culture when the cell is constructed, the same culture the
        /// constructor's ToString used for the number text.
        /// </summary>
        string DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        string GroupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;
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
            // Index is always written, so cells after skipped columns land in the right column.
            writer.WriteAttributeString("ss", "Index", null, index.ToString());
            if (this.cellStyle != null)
            {
                writer.WriteAttributeString("ss", "StyleID", null, this.cellStyle);
            }
            // Percent is written as String so the '%' suffix is kept as text; all three date kinds
            // share the DateTime data type.
            string typeToWrite = this.type.ToString();
            switch (this.type)
            {
                case eCellType.Percent:
                    typeToWrite = "String";
                    break;
                case eCellType.Date:
                    typeToWrite = "DateTime";
                    break;
                case eCellType.DateTime:
                    typeToWrite = "DateTime";
                    break;
                case eCellType.Time:
                    typeToWrite = "DateTime";
                    break;
                default:
                    break;
            }
            writer.WriteStartElement("Data");
            writer.WriteAttributeString("ss", "Type", null, typeToWrite);
            switch (this.type)
            {
                case eCellType.Percent:
                    writer.WriteString(this.text + "%");
                    break;
                case eCellType.Number:
                    // Removes group separators and makes the decimal point '.': under a culture
                    // with '.' grouping and ',' decimals, "1.234,5" becomes "1234.5".
                    writer.WriteString(text.Replace(GroupSeparator, string.Empty).Replace(DecimalSeparator, "."));
                    break;
                default:
                    writer.WriteString(text);
                    break;
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
