// Stand-in for Office Web Components 11 (Microsoft.Office.Interop.Owc11), the spreadsheet this program fills,
// reads and prints. OWC is a Windows ActiveX control that can't be had here; this is a working sheet kept in
// memory: cell values, formulas (their results computed by NPOI's evaluator), text and number format, font, fill,
// borders, alignment, merges, row heights and column widths, used range, inserting and deleting rows and columns,
// Export to an HTML file and HTMLURL loading such a file, or a plain HTML table, back. Only the members the program
// calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Owc11
{
    public enum XlRangeValueType { xlRangeValueDefault = 10 }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10, xlInsideVertical = 11, xlInsideHorizontal = 12 }
    public enum XlHAlign { xlHAlignGeneral = 1, xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }
    public enum XlVAlign { xlVAlignTop = -4160, xlVAlignCenter = -4108, xlVAlignBottom = -4107 }
    public enum SheetExportActionEnum { ssExportActionNone = 0 }
    public enum SheetExportFormat { ssExportXMLSpreadsheet = 0, ssExportHTML = 1 }

    /// <summary>What one cell holds.</summary>
    public class CellData
    {
        public object Value;
        public string Formula;
        public string NumberFormat = "General";
        public string FontName = "宋体";
        public double FontSize = 9;
        public bool Bold, Italic, Underline, Locked = true;
        public int FontColor = 0, FillColor = 0xFFFFFF;
        public int HAlign = (int)XlHAlign.xlHAlignGeneral, VAlign = (int)XlVAlign.xlVAlignBottom;
        public readonly int[] BorderStyle = new int[4];   // left, top, bottom, right: XlLineStyle, 0 = none
        public readonly int[] BorderWeight = { 2, 2, 2, 2 };
        public readonly int[] BorderColor = new int[4];
    }

    public class Worksheet
    {
        internal int version;             // bumped on every change of values or formulas
        private int evaluatedVersion = -1;
        private HSSFWorkbook workbook;
        private IFormulaEvaluator evaluator;
        internal readonly SortedDictionary<long, CellData> cells = new SortedDictionary<long, CellData>();
        internal readonly List<int[]> merges = new List<int[]>();          // r1, c1, r2, c2
        internal readonly Dictionary<int, double> rowHeights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> colWidths = new Dictionary<int, double>();
        public const double DefaultRowHeight = 13.5, DefaultColumnWidth = 54;
        public Worksheet() { Name = "Sheet1"; }
        public string Name { get; set; }

        internal static long Key(int row, int col) { return ((long)row << 20) | (uint)col; }
        internal CellData Get(int row, int col)
        {
            CellData c;
            return cells.TryGetValue(Key(row, col), out c) ? c : null;
        }
        internal CellData Make(int row, int col)
        {
            CellData c = Get(row, col);
            if (c == null) cells[Key(row, col)] = c = new CellData();
            return c;
        }

        /// <summary>The result of the formula at row, col, from NPOI's evaluator over a copy of this sheet.</summary>
        internal object Evaluate(int row, int col)
        {
            if (evaluatedVersion != version)
            {
                workbook = new HSSFWorkbook();
                ISheet sh = workbook.CreateSheet(Name);
                foreach (KeyValuePair<long, CellData> kv in cells)
                {
                    int r = (int)(kv.Key >> 20), c = (int)(kv.Key & 0xFFFFF);
                    // Cells past row 65536 or column 256 are left out of the copy that NPOI
                    // evaluates, so a formula here reads them as blank, unlike OWC, whose formulas
                    // see every cell of the sheet. A formula NPOI cannot parse gives "#NAME?" in
                    // this stub.
                    if (r > 65536 || c > 256) continue;
                    ICell x = (sh.GetRow(r - 1) ?? sh.CreateRow(r - 1)).CreateCell(c - 1);
                    object v = kv.Value.Value;
                    try
                    {
                        if (kv.Value.Formula != null) x.SetCellFormula(kv.Value.Formula.Substring(1));
                        else if (v is string) x.SetCellValue((string)v);
                        else if (v is bool) x.SetCellValue((bool)v);
                        else if (v is DateTime) x.SetCellValue((DateTime)v);
                        else if (v != null) x.SetCellValue(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                    }
                    catch (Exception) { x.SetCellErrorValue(FormulaError.NAME.Code); }
                }
                evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
                evaluatedVersion = version;
            }
            IRow rw = workbook.GetSheetAt(0).GetRow(row - 1);
            ICell cell = rw == null ? null : rw.GetCell(col - 1);
            if (cell == null) return null;
            if (cell.CellType == CellType.Error) return "#NAME?";
            try
            {
                CellValue cv = evaluator.Evaluate(cell);
                switch (cv.CellType)
                {
                    case CellType.Numeric: return cv.NumberValue;
                    case CellType.String: return cv.StringValue;
                    case CellType.Boolean: return cv.BooleanValue;
                    case CellType.Error: return FormulaError.ForInt(cv.ErrorValue).String;
                    default: return null;
                }
            }
            catch (Exception) { return "#VALUE!"; }
        }

        public Range get_Range(object cell1, object cell2)
        {
            int[] a = ParseArea(Convert.ToString(cell1));
            int[] b = cell2 == null || cell2 == Type.Missing ? a : ParseArea(Convert.ToString(cell2));
            return new Range(this, Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[2], b[2]), Math.Max(a[3], b[3]));
        }
        public Range get_Range(object cell1) { return get_Range(cell1, null); }

        /// <summary>The cells from A1 to the last one that holds anything, as OWC's UsedRange.</summary>
        public Range UsedRange
        {
            get
            {
                int r2 = 1, c2 = 1;
                foreach (long k in cells.Keys)
                {
                    r2 = Math.Max(r2, (int)(k >> 20));
                    c2 = Math.Max(c2, (int)(k & 0xFFFFF));
                }
                foreach (int[] m in merges) { r2 = Math.Max(r2, m[2]); c2 = Math.Max(c2, m[3]); }
                return new Range(this, 1, 1, r2, c2);
            }
        }
        public Range Cells { get { return new Range(this, 1, 1, Range.MaxRows, Range.MaxColumns); } }

        /// <summary>"A1", "$B$2", "A1:C3" (or a whole column "B:B" / row "3:3") as r1, c1, r2, c2.</summary>
        public static int[] ParseArea(string text)
        {
            string[] parts = text.Replace("$", "").Trim().Split(':');
            int[] a = ParseCell(parts[0]), b = ParseCell(parts[parts.Length - 1]);
            if (a[0] == 0) { a[0] = 1; b[0] = Range.MaxRows; }
            if (a[1] == 0) { a[1] = 1; b[1] = Range.MaxColumns; }
            return new[] { Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[0], b[0]), Math.Max(a[1], b[1]) };
        }
        static int[] ParseCell(string s)
        {
            int i = 0, col = 0, row = 0;
            s = s.Trim().ToUpperInvariant();
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z') col = col * 26 + (s[i++] - 'A' + 1);
            string digits = s.Substring(i);
            if ((col == 0 && digits == "") || (digits != "" && !int.TryParse(digits, out row)) || row < 0)
                throw new ArgumentException("bad cell reference: " + s);
            return new[] { row, col };
        }
        public static string ColumnName(int col)
        {
            string s = "";
            for (; col > 0; col = (col - 1) / 26) s = (char)('A' + (col - 1) % 26) + s;
            return s;
        }

        internal double RowHeight(int r) { double h; return rowHeights.TryGetValue(r, out h) ? h : DefaultRowHeight; }
        internal double ColumnWidth(int c) { double w; return colWidths.TryGetValue(c, out w) ? w : DefaultColumnWidth; }

        internal int[] MergeAt(int row, int col)
        {
            foreach (int[] m in merges)
                if (row >= m[0] && row <= m[2] && col >= m[1] && col <= m[3]) return m;
            return null;
        }

        /// <summary>Moves cells at and after row (or column) `at` by `count`; a negative count deletes.</summary>
        internal void Shift(bool rows, int at, int count)
        {
            version++;
            List<KeyValuePair<long, CellData>> all = new List<KeyValuePair<long, CellData>>(cells);
            cells.Clear();
            foreach (KeyValuePair<long, CellData> kv in all)
            {
                int r = (int)(kv.Key >> 20), c = (int)(kv.Key & 0xFFFFF);
                int p = rows ? r : c;
                if (p >= at)
                {
                    if (count < 0 && p < at - count) continue;
                    p += count;
                }
                cells[rows ? Key(p, c) : Key(r, p)] = kv.Value;
            }
            for (int i = merges.Count - 1; i >= 0; i--)
            {
                int[] m = merges[i];
                int lo = rows ? 0 : 1, hi = rows ? 2 : 3;
                if (count < 0 && m[lo] >= at && m[hi] < at - count) { merges.RemoveAt(i); continue; }
                if (m[lo] >= at) m[lo] = Math.Max(at, m[lo] + count);
                if (m[hi] >= at) m[hi] = Math.Max(at, m[hi] + count);
            }
        }
    }

    public class Border
    {
        private readonly Range range;
        private readonly int side;     // 0 left, 1 top, 2 bottom, 3 right; -1 all four
        internal Border(Range range, int side) { this.range = range; this.side = side; }
        public object LineStyle { get { return First(c => c.BorderStyle); } set { Set(c => c.BorderStyle, Convert.ToInt32(value)); } }
        public object Weight { get { return First(c => c.BorderWeight); } set { Set(c => c.BorderWeight, Convert.ToInt32(value)); } }
        public object Color { get { return First(c => c.BorderColor); } set { Set(c => c.BorderColor, Convert.ToInt32(value)); } }
        object First(Func<CellData, int[]> f)
        {
            CellData c = range.Sheet.Get(range.Row, range.Column) ?? new CellData();
            return f(c)[Math.Max(side, 0)];
        }
        void Set(Func<CellData, int[]> f, int v)
        {
            for (int r = range.Row; r <= range.LastRow; r++)
                for (int c = range.Column; c <= range.LastColumn; c++)
                {
                    int[] a = f(range.Sheet.Make(r, c));
                    if (side < 0) { a[0] = a[1] = a[2] = a[3] = v; continue; }
                    if (side < 4) { a[side] = v; continue; }
                    // inside lines: vertical between columns (right side), horizontal between rows (bottom side)
                    if (side == 4 && c < range.LastColumn) a[3] = v;
                    if (side == 5 && r < range.LastRow) a[2] = v;
                }
        }
    }

    public class Borders
    {
        private readonly Range range;
        internal Borders(Range range) { this.range = range; }
        public Border this[XlBordersIndex index]
        {
            get
            {
                switch (index)
                {
                    case XlBordersIndex.xlEdgeLeft: return new Border(range, 0);
                    case XlBordersIndex.xlEdgeTop: return new Border(range, 1);
                    case XlBordersIndex.xlEdgeBottom: return new Border(range, 2);
                    case XlBordersIndex.xlEdgeRight: return new Border(range, 3);
                    case XlBordersIndex.xlInsideVertical: return new Border(range, 4);
                    default: return new Border(range, 5);
                }
            }
        }
        public object LineStyle { get { return new Border(range, -1).LineStyle; } set { new Border(range, -1).LineStyle = value; } }
    }

    public class RangeFont
    {
        private readonly Range range;
        internal RangeFont(Range range) { this.range = range; }
        CellData First { get { return range.Sheet.Get(range.Row, range.Column) ?? new CellData(); } }
        public object Name { get { return First.FontName; } set { range.Each(c => c.FontName = Convert.ToString(value)); } }
        public object Size { get { return First.FontSize; } set { range.Each(c => c.FontSize = Convert.ToDouble(value)); } }
        public object Bold { get { return First.Bold; } set { range.Each(c => c.Bold = Convert.ToBoolean(value)); } }
        public object Italic { get { return First.Italic; } set { range.Each(c => c.Italic = Convert.ToBoolean(value)); } }
        public object Underline { get { return First.Underline; } set { range.Each(c => c.Underline = Convert.ToBoolean(value)); } }
        public object Color { get { return First.FontColor; } set { range.Each(c => c.FontColor = Convert.ToInt32(value)); } }
        /// <summary>
        /// Only one of two fixed values comes back here, chosen by whether the colour is 0, unlike
        /// OWC, which gives the palette index of the actual font colour.
        /// </summary>
        public object ColorIndex { get { return First.FontColor == 0 ? 1 : -4105; } }
    }

    public class Interior
    {
        private readonly Range range;
        internal Interior(Range range) { this.range = range; }
        public object Color
        {
            get { CellData c = range.Sheet.Get(range.Row, range.Column); return c == null ? 0xFFFFFF : c.FillColor; }
            set { range.Each(c => c.FillColor = Convert.ToInt32(value)); }
        }
        /// <summary>
        /// As with the font, only one of two fixed values comes back here, chosen by whether the
        /// fill is white, unlike OWC, which gives the palette index of the fill.
        /// </summary>
        public object ColorIndex { get { return Convert.ToInt32(Color) == 0xFFFFFF ? -4142 : 0; } }
    }

    /// <summary>A block of cells r1..r2, c1..c2 (1-based) of one sheet.</summary>
    public class Range : IEnumerable
    {
        public const int MaxRows = 262144, MaxColumns = 702;
        internal readonly Worksheet Sheet;
        internal Range(Worksheet sheet, int r1, int c1, int r2, int c2)
        {
            Sheet = sheet; Row = r1; Column = c1; LastRow = r2; LastColumn = c2;
        }
        public int Row { get; private set; }
        public int Column { get; private set; }
        internal int LastRow { get; private set; }
        internal int LastColumn { get; private set; }
        public Worksheet Worksheet { get { return Sheet; } }

        internal void Each(Action<CellData> f)
        {
            for (int r = Row; r <= LastRow; r++)
                for (int c = Column; c <= LastColumn; c++) f(Sheet.Make(r, c));
        }

        public Range Rows { get { return this; } }
        public Range Columns { get { return new Range(Sheet, Row, Column, LastRow, LastColumn) { countColumns = true }; } }
        private bool countColumns;
        /// <summary>
        /// A range counts its rows here unless it came from Columns, unlike OWC. There, as in
        /// Excel, Count on a plain range gives the number of cells, and only Rows.Count gives the
        /// rows.
        /// </summary>
        public int Count { get { return countColumns ? LastColumn - Column + 1 : LastRow - Row + 1; } }
        public Range EntireRow { get { return new Range(Sheet, Row, 1, LastRow, MaxColumns); } }
        public Range EntireColumn { get { return new Range(Sheet, 1, Column, MaxRows, LastColumn); } }
        public Range Cells { get { return this; } }

        /// <summary>A range relative to this one's top-left cell, as OWC's Range.get_Range.</summary>
        public Range get_Range(object cell1, object cell2)
        {
            Range r = Sheet.get_Range(cell1, cell2);
            return new Range(Sheet, r.Row + Row - 1, r.Column + Column - 1, r.LastRow + Row - 1, r.LastColumn + Column - 1);
        }

        public object get_Value(object type)
        {
            if (Row == LastRow && Column == LastColumn) return CellValue(Row, Column);
            object[,] a = (object[,])Array.CreateInstance(typeof(object), new[] { LastRow - Row + 1, LastColumn - Column + 1 }, new[] { 1, 1 });
            for (int r = Row; r <= LastRow; r++)
                for (int c = Column; c <= LastColumn; c++) a[r - Row + 1, c - Column + 1] = CellValue(r, c);
            return a;
        }
        public object get_Value() { return get_Value(XlRangeValueType.xlRangeValueDefault); }

        public void set_Value(object type, object value)
        {
            Array a = value as Array;
            if (a != null && a.Rank == 2)
            {
                int lr = a.GetLowerBound(0), lc = a.GetLowerBound(1);
                for (int r = Row; r <= LastRow && r - Row + lr <= a.GetUpperBound(0); r++)
                    for (int c = Column; c <= LastColumn && c - Column + lc <= a.GetUpperBound(1); c++)
                        Store(r, c, a.GetValue(r - Row + lr, c - Column + lc));
                return;
            }
            for (int r = Row; r <= LastRow; r++)
                for (int c = Column; c <= LastColumn; c++) Store(r, c, value);
        }
        public void set_Value(object value) { set_Value(XlRangeValueType.xlRangeValueDefault, value); }

        public object Value2 { get { return get_Value(); } set { set_Value(value); } }

        /// <summary>Text typed into a cell: "=..." is a formula, a leading quote keeps text, numbers become numbers.</summary>
        void Store(int r, int c, object value)
        {
            CellData d = Sheet.Make(r, c);
            Sheet.version++;
            d.Formula = null;
            string s = value as string;
            if (s != null && s.StartsWith("=") && s.Length > 1) { d.Formula = s; d.Value = null; return; }
            if (s != null && s.StartsWith("'")) { d.Value = s.Substring(1); return; }
            double n;
            if (s != null && s.Trim() != "" && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) { d.Value = n; return; }
            d.Value = value is DBNull || (s != null && s == "") ? null : value;
        }

        object CellValue(int r, int c)
        {
            CellData d = Sheet.Get(r, c);
            if (d == null) return null;
            return d.Formula != null ? Sheet.Evaluate(r, c) : d.Value;
        }

        public object Formula
        {
            get { CellData d = Sheet.Get(Row, Column); return d == null ? "" : d.Formula ?? Convert.ToString(d.Value, CultureInfo.InvariantCulture); }
            set { set_Value(value); }
        }

        public object NumberFormat
        {
            get { CellData d = Sheet.Get(Row, Column); return d == null ? "General" : d.NumberFormat; }
            set { Each(c => c.NumberFormat = Convert.ToString(value)); }
        }

        /// <summary>The cell's value as shown, in its number format.</summary>
        public object Text
        {
            get
            {
                CellData d = Sheet.Get(Row, Column);
                object v = get_Value();
                if (d == null || v == null) return "";
                if (v is double || v is int || v is decimal || v is float || v is long)
                {
                    string f = d.NumberFormat;
                    double x = Convert.ToDouble(v);
                    if (f == null || f == "General" || f == "") return x.ToString(CultureInfo.InvariantCulture);
                    // Number formats run as .NET custom format strings with the double quotes
                    // removed. Excel-style codes such as dates, text sections or colours can
                    // therefore show differently from OWC, which applies its own format codes.
                    return x.ToString(f.Replace("\"", ""), CultureInfo.InvariantCulture);
                }
                return Convert.ToString(v);
            }
        }

        // set on the cells that hold anything (Cells.Locked = false would otherwise make every cell of the sheet)
        public object Locked { get { return (Sheet.Get(Row, Column) ?? new CellData()).Locked; } set { Range used = Sheet.UsedRange; new Range(Sheet, Row, Column, Math.Min(LastRow, used.LastRow), Math.Min(LastColumn, used.LastColumn)).Each(c => c.Locked = Convert.ToBoolean(value)); } }
        public object HorizontalAlignment { get { return (Sheet.Get(Row, Column) ?? new CellData()).HAlign; } set { Each(c => c.HAlign = Convert.ToInt32(value)); } }
        public object VerticalAlignment { get { return (Sheet.Get(Row, Column) ?? new CellData()).VAlign; } set { Each(c => c.VAlign = Convert.ToInt32(value)); } }
        public RangeFont Font { get { return new RangeFont(this); } }
        public Interior Interior { get { return new Interior(this); } }
        public Borders Borders { get { return new Borders(this); } }

        public object RowHeight
        {
            get { return Sheet.RowHeight(Row); }
            set { for (int r = Row; r <= Math.Min(LastRow, Row + 65535); r++) Sheet.rowHeights[r] = Convert.ToDouble(value); }
        }
        /// <summary>Row heights follow the tallest font in each used row.</summary>
        public void AutoFit()
        {
            // Only row heights change here, even when this is reached through Columns, unlike OWC,
            // where Columns.AutoFit fits column widths to the contents. Heights also come from the
            // font size alone, not from measuring the text.
            Range used = Sheet.UsedRange;
            for (int r = Math.Max(Row, 1); r <= Math.Min(LastRow, used.LastRow); r++)
            {
                double h = Worksheet.DefaultRowHeight;
                for (int c = 1; c <= used.LastColumn; c++)
                {
                    CellData d = Sheet.Get(r, c);
                    if (d != null && d.Value != null) h = Math.Max(h, d.FontSize * 1.5);
                }
                Sheet.rowHeights[r] = h;
            }
        }

        public double Left { get { double x = 0; for (int c = 1; c < Column; c++) x += Sheet.ColumnWidth(c); return x; } }
        public double Top { get { double y = 0; for (int r = 1; r < Row; r++) y += Sheet.RowHeight(r); return y; } }
        public double Width { get { double w = 0; for (int c = Column; c <= LastColumn; c++) w += Sheet.ColumnWidth(c); return w; } }
        public double Height { get { double h = 0; for (int r = Row; r <= LastRow; r++) h += Sheet.RowHeight(r); return h; } }

        public object MergeCells { get { int[] m = Sheet.MergeAt(Row, Column); return m != null; } }
        public Range MergeArea
        {
            get
            {
                int[] m = Sheet.MergeAt(Row, Column);
                return m == null ? new Range(Sheet, Row, Column, Row, Column) : new Range(Sheet, m[0], m[1], m[2], m[3]);
            }
        }
        /// <summary>Joins the block into one merged cell; across = true merges each row on its own.</summary>
        public void Merge(object across)
        {
            if (Convert.ToBoolean(across ?? false))
                for (int r = Row; r <= LastRow; r++) new Range(Sheet, r, Column, r, LastColumn).Merge(false);
            else if (Row != LastRow || Column != LastColumn)
            {
                foreach (int[] m in Sheet.merges)
                    if (m[0] <= LastRow && m[2] >= Row && m[1] <= LastColumn && m[3] >= Column)
                        throw new InvalidOperationException("the range overlaps a merged area");
                Sheet.merges.Add(new[] { Row, Column, LastRow, LastColumn });
            }
        }

        public string get_Address(object rowAbsolute, object columnAbsolute, XlReferenceStyle style, object external, object relativeTo)
        {
            // The style, external and relativeTo arguments are ignored, so an A1 address always
            // comes back, unlike OWC, which writes R1C1 notation for xlR1C1.
            bool ra = Convert.ToBoolean(rowAbsolute ?? true), ca = Convert.ToBoolean(columnAbsolute ?? true);
            Func<int, int, string> a = (r, c) => (ca ? "$" : "") + Worksheet.ColumnName(c) + (ra ? "$" : "") + r;
            // one cell gives its own address, also inside a merged area (the area is MergeArea's)
            return Row == LastRow && Column == LastColumn ? a(Row, Column) : a(Row, Column) + ":" + a(LastRow, LastColumn);
        }

        public object Delete(object shift)
        {
            // The shift argument is ignored, unlike OWC, where it chooses whether cells move up or
            // left. A range as wide as the sheet deletes whole rows; any other range deletes whole
            // columns, not just the cells of the range.
            if (Column == 1 && LastColumn == MaxColumns) Sheet.Shift(true, Row, -(LastRow - Row + 1));
            else Sheet.Shift(false, Column, -(LastColumn - Column + 1));
            return true;
        }
        public object Insert(object shift)
        {
            // The shift argument is ignored, unlike OWC, where it chooses whether cells move down
            // or right. A range as wide as the sheet inserts whole rows; any other range inserts
            // whole columns, not just cells beside the range.
            if (Column == 1 && LastColumn == MaxColumns) Sheet.Shift(true, Row, LastRow - Row + 1);
            else Sheet.Shift(false, Column, LastColumn - Column + 1);
            return true;
        }
        public object Insert(ref object shift) { return Insert(shift); }

        /// <summary>Single cells, row by row, as OWC enumerates a range.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int r = Row; r <= LastRow; r++)
                for (int c = Column; c <= LastColumn; c++) yield return new Range(Sheet, r, c, r, c);
        }
    }

    /// <summary>A spreadsheet holding one active sheet.</summary>
    public class SpreadsheetClass
    {
        public SpreadsheetClass() { ActiveSheet = new Worksheet(); }
        public Worksheet ActiveSheet { get; set; }
        /// <summary>
        /// ScreenUpdating and the two Display flags are only stored in this stub, unlike OWC, where
        /// they hold back repainting and hide the sheet tabs or column headings.
        /// </summary>
        public bool ScreenUpdating { get; set; }
        public bool DisplayWorkbookTabs { get; set; }
        public bool DisplayColumnHeadings { get; set; }
        public Range get_Range(object cell1, object cell2) { return ActiveSheet.get_Range(cell1, cell2); }

        /// <summary>Setting it loads a sheet that Export wrote, or a plain HTML table (a path, or a file: URL).</summary>
        public string HTMLURL
        {
            get { return htmlUrl; }
            // Only a local file path or a file: URL can be read here, unlike OWC, which can also
            // load a page from an http address. The file is always read as UTF-8.
            set { htmlUrl = value; ActiveSheet = SheetFile.Read(File.ReadAllText(Regex.Replace(value, "^file:/*", "/").Replace('\\', '/'), Encoding.UTF8)); }
        }
        private string htmlUrl = "";

        /// <summary>Writes the active sheet to a file as an HTML table that HTMLURL reads back.</summary>
        public void Export(string fileName, SheetExportActionEnum action, SheetExportFormat format)
        {
            // The action and format arguments are ignored, and this stub's own HTML table is
            // always written, unlike OWC. There, ssExportXMLSpreadsheet writes XML Spreadsheet
            // markup and ssExportHTML writes OWC's own HTML.
            File.WriteAllText(fileName, SheetFile.Write(ActiveSheet), Encoding.UTF8);
        }
    }

    /// <summary>The exported file: one HTML table, a td for each cell, with what the cell holds in data- attributes.</summary>
    internal static class SheetFile
    {
        static string A(string s) { return System.Net.WebUtility.HtmlEncode(s ?? ""); }

        public static string Write(Worksheet sheet)
        {
            StringBuilder b = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table data-sheet=\"" + A(sheet.Name) + "\">\n");
            foreach (KeyValuePair<int, double> w in sheet.colWidths)
                b.AppendFormat(CultureInfo.InvariantCulture, "<col data-col=\"{0}\" width=\"{1}\">\n", w.Key, w.Value);
            int row = 0;
            foreach (KeyValuePair<long, CellData> kv in sheet.cells)
            {
                int r = (int)(kv.Key >> 20), c = (int)(kv.Key & 0xFFFFF);
                CellData d = kv.Value;
                if (r != row)
                {
                    b.Append(row == 0 ? "" : "</tr>\n");
                    double h;
                    b.AppendFormat(CultureInfo.InvariantCulture, "<tr data-row=\"{0}\"{1}>", r, sheet.rowHeights.TryGetValue(r, out h) ? string.Format(CultureInfo.InvariantCulture, " height=\"{0}\"", h) : "");
                    row = r;
                }
                int[] m = sheet.MergeAt(r, c);
                // a formula cell's text is its computed value, as a page shows it; the formula stays beside it
                object v = d.Formula != null ? sheet.Evaluate(r, c) : d.Value;
                string type = v is string ? "s" : v is bool ? "b" : v == null ? "" : "n";
                b.AppendFormat(CultureInfo.InvariantCulture,
                    "<td data-cell=\"{0}\" data-type=\"{1}\" data-formula=\"{2}\" data-format=\"{3}\" data-font=\"{4}|{5}|{6}|{7}|{8}|{9}\" data-fill=\"{10}\" data-align=\"{11}|{12}\" data-border=\"{13}|{14}|{15}\" data-locked=\"{16}\" data-merge=\"{17}\">{18}</td>",
                    Worksheet.ColumnName(c) + r, type, A(d.Formula), A(d.NumberFormat), A(d.FontName), d.FontSize, d.Bold ? 1 : 0, d.Italic ? 1 : 0, d.Underline ? 1 : 0, d.FontColor,
                    d.FillColor, d.HAlign, d.VAlign, string.Join(",", d.BorderStyle), string.Join(",", d.BorderWeight), string.Join(",", d.BorderColor), d.Locked ? 1 : 0,
                    m != null && m[0] == r && m[1] == c ? Worksheet.ColumnName(m[3]) + m[2] : "",
                    A(v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture)));
            }
            b.Append(row == 0 ? "" : "</tr>\n").Append("</table></body></html>\n");
            return b.ToString();
        }

        public static Worksheet Read(string html)
        {
            if (html.IndexOf("data-cell=", StringComparison.Ordinal) == -1) return ReadTable(html);
            Worksheet sheet = new Worksheet();
            Match t = Regex.Match(html, "<table data-sheet=\"([^\"]*)\"");
            if (t.Success) sheet.Name = System.Net.WebUtility.HtmlDecode(t.Groups[1].Value);
            foreach (Match m in Regex.Matches(html, "<col data-col=\"(\\d+)\" width=\"([^\"]+)\">"))
                sheet.colWidths[int.Parse(m.Groups[1].Value)] = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            foreach (Match m in Regex.Matches(html, "<tr data-row=\"(\\d+)\" height=\"([^\"]+)\">"))
                sheet.rowHeights[int.Parse(m.Groups[1].Value)] = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            foreach (Match m in Regex.Matches(html, "<td((?: data-[a-z]+=\"[^\"]*\")+)>([^<]*)</td>"))
            {
                Dictionary<string, string> a = new Dictionary<string, string>();
                foreach (Match p in Regex.Matches(m.Groups[1].Value, "data-([a-z]+)=\"([^\"]*)\""))
                    a[p.Groups[1].Value] = System.Net.WebUtility.HtmlDecode(p.Groups[2].Value);
                int[] at = Worksheet.ParseArea(a["cell"]);
                CellData d = sheet.Make(at[0], at[1]);
                string text = System.Net.WebUtility.HtmlDecode(m.Groups[2].Value);
                d.Value = a["type"] == "s" ? text : a["type"] == "b" ? (object)bool.Parse(text) : a["type"] == "n" ? (object)double.Parse(text, CultureInfo.InvariantCulture) : null;
                d.Formula = a["formula"] == "" ? null : a["formula"];
                d.NumberFormat = a["format"];
                string[] f = a["font"].Split('|');
                d.FontName = f[0]; d.FontSize = double.Parse(f[1], CultureInfo.InvariantCulture);
                d.Bold = f[2] == "1"; d.Italic = f[3] == "1"; d.Underline = f[4] == "1"; d.FontColor = int.Parse(f[5]);
                d.FillColor = int.Parse(a["fill"]);
                string[] al = a["align"].Split('|');
                d.HAlign = int.Parse(al[0]); d.VAlign = int.Parse(al[1]);
                string[] bd = a["border"].Split('|');
                for (int k = 0; k < 3; k++)
                {
                    string[] v = bd[k].Split(',');
                    int[] to = k == 0 ? d.BorderStyle : k == 1 ? d.BorderWeight : d.BorderColor;
                    for (int j = 0; j < 4; j++) to[j] = int.Parse(v[j]);
                }
                d.Locked = a["locked"] == "1";
                if (a["merge"] != "")
                {
                    int[] end = Worksheet.ParseArea(a["merge"]);
                    sheet.merges.Add(new[] { at[0], at[1], end[0], end[1] });
                }
            }
            sheet.version++;
            return sheet;
        }

        /// <summary>
        /// A plain HTML table, as OWC's own HTML export or a spreadsheet's "save as web page" writes it: the text of
        /// each td/th (a number when it reads as one), colspan/rowspan as merged cells, and column widths where a col
        /// or a one-column cell gives them (width:..pt, or width=.. in pixels).
        /// </summary>
        static Worksheet ReadTable(string html)
        {
            const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            Worksheet sheet = new Worksheet();
            Match table = Regex.Match(html, @"<table\b.*?(</table>|$)", I);
            Func<string, string, int> span = (attrs, name) => { Match m = Regex.Match(attrs, @"\b" + name + @"\s*=\s*[""']?(\d+)", I); return m.Success ? Math.Max(1, int.Parse(m.Groups[1].Value)) : 1; };
            Func<string, double> width = attrs =>
            {
                Match pt = Regex.Match(attrs, @"\bwidth\s*:\s*([\d.]+)\s*pt", I), px = Regex.Match(attrs, @"\bwidth\s*=\s*[""']?([\d.]+)(?![\d.]*%)", I);
                return pt.Success ? double.Parse(pt.Groups[1].Value, CultureInfo.InvariantCulture) : px.Success ? double.Parse(px.Groups[1].Value, CultureInfo.InvariantCulture) * 0.75 : 0;
            };
            int col = 1;
            foreach (Match m in Regex.Matches(table.Value, @"<col\b([^>]*)>", I))
                for (int n = span(m.Groups[1].Value, "span"); n > 0; n--, col++)
                    if (width(m.Groups[1].Value) > 0) sheet.colWidths[col] = width(m.Groups[1].Value);
            HashSet<long> taken = new HashSet<long>();
            int r = 0;
            foreach (Match tr in Regex.Matches(table.Value, @"<tr\b[^>]*>(.*?)(?=<tr\b|</table>|$)", I))
            {
                r++;
                int c = 1;
                foreach (Match td in Regex.Matches(tr.Groups[1].Value, @"<t[dh]\b([^>]*)>(.*?)(?=</t[dh]>|<t[dh]\b|</tr>|$)", I))
                {
                    while (taken.Contains(Worksheet.Key(r, c))) c++;
                    int cs = span(td.Groups[1].Value, "colspan"), rs = span(td.Groups[1].Value, "rowspan");
                    for (int i = r; i < r + rs; i++)
                        for (int j = c; j < c + cs; j++) taken.Add(Worksheet.Key(i, j));
                    string text = Regex.Replace(Regex.Replace(td.Groups[2].Value, @"<br\s*/?>", "\u0002", I), @"<[^>]*>|\s+", m => m.Value[0] == '<' ? "" : " ");
                    text = System.Net.WebUtility.HtmlDecode(text).Replace('\u00a0', ' ').Replace(" \u0002", "\u0002").Replace("\u0002 ", "\u0002").Replace('\u0002', '\n').Trim();
                    double number;
                    if (text != "")
                        sheet.Make(r, c).Value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : text;
                    if (cs > 1 || rs > 1) sheet.merges.Add(new[] { r, c, r + rs - 1, c + cs - 1 });
                    if (cs == 1 && width(td.Groups[1].Value) > 0) sheet.colWidths[c] = width(td.Groups[1].Value);
                    c += cs;
                }
            }
            sheet.version++;
            return sheet;
        }
    }
}

namespace AxMicrosoft.Office.Interop.Owc11
{
    using Microsoft.Office.Interop.Owc11;

    /// <summary>The spreadsheet control on a form: a WinForms control holding one sheet set.</summary>
    public class AxSpreadsheet : System.Windows.Forms.Control
    {
        private readonly SpreadsheetClass sheets = new SpreadsheetClass();
        public Worksheet ActiveSheet { get { return sheets.ActiveSheet; } }
        public bool ScreenUpdating { get { return sheets.ScreenUpdating; } set { sheets.ScreenUpdating = value; } }
        public bool DisplayColumnHeadings { get { return sheets.DisplayColumnHeadings; } set { sheets.DisplayColumnHeadings = value; } }
        public string HTMLURL { get { return sheets.HTMLURL; } set { sheets.HTMLURL = value; } }
        public Range get_Range(object cell1, object cell2) { return sheets.get_Range(cell1, cell2); }
        public void Export(string fileName, SheetExportActionEnum action, SheetExportFormat format) { sheets.Export(fileName, action, format); }

        /// <summary>Paints the sheet plainly: each cell's text on a grid, with column widths, row heights and merged cells.</summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Only cell text on a light grid is drawn here, in one fixed 9-point font. This is
            // unlike the OWC control, which also draws each cell's font, fill, borders and
            // alignment, as well as row and column headings.
            Worksheet sheet = ActiveSheet;
            Range used = sheet.UsedRange;
            e.Graphics.Clear(System.Drawing.Color.White);
            using (System.Drawing.Font font = new System.Drawing.Font(Font.FontFamily, 9))
            using (System.Drawing.StringFormat format = new System.Drawing.StringFormat { LineAlignment = System.Drawing.StringAlignment.Center, Trimming = System.Drawing.StringTrimming.Character })
                for (int r = 1; r <= used.Count; r++)
                    for (int c = 1; c <= used.Columns.Count; c++)
                    {
                        int[] m = sheet.MergeAt(r, c);
                        if (m != null && (m[0] != r || m[1] != c)) continue;
                        Range cell = m == null ? sheet.get_Range(Worksheet.ColumnName(c) + r, null) : sheet.get_Range(Worksheet.ColumnName(c) + r, Worksheet.ColumnName(m[3]) + m[2]);
                        System.Drawing.RectangleF box = new System.Drawing.RectangleF((float)cell.Left * 4 / 3, (float)cell.Top * 4 / 3, (float)cell.Width * 4 / 3, (float)cell.Height * 4 / 3);
                        e.Graphics.DrawRectangle(System.Drawing.Pens.LightGray, box.X, box.Y, box.Width, box.Height);
                        e.Graphics.DrawString(Convert.ToString(sheet.get_Range(Worksheet.ColumnName(c) + r, null).Text), font, System.Drawing.Brushes.Black, box, format);
                    }
        }
    }
}
