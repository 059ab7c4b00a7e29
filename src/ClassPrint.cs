/*
 * Turns the used range of an Office Web Components worksheet into printed pages drawn with
 * System.Drawing.Printing. A capture step walks every cell, converts its position from points to
 * pixels, and records its rectangle, text, font, alignment, colors and up to four border segments.
 * These go either into two database tables or into six static hashtables, split into body (0),
 * header (1) and footer (2) by two cell ranges read from the settings table. A ClassPrint instance
 * then loads page settings, scales the captured data in place and measures the header and footer
 * heights. Each PrintPage event prints a vertical window of body rows, repeats the header, pins
 * the footer to the page foot, and asks for another page while body items lie below the window. In
 * every method, whether m_tbcell is null decides if data comes from SQL or from the static
 * hashtables.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Collections;
using System.Data.OleDb;
using Microsoft.Office.Interop.Owc11;
using System.Drawing;

namespace VELRETRO
{
    /// <summary>
    /// Holds one print job: the PrintDocument, the page settings read for one table number and
    /// type, the scale and margins applied to the captured data, and the moving body window kept
    /// between PrintPage events.
    /// </summary>
    public class ClassPrint
    {
        /// <summary>
        /// In-memory record of one captured cell, or of one merged area, used when no cell table
        /// name is set. The constructor assigns the rectangle as right, top, left, bottom, in that
        /// argument order.
        /// </summary>
        public class print_Cell
        {
            /// <summary>
            /// Address of the cell, or of the whole merge area when the cell is merged; it is the
            /// hashtable key.
            /// </summary>
            public string cell;
            /// <summary>
            /// Right edge in pixels, which RefreshSize later multiplies by the scale factor; t, l
            /// and b are the top, left and bottom edges on the same scale.
            /// </summary>
            public float r;
            public float t;
            public float l;
            public float b;
            public string celltext;
            public string fname;
            public int fsize;
            /// <summary>
            /// Font flags, 1 when set and 0 otherwise; PrintEachCell tests only for 1.
            /// </summary>
            public int fb;
            public int fu;
            public int fi;
            /// <summary>
            /// Alignment codes: 0 near, 1 center, 2 far. va is vertical and ha is horizontal.
            /// </summary>
            public int va;
            public int ha;

            /// <summary>
            /// 0 for body, 1 for cells in the first stored range, 2 for cells in the second; it
            /// picks which hashtable holds the record and how PrintEachCell shifts it.
            /// </summary>
            public int celltype;

            /// <summary>
            /// Excel-style color integers for the text and the background, turned into Color by
            /// Global.ColorFromExecel only when drawn.
            /// </summary>
            public int tclr;
            public int bcr;
            public print_Cell(string _cell, float _r, float _t, float _l, float _b, string _celltext, string _fname
                , int _fsize, int _fb, int _fu, int _fi, int _va, int _ha, int _celltype, int _tclr, int _bcr)
            {
                cell = _cell;
                r = _r; t = _t; l = _l; b = _b;
                celltext = _celltext;
                fname = _fname;
                fsize = _fsize;
                fb = _fb; fu = _fu; fi = _fi; va = _va; ha = _ha;
                celltype = _celltype;
                tclr = _tclr;
                bcr = _bcr;
            }
        }
        
        /// <summary>
        /// In-memory record of one border edge: a segment from (l, t) to (r, b), so a horizontal
        /// edge has t equal to b and a vertical edge has l equal to r.
        /// </summary>
        public class print_Line
        {
            /// <summary>
            /// Key made of the owning cell's address followed by the edge index 0 to 3.
            /// </summary>
            public string line;
            public float r;
            public float t;
            public float l;
            public float b;
            /// <summary>
            /// Border weight from the sheet; PrintEachLine draws with a pen two thirds as wide.
            /// </summary>
            public float w;
            /// <summary>
            /// Copied from the owning cell's type, so borders split into body, header and footer
            /// the same way as cells.
            /// </summary>
            public int linetype;
            public int clr;
            public int linestyle;
            public print_Line(string _line,float _r, float _t, float _l, float _b, float _w, int _linetype, int _clr, int _linestyle)
            {
                line = _line;
                r = _r; t = _t; l = _l; b = _b; w = _w;                
                linetype = _linetype;
                clr = _clr;
                linestyle = _linestyle;
            }
        }

        /// <summary>
        /// The document whose PrintPage and BeginPrint events do all the drawing; both the preview
        /// and the print dialog are handed this same object.
        /// </summary>
        private PrintDocument prntDoc;
        private PrintPreviewDialog prnPD;

        /// <summary>
        /// Used for the page settings and, in table mode, for every query on the cell and line
        /// tables.
        /// </summary>
        private OleDbConnection m_conn;

        /// <summary>
        /// Names of the captured cell and line tables; null selects the static hashtables instead,
        /// and every drawing and sizing method tests this field.
        /// </summary>
        private string m_tbcell;
        private string m_tbline;
        /// <summary>
        /// Settings table: the capture reads its qsdy and endcell columns, and GetPageSet reads its
        /// columns 2 to 11 by position.
        /// </summary>
        private string m_tbpageset;
        private string m_strbgno;
        private string m_strbgtype;
        //刷新策略
        private int m_iAutoMargin;
        /// <summary>
        /// Page margins. The same values set the PrintDocument margins and are also added to every
        /// drawn coordinate.
        /// </summary>
        private int m_iLeft;
        private int m_iRight;
        private int m_iTop;
        private int m_iBottom;
        /// <summary>
        /// Scale mode: 0 keeps m_fDYBL as stored, 1 fits both width and height, 2 fits the width, 3
        /// fits the height.
        /// </summary>
        private int m_iDYFS;
        /// <summary>
        /// The value -1 means no settings row set a page size; GetPageSet then fills in all
        /// defaults.
        /// </summary>
        private int m_iDefaultPageSize = -1;
        /// <summary>
        /// A value of 1 selects landscape; any other value selects portrait.
        /// </summary>
        private int m_iDefaultPageOrient;
        /// <summary>
        /// Scale in percent, so 100 leaves the captured sizes unchanged; RefreshSize may replace
        /// it.
        /// </summary>
        private double m_fDYBL;
        private String m_strQSDY;

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal; for example
        /// it's becomes it''s. A null value is returned as is.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Shows the print settings form for one table number and type modally and returns how it
        /// was closed.
        /// </summary>
        public static DialogResult PrintPageSet(
            string _dataTBName, string _tbNo, string _tbName, string _tbType, OleDbConnection _conn)
        { frm_PrintConfig determ = new frm_PrintConfig(_dataTBName, _tbNo, _tbName, _tbType, _conn); return determ.ShowDialog(); }
        /// <summary>
        /// Table-mode capture. It creates the cell and line tables under the given names, so those
        /// names must not exist yet, then writes one cell row and up to four line rows for each
        /// cell of the used range.
        /// </summary>
        public static void CreatePrintCellInfo(Worksheet m_wk, string _dataTBName, string _tbNo, string _tbType, string tbcell, string tbline, OleDbConnection _conn)
        {
            string strSql;
            // Column order here must match both the insert below and the column ordinals read by
            // PrintEachCell (1 r, 2 t, 3 l, 4 b, 5 text, and so on). The key on cell allows one
            // row per address.
            strSql = " create table " + tbcell + " ( "
                + "cell varchar(50),r float,t float,l float,b float,celltext varchar(255),fname varchar(255)"
                + ",fsize int,fb int,fu int,fi int,va int,ha int,celltype int,"
                + "tclr int,bclr int,"
                + "primary key (cell))";
            Global.ExecuteSQL(strSql, _conn);
            // Column order must match the ordinals read by PrintEachLine: 1 r, 2 t, 3 l, 4 b, 5 w,
            // 7 clr, 8 lineStyle.
            strSql = " create table " + tbline + " ( "
              + "line varchar(50),r float,t float,l float,b float,w float,linetype int,clr int,lineStyle int )";
            Global.ExecuteSQL(strSql, _conn);

            // Reads the two range strings that mark header cells (qsdy) and footer cells (endcell)
            // for this table number and type.
            strSql = " select qsdy,endcell from " + _dataTBName + " where no='" + EscapeSql(_tbNo) + "' and type='" + EscapeSql(_tbType) + "'";
            ArrayList arrValue = new ArrayList();
            Global.GetMultiValue(strSql, arrValue, _conn);
            string strQGDY, strEndCell;
            strQGDY = ""; strEndCell = "";
            ArrayList arrQSDY = new ArrayList();
            ArrayList arrENDY = new ArrayList();
            // With no settings row, both address lists stay empty and every cell is captured as
            // body (type 0).
            if (arrValue.Count > 0)
            {
                // Each range is expanded against the sheet into a list of cell addresses, which
                // are later matched with Contains against Global.get_Address strings.
                strQGDY = Global.o2s(arrValue[0]);
                Global.GetExcelCell(strQGDY, m_wk, arrQSDY, null);
                strEndCell = Global.o2s(arrValue[1]);
                Global.GetExcelCell(strEndCell, m_wk, arrENDY, null);
            }
            // Edge order left, top, right, bottom; the loop index j selects the edge's endpoints
            // and becomes the suffix of the line key.
            XlBordersIndex[] bordIndex = { 
            XlBordersIndex.xlEdgeLeft,XlBordersIndex.xlEdgeTop,
            XlBordersIndex.xlEdgeRight,XlBordersIndex.xlEdgeBottom };
            // UsedRange enumerates single cells, so every cell inside a merged area is visited on
            // its own.
            foreach (Range myCell in m_wk.UsedRange)
            {
                Range myCellMerge, myCellStart;
                myCellStart = myCell;

                // The type is taken from the cell's own address, before a merged cell's address is
                // replaced by its merge-area address.
                string strAddress = Global.get_Address(myCellStart);
                int iType = 0;
                if (arrQSDY.Contains(strAddress)) iType = 1;
                else if (arrENDY.Contains(strAddress)) iType = 2;

                // For a merged cell, geometry, font, alignment and the stored address come from
                // the whole merge area, so every cell of the area yields the same rectangle.
                if (Global.o2b(myCellStart.MergeCells))
                {
                    myCellMerge = myCellStart.MergeArea;
                    strAddress = Global.get_Address(myCellMerge);
                }
                else myCellMerge = myCellStart;

                // Text is read from the individual cell, not from the merge area.
                string strText = Global.o2s(Global.get_Text(myCell));
                // Converts points to pixels at 96 per inch: a Left of 72 points becomes 96.
                double zoom = 96.0 / 72.0;

                //性质参数
                double left = Global.O2D(myCellMerge.Left) * zoom;
                // Right and bottom are absolute edges, not sizes: Left 72 and Width 48 points give
                // left 96 and right 96 + 64 = 160.
                double right = Global.O2D(myCellMerge.Width) * zoom + left;
                double top = Global.O2D(myCellMerge.Top) * zoom;
                double bottom = Global.O2D(myCellMerge.Height) * zoom + top;

                string strfname = Global.o2s(myCellMerge.Font.Name);
                // The stored font size is one point below the sheet's size, with a floor of 1: 11
                // becomes 10, and 1 becomes 0 and then 1.
                int ifsize = Global.O2I(myCellMerge.Font.Size) - 1;
                if (ifsize <= 0) ifsize = 1;

                int ifb = 0;
                if (Global.o2b(myCellMerge.Font.Bold)) ifb = 1;
                int ifu = 0;
                if (Global.o2b(myCellMerge.Font.Underline)) ifu = 1;
                int ifi = 0;
                if (Global.o2b(myCellMerge.Font.Italic)) ifi = 1;

                // The font and interior color objects are concatenated straight into the SQL text
                // below, so their string form becomes the stored tclr and bclr values.
                object objfolor = myCellMerge.Font.Color;
                object objfci = myCellMerge.Font.ColorIndex;
                object objbcolor = myCellMerge.Interior.Color;
                object objbci = myCellMerge.Interior.ColorIndex;

                // Alignment values other than the ones tested keep code 0, which draws as near.
                int iva = 0;
                int iha = 0;

                {
                    int ita = Global.O2I(myCellMerge.HorizontalAlignment);
                    if (ita == Global.O2I(XlHAlign.xlHAlignCenter))
                        iha = 1;
                    else if (ita == Global.O2I(XlHAlign.xlHAlignLeft)) iha = 0;
                    else if (ita == Global.O2I(XlHAlign.xlHAlignRight)) iha = 2;

                    // General alignment with text whose Global.O2D value is nonzero, such as 12.5,
                    // prints right-aligned; text that converts to 0 keeps the code chosen above.
                    if (ita == Global.O2I(XlHAlign.xlHAlignGeneral)
                        && Math.Abs(Global.O2D(strText)) > 0) iha = 2;

                    ita = Global.O2I(myCellMerge.VerticalAlignment);
                    if (ita == Global.O2I(XlVAlign.xlVAlignCenter))
                        iva = 1;
                    else if (ita == Global.O2I(XlVAlign.xlVAlignTop)) iva = 0;
                    else if (ita == Global.O2I(XlVAlign.xlVAlignBottom)) iva = 2;
                }

                // Values follow the table's column order; iType goes into the celltype column, and
                // the cell text and font name are the only escaped strings.
                strSql = " insert into " + tbcell + " values('" + strAddress + "'," + right + "," + top + "," + left + "," + bottom
                    + ",'" + EscapeSql(strText) + "','" + EscapeSql(strfname) + "'," + ifsize + "," + ifb + "," + ifu + "," + ifi + "," + iva + "," + iha + "," + iType + ","
                    + objfolor + "," + objbcolor + ")";

                Global.ExecuteSQL(strSql, _conn);

                // Up to four border rows per cell. An edge shared by two cells can be stored once
                // for each cell, under different keys.
                double left1, top1, h1, w1, lKWeight;
                left1 = top1 = h1 = w1 = lKWeight = 0;
                for (int j = 0; j < 4; j++)
                {
                    // Borders are read from the individual cell, but their endpoints below use the
                    // merged rectangle's edges.
                    Border bord = myCell.Borders[bordIndex[j]];
                    int iST1 = Global.O2I(bord.LineStyle);
                    // A line style of 0 or the none style means that edge has no border, so no
                    // line is stored for it.
                    if (iST1 == 0 || iST1 == Global.O2I(XlLineStyle.xlLineStyleNone)) continue;
                    
                    // A weight of 0 or below is replaced by 3, so PrintEachLine draws it with a
                    // pen 2 wide.
                    lKWeight = Global.O2D(bord.Weight);

                    if (lKWeight <= 0) lKWeight = 3;

                    int lClr = Global.O2I(bord.Color);

                    // The endpoints are stored as l=left1, t=top1, r=w1, b=h1. For j 0 (left edge)
                    // that is a vertical segment from (left, top) to (left, bottom); j 1 and j 3
                    // are horizontal at top and bottom; j 2 is vertical at right.
                    if (j == 0)
                    {
                        left1 = left;
                        top1 = top;
                        w1 = left;
                        h1 = bottom;
                    }
                    else if (j == 1)
                    {
                        left1 = left;
                        top1 = top;
                        w1 = right;
                        h1 = top;
                    }
                    else if (j == 2)
                    {
                        left1 = right;
                        top1 = top;
                        w1 = right;
                        h1 = bottom;
                    }
                    else if (j == 3)
                    {
                        left1 = left;
                        top1 = bottom;
                        w1 = right;
                        h1 = bottom;
                    }

                    // The line key is the address plus the edge index, and iType goes into the
                    // linetype column.
                    strSql = " insert into " + tbline +
                            " values ('" + strAddress + j + "'," + w1 + "," + top1 + "," + left1 + "," + h1 + "," + lKWeight + "," + iType + "," + lClr + "," + iST1 + ")";
                    Global.ExecuteSQL(strSql, _conn);
                }
            }
        }
        /// <summary>
        /// Static stores for dictionary mode: cells and lines keyed by address, one table per type
        /// 0, 1, 2. Being static, they are shared by every ClassPrint instance. They must be filled
        /// by the five-argument CreatePrintCellInfo before the matching constructor runs, because
        /// that constructor scales and measures them.
        /// </summary>
        private static Hashtable m_saCell0 = new Hashtable();
        private static Hashtable m_saCell1 = new Hashtable();
        private static Hashtable m_saCell2 = new Hashtable();
        private static Hashtable m_saLine0 = new Hashtable();
        private static Hashtable m_saLine1 = new Hashtable();
        private static Hashtable m_saLine2 = new Hashtable();
        /// <summary>
        /// Dictionary-mode capture. It walks the sheet the same way as the table version, but keeps
        /// print_Cell and print_Line objects in the static hashtables instead of writing rows.
        /// </summary>
        public static void CreatePrintCellInfo(Worksheet m_wk, string _dataTBName, string _tbNo, string _tbType, OleDbConnection _conn)
        {
            // Each capture starts from empty stores, so a later capture replaces the earlier one
            // for all instances.
            m_saCell0.Clear();
            m_saCell1.Clear();
            m_saCell2.Clear();
            m_saLine0.Clear();
            m_saLine1.Clear();
            m_saLine2.Clear();

            string strSql;

            strSql = " select qsdy,endcell from " + _dataTBName + " where no='" + EscapeSql(_tbNo) + "' and type='" + EscapeSql(_tbType) + "'";
            ArrayList arrValue = new ArrayList();
            Global.GetMultiValue(strSql, arrValue, _conn);
            string strQGDY, strEndCell;
            strQGDY = ""; strEndCell = "";
            ArrayList arrQSDY = new ArrayList();
            ArrayList arrENDY = new ArrayList();
            if (arrValue.Count > 0)
            {
                strQGDY = Global.o2s(arrValue[0]);
                Global.GetExcelCell(strQGDY, m_wk, arrQSDY, null);
                strEndCell = Global.o2s(arrValue[1]);
                Global.GetExcelCell(strEndCell, m_wk, arrENDY, null);
            }
            XlBordersIndex[] bordIndex = { 
                XlBordersIndex.xlEdgeLeft,XlBordersIndex.xlEdgeTop,
                XlBordersIndex.xlEdgeRight,XlBordersIndex.xlEdgeBottom };
            foreach (Range myCell in m_wk.UsedRange)
            {
                Range myCellMerge, myCellStart;
                myCellStart = myCell;

                string strAddress = Global.get_Address(myCellStart);
                int iType = 0;
                if (arrQSDY.Contains(strAddress)) iType = 1;
                else if (arrENDY.Contains(strAddress)) iType = 2;

                if (Global.o2b(myCellStart.MergeCells))
                {
                    myCellMerge = myCellStart.MergeArea;
                    strAddress = Global.get_Address(myCellMerge);
                }
                else myCellMerge = myCellStart;

                string strText = Global.o2s(Global.get_Text(myCell));
                double zoom = 96.0 / 72.0;

                //性质参数
                double left = Global.O2D(myCellMerge.Left) * zoom;
                double right = Global.O2D(myCellMerge.Width) * zoom + left;
                double top = Global.O2D(myCellMerge.Top) * zoom;
                double bottom = Global.O2D(myCellMerge.Height) * zoom + top;

                string strfname = Global.o2s(myCellMerge.Font.Name);
                int ifsize = Global.O2I(myCellMerge.Font.Size) - 1;
                if (ifsize <= 0) ifsize = 1;

                int ifb = 0;
                if (Global.o2b(myCellMerge.Font.Bold)) ifb = 1;
                int ifu = 0;
                if (Global.o2b(myCellMerge.Font.Underline)) ifu = 1;
                int ifi = 0;
                if (Global.o2b(myCellMerge.Font.Italic)) ifi = 1;

                object objfolor = myCellMerge.Font.Color;
                object objfci = myCellMerge.Font.ColorIndex;
                object objbcolor = myCellMerge.Interior.Color;
                object objbci = myCellMerge.Interior.ColorIndex;

                int iva = 0;
                int iha = 0;

                {
                    int ita = Global.O2I(myCellMerge.HorizontalAlignment);
                    if (ita == Global.O2I(XlHAlign.xlHAlignCenter))
                        iha = 1;
                    else if (ita == Global.O2I(XlHAlign.xlHAlignLeft)) iha = 0;
                    else if (ita == Global.O2I(XlHAlign.xlHAlignRight)) iha = 2;

                    if (ita == Global.O2I(XlHAlign.xlHAlignGeneral)
                        && Math.Abs(Global.O2D(strText)) > 0) iha = 2;

                    ita = Global.O2I(myCellMerge.VerticalAlignment);
                    if (ita == Global.O2I(XlVAlign.xlVAlignCenter))
                        iva = 1;
                    else if (ita == Global.O2I(XlVAlign.xlVAlignTop)) iva = 0;
                    else if (ita == Global.O2I(XlVAlign.xlVAlignBottom)) iva = 2;
                }
                // Colors are converted to integers here with Global.O2I, while the table version
                // writes their text form.
                print_Cell var_cell = new print_Cell(strAddress, (float)right, (float)top, (float)left, (float)bottom, strText, strfname, ifsize, ifb, ifu, ifi, iva, iha, iType, Global.O2I(objfolor), Global.O2I(objbcolor));

                Hashtable curr;
                curr = null;
                // Types 1 and 2 choose their own store; any other value, in practice 0, chooses
                // the body store.
                if (iType == 0) curr = m_saCell0;
                else if (iType == 1) curr = m_saCell1;
                else curr = m_saCell2;

                // The first record stored under an address wins. Later cells of the same merged
                // area share the merge address and are skipped, so the area keeps the text and
                // type of the first cell enumerated.
                if (curr[strAddress] == null) curr[strAddress] = var_cell;

                double left1, top1, h1, w1, lKWeight;
                left1 = top1 = h1 = w1 = lKWeight = 0;
                for (int j = 0; j < 4; j++)
                {
                    Border bord = myCell.Borders[bordIndex[j]];
                    int iST1 = Global.O2I(bord.LineStyle);
                    if (iST1 == 0 || iST1 == Global.O2I(XlLineStyle.xlLineStyleNone)) continue;
                    
                    lKWeight = Global.O2D(bord.Weight);

                    if (lKWeight <= 0) lKWeight = 3;

                    int lClr = Global.O2I(bord.Color);

                    if (j == 0)
                    {
                        left1 = left;
                        top1 = top;
                        w1 = left;
                        h1 = bottom;
                    }
                    else if (j == 1)
                    {
                        left1 = left;
                        top1 = top;
                        w1 = right;
                        h1 = top;
                    }
                    else if (j == 2)
                    {
                        left1 = right;
                        top1 = top;
                        w1 = right;
                        h1 = bottom;
                    }
                    else if (j == 3)
                    {
                        left1 = left;
                        top1 = bottom;
                        w1 = right;
                        h1 = bottom;
                    }
                    // Same key scheme as the table version: address followed by the edge index.
                    string strGuidBD = strAddress + j;
                    print_Line var_line = new print_Line(strGuidBD, (float)w1, (float)top1, (float)left1, (float)h1, (float) lKWeight, iType, Global.O2I(lClr), iST1);
                    curr = null;
                    if (iType == 0) curr = m_saLine0;
                    else if (iType == 1) curr = m_saLine1;
                    else curr = m_saLine2;
                    // An edge already stored under the same key is kept and the new one is
                    // dropped.
                    if (curr[strGuidBD] == null) curr[strGuidBD] = var_line;
                }
            }
        }
        /// <summary>
        /// Preview in table mode: capture into two newly named tables, build a job that reads them,
        /// then show the preview. The _cell and _line suffixes keep the two names apart even if
        /// Global.GetTempTableName returns the same base twice.
        /// </summary>
        public static void PrintPreview_sql(Worksheet m_wk, string _dataTBName, string _tbNo, string _tbType, OleDbConnection _conn)
        {
            string strTBCell, strTBLine;

            strTBCell = Global.GetTempTableName() + "_cell";
            strTBLine = Global.GetTempTableName() + "_line";

            CreatePrintCellInfo(m_wk, _dataTBName, _tbNo, _tbType, strTBCell, strTBLine, _conn);

            ClassPrint varPrint = new ClassPrint(strTBCell, strTBLine
                , _dataTBName, _tbNo, _tbType, _conn);

            varPrint.PrintPreview();
        }
        /// <summary>
        /// Preview in dictionary mode. The capture must come first because the four-argument
        /// constructor scales and measures the static stores it fills.
        /// </summary>
        public static void PrintPreview(Worksheet m_wk, string _dataTBName, string _tbNo, string _tbType, OleDbConnection _conn)
        {
            CreatePrintCellInfo(m_wk, _dataTBName, _tbNo, _tbType, _conn);

            ClassPrint varPrint = new ClassPrint(_dataTBName, _tbNo, _tbType, _conn);

            varPrint.PrintPreview();
        }
        /// <summary>
        /// Same as PrintPreview_sql, except that it ends in the print dialog instead of the
        /// preview.
        /// </summary>
        public static void Print(Worksheet m_wk, string _dataTBName, string _tbNo, string _tbType, OleDbConnection _conn)
        {
            string strTBCell, strTBLine;
            strTBCell = Global.GetTempTableName() + "_cell";
            strTBLine = Global.GetTempTableName() + "_line";

            CreatePrintCellInfo(m_wk, _dataTBName, _tbNo, _tbType, strTBCell, strTBLine, _conn);

            ClassPrint varPrint = new ClassPrint(strTBCell, strTBLine
                , _dataTBName, _tbNo, _tbType, _conn);

            varPrint.Print();
        }

        /// <summary>
        /// Loads the page settings row for this table number and type, opening the connection first
        /// if needed. With no row it falls back to defaults, and automatic margins override
        /// whatever margins were read.
        /// </summary>
        private void GetPageSet()
        {
            if (m_conn.State != System.Data.ConnectionState.Open) m_conn.Open();
            if (m_conn.State == System.Data.ConnectionState.Open)
            {
                string strSql;
                strSql = " select * from " + m_tbpageset + " where no='" + EscapeSql(m_strbgno) + "' and type='"
                                + EscapeSql(m_strbgtype) + "'";
                ArrayList arrValue = new ArrayList();
                Global.GetMultiValue(strSql, arrValue, m_conn);
                // Columns are taken by position, 2 to 11, so the settings table's column order
                // must stay as this code expects.
                if (arrValue.Count > 0)
                {
                    m_iAutoMargin = Global.O2I(arrValue[2]);
                    m_iLeft = Global.O2I(arrValue[3]);
                    m_iRight = Global.O2I(arrValue[4]);
                    m_iTop = Global.O2I(arrValue[5]);
                    m_iBottom = Global.O2I(arrValue[6]);
                    m_iDYFS = Global.O2I(arrValue[7]);
                    m_fDYBL = Global.O2D(arrValue[8]);
                    m_strQSDY = Global.o2s(arrValue[9]);
                    m_iDefaultPageSize = Global.O2I(arrValue[10]);
                    m_iDefaultPageOrient = Global.O2I(arrValue[11]);
                }
            }
            // Still -1 means no row was read, or the row itself stored -1: fit both ways, 100
            // percent, A4 portrait. The margins are left to the automatic-margin step below.
            if (m_iDefaultPageSize == -1)
            {
                //给缺省值
                m_iAutoMargin = 1;
                m_iDYFS = 1;
                m_fDYBL = 100;
                m_strQSDY = "a1";
                m_iDefaultPageSize = (int)PaperKind.A4;
                m_iDefaultPageOrient = 0;
            }
            // Automatic margins are always 25 left and right and 30 top and bottom, replacing any
            // stored values.
            if (m_iAutoMargin == 1)
            {
                m_iLeft = 25;
                m_iRight = 25;
                m_iTop = 30;
                m_iBottom = 30;
            }
        }

        /// <summary>
        /// Computes the scale for the printable area and multiplies every captured coordinate, and
        /// every cell font size, by it in place. Because it mutates the stored data, it must run
        /// once per capture; each constructor calls it once, right after the page settings are
        /// applied.
        /// </summary>
        private void RefreshSize(Rectangle rectPrint)
        {
            // Printable size is the page bounds minus the margins. For example, a page of 827 by
            // 1169 with margins 25, 25, 30, 30 leaves w1 = 777 and h1 = 1109.
            double h1 = rectPrint.Height - m_iBottom - m_iTop;
            double w1 = rectPrint.Width - m_iRight - m_iLeft;
            string strSql;
            if (m_tbcell != null)
            {
                if (m_iDYFS != 0)
                {
                    // The content extent is the largest bottom and the largest right over all
                    // cells and lines of every type, header and footer included.
                    strSql = " select max(b) from " + m_tbcell;
                    double h2 = Global.GetSingValueDouble(strSql, m_conn);
                    strSql = " select max(b) from " + m_tbline;
                    h2 = Math.Max(h2, Global.GetSingValueDouble(strSql, m_conn));
                    strSql = " select max(r) from " + m_tbcell;
                    double w2 = Global.GetSingValueDouble(strSql, m_conn);
                    strSql = " select max(r) from " + m_tbline;
                    w2 = Math.Max(w2, Global.GetSingValueDouble(strSql, m_conn));
                    if (m_iDYFS == 1)
                    {
                        // Fit mode takes the smaller ratio. With extent 1000 wide and 800 tall, b1
                        // = 1109/800 ≈ 1.386 and b2 = 777/1000 = 0.777, so the scale becomes 77.7
                        // percent and the content fills the width.
                        double b1 = h1 / h2;
                        double b2 = w1 / w2;
                        m_fDYBL = Math.Min(b1, b2) * 100;
                    }
                    else if (m_iDYFS == 2)
                    {
                        m_fDYBL = w1 * 100 / w2;
                    }
                    else if (m_iDYFS == 3)
                    {
                        m_fDYBL = h1 * 100 / h2;
                    }
                }
                // In scale mode 0 this uses m_fDYBL as read from the settings or the default of
                // 100.
                double fbl = m_fDYBL / 100;

                strSql = " update " + m_tbline + " set r=r*" + fbl + ",t=t*" + fbl + ",l=l*" + fbl + ",b=b*" + fbl;
                Global.ExecuteSQL(strSql, m_conn);

                // Font sizes are scaled by the same factor as positions, so text keeps its size
                // relative to its cell.
                strSql = " update " + m_tbcell + " set r=r*" + fbl + ",t=t*" + fbl + ",l=l*" + fbl + ",b=b*" + fbl
                    + ",fsize=fsize*" + fbl;
                Global.ExecuteSQL(strSql, m_conn);
            }
            else
            {
                // Dictionary branch: the same extent search and scale modes, run over all six
                // static stores.
                if (m_iDYFS != 0)
                {
                    double h2 = 0; double w2 = 0;
                    foreach (DictionaryEntry var_t in m_saCell1)
                    {
                        print_Cell var_cell = (print_Cell)var_t.Value;
                        h2 = Math.Max(h2, var_cell.b);
                        w2 = Math.Max(w2, var_cell.r);
                    }
                    foreach (DictionaryEntry var_t in m_saCell0)
                    {
                        print_Cell var_cell = (print_Cell)var_t.Value;
                        h2 = Math.Max(h2, var_cell.b);
                        w2 = Math.Max(w2, var_cell.r);
                    }
                    foreach (DictionaryEntry var_t in m_saCell2)
                    {
                        print_Cell var_cell = (print_Cell)var_t.Value;
                        h2 = Math.Max(h2, var_cell.b);
                        w2 = Math.Max(w2, var_cell.r);
                    }
                    foreach (DictionaryEntry var_t in m_saLine1)
                    {
                        print_Line var_cell = (print_Line)var_t.Value;
                        h2 = Math.Max(h2, var_cell.b);
                        w2 = Math.Max(w2, var_cell.r);
                    }
                    foreach (DictionaryEntry var_t in m_saLine0)
                    {
                        print_Line var_cell = (print_Line)var_t.Value;
                        h2 = Math.Max(h2, var_cell.b);
                        w2 = Math.Max(w2, var_cell.r);
                    }
                    foreach (DictionaryEntry var_t in m_saLine2)
                    {
                        print_Line var_cell = (print_Line)var_t.Value;
                        h2 = Math.Max(h2, var_cell.b);
                        w2 = Math.Max(w2, var_cell.r);
                    }

                    if (m_iDYFS == 1)
                    {
                        double b1 = h1 / h2;
                        double b2 = w1 / w2;
                        m_fDYBL = Math.Min(b1, b2) * 100;
                    }
                    else if (m_iDYFS == 2)
                    {
                        m_fDYBL = w1 * 100 / w2;
                    }
                    else if (m_iDYFS == 3)
                    {
                        m_fDYBL = h1 * 100 / h2;
                    }
                }
                // Positions stay float after scaling, but font sizes are truncated: 10 × 0.777 =
                // 7.77 becomes 7.
                float fbl = (float)m_fDYBL / 100;
                foreach (DictionaryEntry var_t in m_saCell1)
                {
                    print_Cell var_cell = (print_Cell)var_t.Value;
                    var_cell.r *= fbl; var_cell.t *= fbl; var_cell.l *= fbl; var_cell.b *= fbl; var_cell.fsize = (int)(var_cell.fsize * fbl);
                }
                foreach (DictionaryEntry var_t in m_saCell0)
                {
                    print_Cell var_cell = (print_Cell)var_t.Value;
                    var_cell.r *= fbl; var_cell.t *= fbl; var_cell.l *= fbl; var_cell.b *= fbl; var_cell.fsize = (int)(var_cell.fsize * fbl);
                }
                foreach (DictionaryEntry var_t in m_saCell2)
                {
                    print_Cell var_cell = (print_Cell)var_t.Value;
                    var_cell.r *= fbl; var_cell.t *= fbl; var_cell.l *= fbl; var_cell.b *= fbl; var_cell.fsize = (int)(var_cell.fsize * fbl);
                }
                foreach (DictionaryEntry var_t in m_saLine0)
                {
                    print_Line var_cell = (print_Line)var_t.Value;
                    var_cell.r *= fbl; var_cell.t *= fbl; var_cell.l *= fbl; var_cell.b *= fbl;
                }
                foreach (DictionaryEntry var_t in m_saLine1)
                {
                    print_Line var_cell = (print_Line)var_t.Value;
                    var_cell.r *= fbl; var_cell.t *= fbl; var_cell.l *= fbl; var_cell.b *= fbl;
                }
                foreach (DictionaryEntry var_t in m_saLine2)
                {
                    print_Line var_cell = (print_Line)var_t.Value;
                    var_cell.r *= fbl; var_cell.t *= fbl; var_cell.l *= fbl; var_cell.b *= fbl;
                }
            }
        }
        
        /// <summary>
        /// Page counter for the current run. PrintEachCell and PrintEachLine shift body items only
        /// when it is above 1, and BeginPrint resets it to 1.
        /// </summary>
        int currentPageNumber = 0;
        /// <summary>
        /// Builds a job over the given cell and line tables. The order matters: settings, then
        /// orientation and paper, then margins, then scaling, then header and footer heights
        /// measured on the already scaled rows.
        /// </summary>
        public ClassPrint(string tbcell, string tbline
            , string _dataTBName, string _tbNo, string _tbType, OleDbConnection _conn)
        {
            m_conn = _conn;
            m_tbcell = tbcell;
            m_tbline = tbline;
            m_tbpageset = _dataTBName;
            m_strbgno = _tbNo; m_strbgtype = _tbType;

            GetPageSet();

            prntDoc = new PrintDocument();
            prntDoc.PrintPage += new PrintPageEventHandler(printDocument_PrintPage);

            // Orientation is set before the paper search and RefreshSize, because the page Bounds
            // passed to RefreshSize depend on it.
            if (m_iDefaultPageOrient == 1) prntDoc.DefaultPageSettings.Landscape = true;
            else prntDoc.DefaultPageSettings.Landscape = false;

            PaperSize _paperSize = null;
            // Picks the first paper size the installed printer lists with the stored kind; if none
            // matches, the loop leaves _paperSize null and that null is assigned.
            foreach (PaperSize ps in prntDoc.PrinterSettings.PaperSizes)
            {
                if (Global.O2I(ps.Kind) == m_iDefaultPageSize)
                {
                    _paperSize = ps;
                    break;
                }
            }
            prntDoc.DefaultPageSettings.PaperSize = _paperSize;
            prntDoc.DefaultPageSettings.Margins.Bottom = m_iBottom;
            prntDoc.DefaultPageSettings.Margins.Top = m_iTop;
            prntDoc.DefaultPageSettings.Margins.Left = m_iLeft;
            prntDoc.DefaultPageSettings.Margins.Right = m_iRight;
            
            currentPageNumber = 1;
            // Scales the stored rows to the printable area. From here on all heights below are in
            // scaled page units.
            RefreshSize(prntDoc.DefaultPageSettings.Bounds);
            prntDoc.BeginPrint += new PrintEventHandler(printDocument_BeginPrint);
            // Header height is the lowest bottom of any header cell or line. The footer's height
            // runs from its top to its lowest bottom, as it is drawn at the foot of each page.
            string strSql = " select max(b) from " + m_tbcell + " where celltype=1"; h_title = Global.GetSingValueDouble(strSql, m_conn);
            strSql = " select max(b) from " + m_tbline + " where linetype=1";
            h_title = Math.Max(Global.GetSingValueDouble(strSql, m_conn),h_title);
            strSql = " select max(b) from " + m_tbcell + " where celltype=2"; h_end = Global.GetSingValueDouble(strSql, m_conn);
            strSql = " select max(b) from " + m_tbline + " where linetype=2";
            h_end = Math.Max(h_end, Global.GetSingValueDouble(strSql, m_conn));
            // The footer's top is the smallest top of its cells only. For cells from 1000 to 1080,
            // h_end ends at 80.
            strSql = " select min(t) from " + m_tbcell + " where celltype=2"; t_end = Global.GetSingValueDouble(strSql, m_conn);
            h_end -= t_end;
        }

        /// <summary>
        /// Builds a job over the static hashtables (m_tbcell stays null). The five-argument
        /// CreatePrintCellInfo must have filled them first.
        /// </summary>
        public ClassPrint(string _dataTBName, string _tbNo, string _tbType, OleDbConnection _conn)
        {
            m_conn = _conn;
            m_tbcell = null;
            m_tbline = null;
            m_tbpageset = _dataTBName;
            m_strbgno = _tbNo; m_strbgtype = _tbType;

            GetPageSet();

            prntDoc = new PrintDocument();
            prntDoc.PrintPage += new PrintPageEventHandler(printDocument_PrintPage);

            if (m_iDefaultPageOrient == 1) prntDoc.DefaultPageSettings.Landscape = true;
            else prntDoc.DefaultPageSettings.Landscape = false;

            PaperSize _paperSize = null;
            foreach (PaperSize ps in prntDoc.PrinterSettings.PaperSizes)
            {
                if (Global.O2I(ps.Kind) == m_iDefaultPageSize)
                {
                    _paperSize = ps;
                    break;
                }
            }
            prntDoc.DefaultPageSettings.PaperSize = _paperSize;
            prntDoc.DefaultPageSettings.Margins.Bottom = m_iBottom;
            prntDoc.DefaultPageSettings.Margins.Top = m_iTop;
            prntDoc.DefaultPageSettings.Margins.Left = m_iLeft;
            prntDoc.DefaultPageSettings.Margins.Right = m_iRight;
            
            currentPageNumber = 1;
            RefreshSize(prntDoc.DefaultPageSettings.Bounds);
            prntDoc.BeginPrint += new PrintEventHandler(printDocument_BeginPrint);
            // t_end starts far above any real top, so the first footer cell's top replaces it.
            h_title = 0; h_end = 0; t_end = 1E10;
            foreach (DictionaryEntry var_t in m_saCell1)
            {
                print_Cell var_cell = (print_Cell)var_t.Value;
                h_title = Math.Max(h_title, var_cell.b);
            }
            foreach (DictionaryEntry var_t in m_saCell2)
            {
                print_Cell var_cell = (print_Cell)var_t.Value;
                h_end = Math.Max(h_end, var_cell.b);
                t_end = Math.Min(t_end, var_cell.t);
            }
            foreach (DictionaryEntry var_t in m_saLine1)
            {
                print_Line var_cell = (print_Line)var_t.Value;
                h_title = Math.Max(h_title, var_cell.b);
            }
            foreach (DictionaryEntry var_t in m_saLine2)
            {
                print_Line var_cell = (print_Line)var_t.Value;
                h_end = Math.Max(h_end, var_cell.b);
            }
            // With footer items, h_end becomes the footer height: cells from 1000 to 1080 give 80.
            // With no footer at all, h_end stays 0 and is then set to 5, keeping a small strip
            // free at the page foot.
            if (h_end > 0) h_end -= t_end;
            if (h_end == 0) h_end = 5f;
        }
        /// <summary>
        /// Builds a bare landscape job that asks for A2 paper. It loads no settings, does no
        /// scaling, sets no margins, and leaves m_tbcell null, so drawing reads the static stores.
        /// </summary>
        public ClassPrint()
        {
            prntDoc = new PrintDocument();
            prntDoc.PrintPage += new PrintPageEventHandler(printDocument_PrintPage);
            prntDoc.BeginPrint += new PrintEventHandler(printDocument_BeginPrint);
            prntDoc.DefaultPageSettings.Landscape = true;
            PaperSize _paperSize = null;
            foreach (PaperSize ps in prntDoc.PrinterSettings.PaperSizes)
            {
                if (ps.Kind == PaperKind.A2)
                {
                    _paperSize = ps;
                    break;
                }
            }
            prntDoc.DefaultPageSettings.PaperSize = _paperSize;
        }
        /// <summary>
        /// Shows the job in a modal preview; the dialog raises BeginPrint and the PrintPage events
        /// itself.
        /// </summary>
        public void PrintPreview()
        {
            prnPD = new PrintPreviewDialog();
            prnPD.Document = prntDoc;
            prnPD.ShowDialog();
        }
        /// <summary>
        /// Prints only when the print dialog is confirmed; any other result prints nothing.
        /// </summary>
        public void Print()
        {
            PrintDialog prntDialog = new PrintDialog();
            prntDialog.Document = prntDoc;
            if (prntDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                prntDialog.Document.Print();
            }
        }
        /// <summary>
        /// Each run, whether preview or print, starts with the body window at the top of the sheet
        /// and on page 1, so a print after a preview does not continue from where the preview
        /// stopped.
        /// </summary>
        private void printDocument_BeginPrint(object sender, PrintEventArgs e)
        {
            m_topStart = 0;
            m_bottomEnd = 0;
            currentPageNumber = 1;
        }
        /// <summary>
        /// Body window for the current page, in scaled sheet units before margins are added: items
        /// whose top falls between these values are drawn as body.
        /// </summary>
        double m_topStart = 0;
        double m_bottomEnd = 0;
        /// <summary>
        /// Height reserved for the header, measured from the sheet top to its lowest bottom.
        /// </summary>
        double h_title = 0;
        /// <summary>
        /// Height of the footer; t_end is its top in sheet units, used to move it down to the page
        /// foot.
        /// </summary>
        double h_end = 0;
        double t_end = 0;


        /// <summary>
        /// Draws one cell row from the reader, using column ordinals that match the cell table's
        /// order (13, celltype, is not read). With bBack true it only fills the background;
        /// otherwise it only draws the text, so callers run two passes to keep text above fills and
        /// lines.
        /// </summary>
        private void PrintEachCell(OleDbDataReader myReader, PrintPageEventArgs e, double topstart, double bottomend
            , int type, double fMainAdd_cell, double fMainAdd_line, bool bBack)
        {
            // Body items on pages after the first are shifted so that the topmost body row in the
            // window lands right under the repeated header. Example: h_title 120, first body top
            // 940 gives a shift of -820, so 940 prints at 120. Page 1 keeps sheet positions
            // because the header is already above the body there. Footer items move to the foot
            // of the page, below the body window.
            float fAddedT = 0;
            if (type == 0
                && currentPageNumber > 1) fAddedT = (float)(h_title - fMainAdd_cell);
            else if (type == 2) fAddedT = (float)(e.MarginBounds.Height - h_end - t_end);
            
            // Sheet coordinates become page coordinates by adding the margins. Only the vertical
            // position is shifted between pages.
            float right = (float)Global.GetRecorderDouble(myReader, 1) + m_iLeft;
            float top = (float)Global.GetRecorderDouble(myReader, 2) + m_iTop + fAddedT;
            float left = (float)Global.GetRecorderDouble(myReader, 3) + m_iLeft;
            float bottom = (float)Global.GetRecorderDouble(myReader, 4) + m_iTop + fAddedT;
            string celltext = Global.GetRecorderString(myReader, 5);
            string fontname = Global.GetRecorderString(myReader, 6);
            int fsize = Global.GetRecorderInt(myReader, 7);
            int fb = Global.GetRecorderInt(myReader, 8);
            int fu = Global.GetRecorderInt(myReader, 9);
            int fi = Global.GetRecorderInt(myReader, 10);
            int va = Global.GetRecorderInt(myReader, 11);
            int ha = Global.GetRecorderInt(myReader, 12);
            int tclr = Global.GetRecorderInt(myReader, 14);
            int bclr = Global.GetRecorderInt(myReader, 15);

            // Width and height come from the stored edges, so a merged area prints as one
            // rectangle.
            RectangleF rectD = new RectangleF(left, top, right - left, bottom - top);

            if (bBack)
            {
                SolidBrush brushB;
                brushB = new SolidBrush(Global.ColorFromExecel(bclr));
                e.Graphics.FillRectangle(brushB, rectD);
            }
            else
            {
                //设置字体样式、大小
                FontStyle fs = FontStyle.Regular;
                if (fb == 1)
                    fs |= FontStyle.Bold;
                if (fu == 1)
                    fs |= FontStyle.Underline;
                if (fi == 1)
                    fs |= FontStyle.Italic;
                // The scaled fsize is used as the em size of the font.
                Font f = new Font(fontname, (float)fsize, fs);

                //设置文字颜色
                SolidBrush brush = new SolidBrush(Global.ColorFromExecel(tclr));

                //设置文字格式
                StringFormat format = new StringFormat();
                // Codes outside 0 to 2 leave the StringFormat default, which is near alignment.
                if (ha == 0)
                    format.Alignment = StringAlignment.Near;
                else if (ha == 1)
                    format.Alignment = StringAlignment.Center;
                else if (ha == 2)
                    format.Alignment = StringAlignment.Far;

                if (va == 0)
                    format.LineAlignment = StringAlignment.Near;
                else if (va == 1)
                    format.LineAlignment = StringAlignment.Center;
                else if (va == 2)
                    format.LineAlignment = StringAlignment.Far;

                // 绘图
                e.Graphics.DrawString(celltext, f, brush, rectD, format);
            }

        }
        /// <summary>
        /// Same drawing as the reader version, but the values come from a print_Cell in the static
        /// stores.
        /// </summary>
        private void PrintEachCell(print_Cell cell, PrintPageEventArgs e, double topstart, double bottomend
                , int type, double fMainAdd_cell, double fMainAdd_line, bool bBack)
        {
            float fAddedT = 0;
            // Footer example: with margin height 1109, h_end 80 and t_end 1000, the shift is 29. A
            // footer cell spanning 1000 to 1080 then gets top 1000 + 30 + 29 and bottom 1080 + 30
            // + 29 = 1139, which is the top margin plus 1109, the bottom of the margin area.
            if (type == 0
                && currentPageNumber > 1) fAddedT = (float)(h_title - fMainAdd_cell);
            else if (type == 2) fAddedT = (float)(e.MarginBounds.Height - h_end - t_end);

            float right = cell.r + m_iLeft;
            float top = cell.t + m_iTop + fAddedT;
            float left = cell.l + m_iLeft;
            float bottom = cell.b + m_iTop + fAddedT;
            string celltext = cell.celltext;
            string fontname = cell.fname;
            int fsize = cell.fsize;
            int fb = cell.fb;
            int fu = cell.fu;
            int fi = cell.fi;
            int va = cell.va;
            int ha = cell.ha;
            int tclr = cell.tclr;
            int bclr = cell.bcr;

            RectangleF rectD = new RectangleF(left, top, right - left, bottom - top);
            
            if (bBack)
            {
                SolidBrush brushB;                
                brushB = new SolidBrush(Global.ColorFromExecel(bclr));                
                e.Graphics.FillRectangle(brushB, rectD);
            }
            else
            {
                //设置字体样式、大小
                FontStyle fs = FontStyle.Regular;
                if (fb == 1)
                    fs |= FontStyle.Bold;
                if (fu == 1)
                    fs |= FontStyle.Underline;
                if (fi == 1)
                    fs |= FontStyle.Italic;
                Font f = new Font(fontname, (float)fsize, fs);

                //设置文字颜色
                SolidBrush brush = new SolidBrush(Global.ColorFromExecel(tclr));

                //设置文字格式
                StringFormat format =new StringFormat();
                if (ha == 0)
                    format.Alignment = StringAlignment.Near;
                else if (ha == 1)
                    format.Alignment = StringAlignment.Center;
                else if(ha==2)
                    format.Alignment = StringAlignment.Far;

                if (va == 0)
                    format.LineAlignment = StringAlignment.Near;
                else if (va == 1)
                    format.LineAlignment = StringAlignment.Center;
                else if (va == 2)
                    format.LineAlignment = StringAlignment.Far;
                
                // 绘图
                e.Graphics.DrawString(celltext, f, brush, rectD, format);
            }
        }

        /// <summary>
        /// Draws one border row from the reader as a straight segment from (l, t) to (r, b), using
        /// line-table ordinals 1 to 5, 7 and 8.
        /// </summary>
        private void PrintEachLine(OleDbDataReader myReader, PrintPageEventArgs e, double topstart, double bottomend
            , int type, double fMainAdd_cell, double fMainAdd_line)
        {
            // Lines use the cell minimum top (fMainAdd_cell), so borders move together with
            // their cells.
            float fAddedT = 0;
            if (type == 0
                && currentPageNumber > 1) fAddedT = (float)(h_title - fMainAdd_cell);
            else if (type == 2) fAddedT = (float)(e.MarginBounds.Height - h_end - t_end);
            float right = (float)Global.GetRecorderDouble(myReader, 1) + m_iLeft;
            float top = (float)Global.GetRecorderDouble(myReader, 2) + m_iTop + fAddedT;
            float left = (float)Global.GetRecorderDouble(myReader, 3) + m_iLeft;
            float bottom = (float)Global.GetRecorderDouble(myReader, 4) + m_iTop + fAddedT;
            float w = (float)Global.GetRecorderDouble(myReader, 5);
            int l = Global.GetRecorderInt(myReader, 7);
            int ls = Global.GetRecorderInt(myReader, 8);

            // Pen width is two thirds of the stored weight: 3 gives 2, 1.5 gives 1.
            Pen p = new Pen(Global.ColorFromExecel(l), w * 2 / 3);

            PointF point1 = new PointF(left, top);
            PointF point2 = new PointF(right, bottom);
            e.Graphics.DrawLine(p, point1, point2);
        }
        /// <summary>
        /// Same drawing as the reader version, but the values come from a print_Line in the static
        /// stores.
        /// </summary>
        private void PrintEachLine(print_Line line, PrintPageEventArgs e, double topstart, double bottomend
                , int type, double fMainAdd_cell, double fMainAdd_line)
        {
            float fAddedT = 0;
            if (type == 0
                && currentPageNumber > 1) fAddedT = (float)(h_title - fMainAdd_cell);
            else if (type == 2) fAddedT = (float)(e.MarginBounds.Height - h_end - t_end);
            float right = line.r + m_iLeft;
            float top = line.t + m_iTop + fAddedT;
            float left = line.l + m_iLeft;
            float bottom = line.b + m_iTop + fAddedT;
            float w = line.w;
            int l = line.clr;
            int ls = line.linestyle;

            Pen p = new Pen(Global.ColorFromExecel(l), w * 2 / 3);

            PointF point1 = new PointF(left, top);
            PointF point2 = new PointF(right, bottom);
            e.Graphics.DrawLine(p, point1, point2);
        }
        /// <summary>
        /// Draws one category (0 body, 1 header, 2 footer) in three passes: backgrounds, then
        /// borders, then text, so text ends up above fills and lines. Header and footer items are
        /// drawn whole on every page; body items are limited to those whose top lies in the window.
        /// </summary>
        private void PrintPart(PrintPageEventArgs e, int type, double topstart, double bottomend
                                , double fMainAdd_cell, double fMainAdd_line)
        {
            string strSql;
            OleDbDataReader myReader;
            if (m_tbcell != null)
            {
                strSql = " select * from " + m_tbcell + " where celltype=" + type;
                // Cell tops may exceed the window end by 0.5, while line tops may not.
                if (type == 0) strSql += " and t >=" + topstart + " and t<=" + Global.o2s(bottomend + 0.5);

                // Ordering by bottom lets the border loop below end with the lowest bottom in bb.
                strSql += "  order by b";
                myReader = null;
                Global.GetReaders(strSql, ref m_conn, ref myReader);

                while (myReader.Read())
                {
                    PrintEachCell(myReader, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line, true);
                }

                myReader.Close();
                strSql = " select * from " + m_tbline + " where linetype=" + type;
                if (type == 0) strSql += " and t >=" + topstart + " and t<=" + bottomend;
                strSql += "  order by b";
                myReader = null;
                Global.GetReaders(strSql, ref m_conn, ref myReader);
                float bb = 0;
                while (myReader.Read())
                {
                    PrintEachLine(myReader, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line);
                    // Because rows come ordered by bottom, bb ends as the largest bottom among the
                    // lines drawn in this window.
                    bb = (float)Global.GetRecorderDouble(myReader, 4);
                }
                myReader.Close();
                // Body only: horizontal lines lying at bb are drawn even if their top falls just
                // past the window. This closes the last row on this page; such a line can also be
                // drawn again on the next page.
                if (type == 0)
                {
                    strSql = "select * from " + m_tbline + " where linetype=" + type + " and abs(t-" + bb
                        + ")<0.01 and abs(b-" + bb + ")<0.01";
                    myReader = null;
                    Global.GetReaders(strSql, ref m_conn, ref myReader);

                    while (myReader.Read())
                    {
                        PrintEachLine(myReader, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line);
                    }
                    myReader.Close();
                }
                // Text uses the same 0.5 tolerance the backgrounds used, so a cell whose
                // background was drawn also gets its text.
                bottomend += 0.5;
                strSql = " select * from " + m_tbcell + " where celltype=" + type;
                if (type == 0) strSql += " and t >=" + topstart + " and t<=" + bottomend;

                strSql += "  order by b";
                myReader = null;
                Global.GetReaders(strSql, ref m_conn, ref myReader);

                while (myReader.Read())
                {
                    PrintEachCell(myReader, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line, false);
                }
                myReader.Close();
            }
            else
            {
                // Dictionary branch, following the same three-pass order. Callers pass only types
                // 0, 1 and 2, each of which selects a store.
                Hashtable curr = null;
                if (type == 0) curr = m_saCell0;
                else if (type == 1) curr = m_saCell1;
                else if (type == 2) curr = m_saCell2;

                foreach (DictionaryEntry var_t in curr)
                {
                    print_Cell var_cell = (print_Cell)var_t.Value;
                    if (type == 0)
                        if (var_cell.t < topstart || var_cell.t > bottomend + 0.5) continue;
                    PrintEachCell(var_cell, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line, true);
                }

                curr = null;
                if (type == 0) curr = m_saLine0;
                else if (type == 1) curr = m_saLine1;
                else if (type == 2) curr = m_saLine2;

                float bb = 0;
                foreach (DictionaryEntry var_t in curr)
                {
                    print_Line var_cell = (print_Line)var_t.Value;
                    if (type == 0)
                        if (var_cell.t < topstart || var_cell.t > bottomend) continue;
                    PrintEachLine(var_cell, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line);
                    // Without a sort order, the largest bottom is taken explicitly.
                    bb = Math.Max(bb, var_cell.b);
                }
                if (type == 0)
                {
                    foreach (DictionaryEntry var_t in curr)
                    {
                        print_Line var_cell = (print_Line)var_t.Value;
                        if (Math.Abs(var_cell.t - bb) < 0.01 && Math.Abs(var_cell.b - bb) < 0.01)
                            PrintEachLine(var_cell, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line);
                    }
                }
                bottomend += 0.5;

                if (type == 0) curr = m_saCell0;
                else if (type == 1) curr = m_saCell1;
                else if (type == 2) curr = m_saCell2;

                foreach (DictionaryEntry var_t in curr)
                {
                    print_Cell var_cell = (print_Cell)var_t.Value;
                    if (type == 0)
                        if (var_cell.t < topstart || var_cell.t > bottomend) continue;
                    PrintEachCell(var_cell, e, topstart, bottomend, type, fMainAdd_cell, fMainAdd_line, false);
                }
            }
        }
        /// <summary>
        /// Decides pagination from body items only: more pages follow while any body cell or line
        /// starts below the current window. Header and footer never add pages.
        /// </summary>
        bool HasMorePage(double bottomend)
        {
            if (m_tbcell != null)
            {
                string strSql;
                strSql = " select count(*) from " + m_tbcell + " where celltype=0 and t>" + bottomend;
                if (Global.GetSingValueInt(strSql, m_conn) > 0) return true;

                strSql = " select count(*) from " + m_tbline + " where linetype=0 and t>" + bottomend;
                if (Global.GetSingValueInt(strSql, m_conn) > 0) return true;

                return false;
            }
            else
            {
                foreach (DictionaryEntry var_t in m_saCell0)
                {
                    print_Cell var_cell = (print_Cell)var_t.Value;
                    if (var_cell.t > bottomend) return true;
                }
                foreach (DictionaryEntry var_t in m_saLine0)
                {
                    print_Line var_cell = (print_Line)var_t.Value;
                    if (var_cell.t > bottomend) return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Prints one page: moves the body window down, finds the topmost body item in it to line
        /// the body up under the header, draws header, body and footer, and sets HasMorePages for
        /// the next call.
        /// </summary>
        private void printDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            float leftMargin = e.MarginBounds.Left;
            float topMargin = e.MarginBounds.Top;
            float bottomMargin = e.MarginBounds.Bottom;
            float rightMargin = e.MarginBounds.Right;

            double bodHeight = e.MarginBounds.Height;

            // Each page's window starts where the previous one ended, so a body row goes to the
            // first page whose window contains its top.
            m_topStart = m_bottomEnd;
            // The window height is the margin height minus the footer, plus 0.5, and from page 2
            // on minus the header. For example, with 1109, footer 80 and header 120, page 1 covers
            // 0 to 1029.5 and page 2 covers 1029.5 to 1939.
            m_bottomEnd = m_topStart + bodHeight - h_end+0.5;
            if (currentPageNumber > 1) m_bottomEnd -= h_title;

            double fMainAdd_cell = 0;
            double fMainAdd_line = 0;
            string strSql;
            if (h_title >= 0)
            {
                if (m_tbcell != null)
                {
                    // The smallest body top in the window becomes the shift base in PrintEachCell
                    // and PrintEachLine, which move that row to just below the header on pages
                    // after the first.
                    strSql = " select min (t) from " + m_tbcell
                        + " where celltype=0 and t >=" + m_topStart + " and t<=" + m_bottomEnd;
                    fMainAdd_cell = Global.GetSingValueDouble(strSql, m_conn);

                    strSql = " select min (t) from " + m_tbline
                        + " where linetype=0 and t >=" + m_topStart + " and t<=" + m_bottomEnd;
                    fMainAdd_line = Global.GetSingValueDouble(strSql, m_conn);
                }
                else
                {
                    // Starts far above any real top, so the first body item in the window replaces
                    // it.
                    fMainAdd_cell = 1E10;
                    fMainAdd_line = 1E10;

                    print_Cell var_cell;
                    foreach (DictionaryEntry var_t in m_saCell0)
                    {
                        var_cell = (print_Cell)var_t.Value;
                        if (var_cell.t >= m_topStart
                            && var_cell.t <= m_bottomEnd) fMainAdd_cell = Math.Min(fMainAdd_cell, var_cell.t);
                    }
                    print_Line var_line;
                    foreach (DictionaryEntry var_t in m_saLine0)
                    {
                        var_line = (print_Line)var_t.Value;
                        if (var_line.t >= m_topStart
                            && var_line.t <= m_bottomEnd) fMainAdd_line = Math.Min(fMainAdd_line, var_line.t);
                    }
                }
            }
            // Header, then body, then footer. Each call does its own background, border and text
            // passes, so a later part can paint over an earlier one where they overlap.
            PrintPart(e, 1, m_topStart, m_bottomEnd, fMainAdd_cell, fMainAdd_line);
            PrintPart(e, 0, m_topStart, m_bottomEnd, fMainAdd_cell, fMainAdd_line);
            PrintPart(e, 2, m_topStart, m_bottomEnd, fMainAdd_cell, fMainAdd_line);
            // Incremented after drawing, so this page's items were shifted using its own page
            // number.
            currentPageNumber++;

            // The check uses the window end just printed, so the next PrintPage call continues
            // from that point.
            e.HasMorePages = HasMorePage(m_bottomEnd);
        }
    }
}
