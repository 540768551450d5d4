using System;

namespace ExcelExportLib
{
    /// <summary>
    /// Position of a cell in a worksheet as (row index, cell index), both one-based.
    /// </summary>
    public class ExcelCellPosition
    {
        public int row;
        public int column;

        public ExcelCellPosition(int row, int column)
        {
            this.row = row;
            this.column = column;
        }
    }
}
