/*
 * Checks that every data row of the active spreadsheet names a known person and responsibility
 * center, and turns each row into a code list whose positions follow the sheet rows. CheckRY and
 * CheckZRZX find the first data row through HeadRow, let ReadCodes fill m_listRY and m_listZRZX,
 * and report mismatches through ShowBadRows. CheckZRZX leaves its list alone once m_listRY holds
 * entries, so running CheckRY first fixes the row order for both lists.
 */
using System;
using System.Collections;
using Microsoft.Office.Interop.Owc11;

namespace VELRETRO
{
    public partial class ClassBBSave
    {
        /// <summary>
        /// 核对个人：逐个数据行取人员（人员代码列，没有时按人员姓名列查代码）放进 m_listRY，
        /// 同行的责任中心放进 m_listZRZX；第 0 项是表头下第一行（SaveDB_R 的行序）。有对不上的行时返回 false
        /// </summary>
        private static bool CheckRY(ArrayList bgdysx)
        {
            // Both reads share one bad list, so a mismatch in either column fails the check and
            // all mismatches appear in one message.
            ArrayList bad = new ArrayList();
            long firstRow = HeadRow(bgdysx) + 1;
            ReadCodes(bgdysx, "人员代码", "人员姓名", " select gh, xm from " + m_stRYDY, firstRow, m_listRY, bad);
            ReadCodes(bgdysx, "责任中心代码", "责任中心名称", " select bm, mc from " + m_stZRZX, firstRow, m_listZRZX, bad);
            ShowBadRows(bad);
            return bad.Count == 0;
        }

        /// <summary>
        /// 核对科室：逐行取责任中心代码（没有代码列时按名称列查代码）放进 m_listZRZX；第 0 项是表头最后一行
        /// （SaveDB_K 的行序）。按个人保存时 CheckRY 已按个人的行序填好，不再重填
        /// </summary>
        private static bool CheckZRZX(ArrayList bgdysx)
        {
            // Person mode already filled m_listZRZX starting at the first data row; refilling here
            // would shift every entry by one.
            if (m_listRY.Count > 0) return true;
            ArrayList bad = new ArrayList();
            long headRow = HeadRow(bgdysx);
            ReadCodes(bgdysx, "责任中心代码", "责任中心名称", " select bm, mc from " + m_stZRZX, headRow + 1, m_listZRZX, bad);
            // The empty entry at index 0 stands for the head row itself, so index k matches sheet
            // row headRow + k; with headRow 5, m_listZRZX[1] belongs to row 6.
            m_listZRZX.Insert(0, "");
            ShowBadRows(bad);
            return bad.Count == 0;
        }

        /// <summary>
        /// 表头最后一行（绝对行号，同 SaveDB_K/SaveDB_R 的 m_iminRow）
        /// </summary>
        private static long HeadRow(ArrayList bgdysx)
        {
            long headRow = 0;
            foreach (BGDYSX sx in bgdysx)
            {
                // The number after the dash plus one is a candidate, and the largest wins: entries
                // '2-3' and '4-1' give max(4, 2) = 4. Entries without a dash are skipped, and with
                // none the result is 0.
                int j = sx.DYBH.IndexOf("-");
                if (j != -1) headRow = Math.Max(headRow, Convert.ToInt32(sx.DYBH.Substring(j + 1)) + 1);
            }
            return headRow;
        }

        /// <summary>
        /// 从 firstRow 到已用区域末行读代码列（属性 codeSx），没有代码列时读名称列（nameSx）并按 sql（代码, 名称）换成代码；
        /// 空行和合计行放空串，对不上的行放空串并记进 bad
        /// </summary>
        private static void ReadCodes(ArrayList bgdysx, string codeSx, string nameSx, string sql, long firstRow, ArrayList list, ArrayList bad)
        {
            long colCode = 0, colName = 0;
            foreach (BGDYSX sx in bgdysx)
            {
                int j = sx.DYBH.IndexOf("-");
                // Only column-direction entries with a dash count; the number before the dash is
                // the sheet column.
                if (j == -1 || sx.HLFX != "列") continue;
                if (sx.DYSX == codeSx) colCode = Convert.ToInt32(sx.DYBH.Substring(0, j));
                if (sx.DYSX == nameSx) colName = Convert.ToInt32(sx.DYBH.Substring(0, j));
            }
            list.Clear();
            // Neither column exists, so the list stays empty and no row is flagged.
            if (colCode == 0 && colName == 0) return;
            Hashtable names = new Hashtable();
            Hashtable codes = new Hashtable();
            Global.FillHashTable(codes, sql);
            foreach (DictionaryEntry e in codes) names[e.Value] = e.Key;

            Worksheet sheet = axSpreadsheet != null ? axSpreadsheet.ActiveSheet : axSpreadsheetclass.ActiveSheet;
            int lastRow = sheet.UsedRange.Rows.Count;
            // Exactly one entry is added per row, blank or not, so list positions stay in step
            // with sheet rows.
            for (long row = firstRow; row <= lastRow; row++)
            {
                string cell = Global.CacuCellfromNum("A", colCode != 0 ? colCode : colName, 0, row);
                string text = Convert.ToString(sheet.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault)).Trim();
                string code = "";
                // Empty or total rows pass with an empty code. A code column wins over a name
                // column when both exist. Any other text is recorded as cell and text.
                if (Global.Ignore(text)) { }
                else if (colCode != 0 && codes.ContainsKey(text)) code = text;
                else if (colCode == 0 && names.ContainsKey(text)) code = (string)names[text];
                else bad.Add(cell + "：" + text);
                list.Add(code);
            }
        }

        private static void ShowBadRows(ArrayList bad)
        {
            if (bad.Count > 0 && Global.m_bShowError)
                new FormMsgBox("下列单元格的人员或责任中心对不上：", string.Join(";\r\n", (string[])bad.ToArray(typeof(string)))).ShowDialog();
        }
    }
}
