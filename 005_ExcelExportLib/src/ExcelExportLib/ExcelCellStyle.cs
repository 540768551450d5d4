/*
 * Describes named cell styles and writes each one as the body of an Excel XML Style element. A
 * static registry keyed by name holds every style made through AddCellStyle, and a second static
 * map links cell kinds to style names. The static constructor fills both with Default, Date,
 * DateTime and Time before any lookup, and ExcelCell reads the map when it has no explicit style.
 * Both maps are shared across the whole process. Each optional setting is nullable, and WriteXml
 * writes an element or attribute only for settings that are set.
 */
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Drawing;

namespace ExcelExportLib
{
    /// <summary>
    /// One border line of a style; the parameterless constructor leaves every part null.
    /// </summary>
    public class ExcelCellStyleBorder
    {
        private eBorderPosition? _BorderPosition;
        public eBorderPosition? BorderPosition
        {
            get { return _BorderPosition; }
            set { _BorderPosition = value; }
        }
        private eBorderStyle? _BorderStyle;
        public eBorderStyle? BorderStyle
        {
            get { return _BorderStyle; }
            set { _BorderStyle = value; }
        }
        private eBorderWeight? _BorderWeight;
        public eBorderWeight? BorderWeight
        {
            get { return _BorderWeight; }
            set { _BorderWeight = value; }
        }
        private Color? _BorderColor;
        public Color? BorderColor
        {
            get { return _BorderColor; }
            set { _BorderColor = value; }
        }

        public ExcelCellStyleBorder() { }

        public ExcelCellStyleBorder(eBorderPosition bPosition, eBorderStyle bStyle, eBorderWeight bWeight, Color bColor)
        {
            _BorderPosition = bPosition;
            _BorderStyle = bStyle;
            _BorderWeight = bWeight;
            _BorderColor = bColor;
        }
    }

    [XmlRoot("Style")]
    public class ExcelCellStyle:IXmlSerializable
    {
        /// <summary>
        /// Written as ss:ID; a cell refers to the style by this value through its cellStyle.
        /// </summary>
        public readonly string name;
        /// <summary>
        /// Written as ss:Name when set; the static setup sets it only on Default.
        /// </summary>
        public string excelStyleName;
        public eVerticalAlignment? vertical;
        public eHorizontalAlignment? horizontal;
        public bool? wrapText;
        public string numberFormat;
        public Color? BacgroundColor;
        /// <summary>
        /// Not nullable; None means no Pattern attribute is written.
        /// </summary>
        public eBackgroundPattern BackgroundPattern = eBackgroundPattern.None;
        public Color? BackgroundPatternColor;
        public Color? fontColor;
        public bool? fontBold;
        public bool? fontUnderline;
        public bool? fontItalic;
        public string fontName;
        public int? charset;

        /// <summary>
        /// Another style's name, written as ss:Parent; it is not checked against the registry.
        /// </summary>
        public string parent_style;

        /// <summary>
        /// Shared registry; adding a style under an existing name replaces the earlier entry.
        /// </summary>
        public static Dictionary<string, ExcelCellStyle> styles = new Dictionary<string, ExcelCellStyle>();
        /// <summary>
        /// Maps a cell kind to a style name; a kind missing here gives its cells no default style.
        /// </summary>
        public static Dictionary<eCellType, string> styleAssociation = new Dictionary<eCellType, string>();

        /// <summary>
        /// Holds one border per position; a second border at the same position replaces the first.
        /// </summary>
        public Dictionary<eBorderPosition, ExcelCellStyleBorder> borders = new Dictionary<eBorderPosition, ExcelCellStyleBorder>();

        public ExcelCellStyle() { }

        /// <summary>
        /// Runs before any static member is used, so the three date associations exist before the
        /// first GetStyleForCellType call.
        /// </summary>
        static ExcelCellStyle()
        {
            ExcelCellStyle Default = AddCellStyle("Default");
            Default.excelStyleName = "Normal";
            Default.vertical = eVerticalAlignment.Bottom;
            Default.horizontal = eHorizontalAlignment.Justify;
            Default.wrapText = false;
            Default.fontName = "Arial";
            Default.charset = 204;

            AddCellStyle("Date").numberFormat = "dd/mm/yy;@";
            styleAssociation[eCellType.Date] = "Date";

            AddCellStyle("DateTime").numberFormat = "dd/mm/yy\\ h:mm;@";
            styleAssociation[eCellType.DateTime] = "DateTime";

            AddCellStyle("Time").numberFormat = "h:mm;@";
            styleAssociation[eCellType.Time] = "Time";
        }

        public ExcelCellStyle(string name)
        {
            this.name = name;
        }

        public ExcelCellStyle(string name, string parent_style_name)
        {
            this.name = name;
            this.parent_style = parent_style_name;
        }

        /// <summary>
        /// Creates, registers and returns the style. Callers set fields on the returned object,
        /// which is the same object the registry keeps.
        /// </summary>
        public static ExcelCellStyle AddCellStyle(string style_name)
        {
            ExcelCellStyle ecs = new ExcelCellStyle(style_name);
            styles[style_name] = ecs;
            return ecs;
        }

        public static ExcelCellStyle AddCellStyle(string style_name, string parent_style_name)
        {
            ExcelCellStyle ecs = new ExcelCellStyle(style_name, parent_style_name);
            styles[style_name] = ecs;
            return ecs;
        }

        /// <summary>
        /// Replaces any border already at bPosition and returns the new one for further changes.
        /// </summary>
        public ExcelCellStyleBorder AddBorder(eBorderPosition bPosition, eBorderStyle bStyle, eBorderWeight bWeight, Color bColor)
        {
            ExcelCellStyleBorder res = new ExcelCellStyleBorder(bPosition, bStyle, bWeight, bColor);
            this.borders[bPosition] = res;
            return res;
        }

        /// <summary>
        /// Null when the kind has no association, which makes ExcelCell write no StyleID.
        /// </summary>
        public static string GetStyleForCellType(eCellType ect)
        {
            string s = "";
            if (styleAssociation.TryGetValue(ect, out s))
            {
                return s;
            }
            else
            {
                return null;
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

        /// <summary>
        /// Writes all attributes first, because XmlWriter accepts attributes only before child
        /// content. It then writes Alignment, Borders, Interior, NumberFormat and Font, in that
        /// order, each only when one of its settings is set.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("ss", "ID", null, this.name);
            if (this.parent_style != null)
            {
                writer.WriteAttributeString("ss", "Parent", null, this.parent_style);
            }

            if (excelStyleName != null)
            {
                writer.WriteAttributeString("ss", "Name", null, excelStyleName);
            }

            // Alignment is written if any one of the three settings is set, and it carries only
            // the ones that are.
            if (vertical != null || horizontal != null || wrapText != null)
            {
                writer.WriteStartElement("Alignment");

                if (vertical != null)
                {
                    writer.WriteAttributeString("ss", "Vertical", null, ((eVerticalAlignment)this.vertical).ToString());
                }
                if (horizontal != null)
                {
                    writer.WriteAttributeString("ss", "Horizontal", null, ((eHorizontalAlignment)this.horizontal).ToString());
                }
                if (wrapText != null)
                {
                    writer.WriteAttributeString("ss", "WrapText", null, ((bool)this.wrapText).ToIntString());
                }

                writer.WriteEndElement();
            }

            if (this.borders.Count > 0)
            {

                writer.WriteStartElement("Borders");

                foreach (ExcelCellStyleBorder b in this.borders.Values)
                {
                    writer.WriteStartElement("Border");

                    writer.WriteAttributeString("ss", "Position", null, b.BorderPosition.ToString());
                    if (b.BorderStyle != eBorderStyle.None || b.BorderStyle == null)
                    {
                        writer.WriteAttributeString("ss", "LineStyle", null, b.BorderStyle.ToString());
                    }
                    // Weight is written as the enum's number: Hairline 0, Thin 1, Medium 2, Thick
                    // 3.
                    writer.WriteAttributeString("ss", "Weight", null, Convert.ToByte(b.BorderWeight).ToString());
                    if (b.BorderColor != null)
                    {
                        // Colors are written in HTML notation by ColorTranslator.ToHtml.
                        writer.WriteAttributeString("ss", "Color", null, ColorTranslator.ToHtml((Color)b.BorderColor));
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            // Interior depends on BacgroundColor alone; without it, BackgroundPattern and
            // BackgroundPatternColor are not written.
            if (BacgroundColor != null)
            {
                writer.WriteStartElement("Interior");
                writer.WriteAttributeString("ss", "Color", null, ColorTranslator.ToHtml((Color)this.BacgroundColor));
                if (this.BackgroundPattern != eBackgroundPattern.None)
                {
                    writer.WriteAttributeString("ss", "Pattern", null, this.BackgroundPattern.ToString());
                }
                if (this.BackgroundPatternColor != null)
                {
                    writer.WriteAttributeString("ss", "PatternColor", null, ColorTranslator.ToHtml((Color)this.BackgroundPatternColor));
                }
                writer.WriteEndElement();
            }

            if (numberFormat != null)
            {
                writer.WriteStartElement("NumberFormat");
                writer.WriteAttributeString("ss", "Format", null, numberFormat);
                writer.WriteEndElement();
            }


            // Font is written if any font setting is set; the Default style sets fontName and
            // charset.
            if (fontColor != null || fontBold != null || fontItalic != null || fontUnderline != null || charset != null || fontName != null)
            {
                writer.WriteStartElement("Font");
                if (fontName != null)
                {
                    writer.WriteAttributeString("ss", "FontName", null, fontName);
                }

                if (charset != null)
                {
                    writer.WriteAttributeString("ss", "CharSet", null, charset.Value.ToString());
                }

                if (fontBold != null)
                {
                    writer.WriteAttributeString("ss", "Bold", null, ((bool)fontBold).ToIntString());
                }
                if (fontItalic != null)
                {
                    writer.WriteAttributeString("ss", "Italic", null, ((bool)this.fontItalic).ToIntString());
                }
                if (fontUnderline != null)
                {
                    writer.WriteAttributeString("ss", "Underline", null, ((bool)this.fontUnderline).ToIntString());
                }
                if (fontColor != null)
                {
                    writer.WriteAttributeString("ss", "Color", null, ColorTranslator.ToHtml((Color)this.fontColor));
                }
                writer.WriteEndElement();
            }

        }

        #endregion
    }
}
