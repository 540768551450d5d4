using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace ExcelExportLib
{
    /// <summary>
    /// A SpreadsheetML workbook holding its worksheets. It declares the namespaces the ss:
    /// attributes of the styles, worksheets, rows and cells need, and writes every style in the
    /// process-wide ExcelCellStyle registry.
    /// </summary>
    [XmlRoot("Workbook", Namespace = ExcelWorkbook.SpreadsheetNamespace)]
    public class ExcelWorkbook : IXmlSerializable
    {
        public const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        public List<ExcelTable> tables = new List<ExcelTable>();

        /// <summary>
        /// Writes the XML declaration and the Workbook element to the stream, which is left open.
        /// </summary>
        public void Save(Stream stream)
        {
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteStartElement("Workbook", SpreadsheetNamespace);
            writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNamespace);
            this.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
        }

        public void Save(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                this.Save(fs);
            }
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
            writer.WriteStartElement("Styles");
            foreach (ExcelCellStyle style in ExcelCellStyle.styles.Values)
            {
                writer.WriteStartElement("Style");
                style.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            foreach (ExcelTable table in this.tables)
            {
                writer.WriteStartElement("Worksheet");
                table.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
