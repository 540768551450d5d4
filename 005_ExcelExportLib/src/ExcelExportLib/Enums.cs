/*
 * Enumerations for cell kinds, borders, alignment and background fill. WriteXml methods write most
 * of them by member name, so renaming a member changes the output text. eBorderWeight is backed by
 * byte and written as its number, so its member order sets the weights 0 to 3. eDateType only
 * chooses which eCellType a date cell gets.
 */
using System;

namespace ExcelExportLib
{
    public enum eDateType
    {
        Date,
        DateTime,
        Time
    }

    public enum eCellType
    {
        Date,
        DateTime,
        Time,
        String,
        Number,
        Percent
    }

    public enum eBorderPosition
    {
        Left,
        Top,
        Right,
        Bottom,
        None
    }

    public enum eBorderStyle
    {
        None,
        Continuous,
        Dash,
        Dot,
        DashDot,
        DashDotDot
    }

    public enum eBorderWeight : byte
    {
        Hairline,
        Thin,
        Medium,
        Thick
    }

    public enum eVerticalAlignment
    {
        Automatic,
        Bottom,
        Top,
        Center,
        Justify,
        Distributed,
        JustifyDistributed
    }

    public enum eHorizontalAlignment
    {
        Automatic,
        Right,
        Left,
        Center,
        Fill,
        Justify,
        CenterAcrossSelection,
        Distributed,
        JustifyDistributed
    }

    public enum eBackgroundPattern
    {
        None,
        Solid,
        Gray75,
        Gray50,
        Gray25,
        Gray125,
        Gray0625,
        HorzStripe,
        VertStripe,
        ReverseDiagStripe,
        DiagStripe,
        DiagCross,
        ThickDiagCross,
        ThinHorzStripe,
        ThinVertStripe,
        ThinReverseDiagStripe,
        ThinDiagStripe,
        ThinHorzCross,
        ThinDiagCross
    }
}
