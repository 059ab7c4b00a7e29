/*
 * Evaluates parts of a formula language by running generated SQL against temporary tables. Each
 * intermediate value is either a number held as a string or the name of a temp table with zrzx,
 * rygh and sj columns. GetSqlWhere turns the /K, /R and /X filter parts of a formula into helper
 * tables and a combined WHERE clause. The aggregate helpers (operate_Averagef and its siblings)
 * reduce a filtered table to one value. operate_gs applies one binary operator to two operands and
 * hands table operands to the operate_calcu_* routines. The operate_by and operate_bl routines
 * write per-object shares of a total. All of them share m_random for unique table names, the g_bzb
 * flag, and the stb_ks, m_strKHDY and m_strKHRY tables.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient;
using DevExpress.XtraGrid.Columns;
using Microsoft.Office.Interop;
using DevExpress.XtraEditors;
using System.Drawing.Imaging;
using DevExpress.XtraGrid;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System.Management;

namespace VELRETRO
{
    public partial class ClassYYBB
    {
        /// <summary>
        /// Creates a fresh per-person result table and returns its name. Incrementing m_random
        /// first gives each call a new suffix, so tables from earlier steps are never overwritten.
        /// </summary>
        private static string CreateTB_gr()
        {
            ClassYYBB.m_random++;
            string stb = Global.GetTempTableName() + ClassYYBB.m_random;
            string strSQL = " create table " + stb + "(zrzx varchar(50),rygh varchar(50),sj float default 0) ";
            // With g_bzb set, the table also gets tdatetime and zy columns. operate_calcu_tn and
            // operate_calcu_nt copy those columns through their sz suffix, so their column lists
            // match this layout.
            if (ClassYYBB.g_bzb)
                strSQL = " create table " + stb + "(zrzx varchar(50),rygh varchar(50),sj float default 0,tdatetime varchar(50),zy varchar(500)) ";
            Global.ExecuteSQL(strSQL);
            return stb;
        }
        /// <summary>
        /// Creates an item-level table (xmbm, zrzx, rygh, sj) under a new m_random suffix.
        /// operate_Countv and operate_Sumf use it.
        /// </summary>
        private static string CreateTB_xm()
        {
            ClassYYBB.m_random++;
            string stb = Global.GetTempTableName() + ClassYYBB.m_random;
            string strSQL = " create table " + stb + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
            Global.ExecuteSQL(strSQL);
            return stb;
        }
        //字符串值转义
        private static string EscapeSqlText(string value)
        {
            // A null value comes back as null. Otherwise each single quote is doubled so the value
            // can sit inside a quoted SQL literal, for example a'b becomes a''b.
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
        /**************************************函数*************************/

        private static void splitItem(string org, ArrayList sa, string split)
        {
            // Collects the distinct operands of expression org that begin with the split prefix,
            // stores them without that prefix and keeps their first-seen order. Tokens come from
            // read, which advances startIndex. A trailing "!" is appended so the last token is
            // terminated. Operator tokens found in oper are skipped, and an empty token ends the
            // loop. For example, with split "\x", the token \x101 adds 101 to sa, and a second
            // \x101 adds nothing.
            string oper = "$^+-*/()!";
            int startIndex = 0;
            while (true)
            {
                if (startIndex < org.Length)
                {
                    string sread = read(ref startIndex, org + "!");
                    if (sread == "")
                        break;
                    if (oper.IndexOf(sread) != -1)
                        continue;
                    if (sread.IndexOf(split) == 0)
                    {
                        string item = sread.Substring(split.Length);
                        if (!sa.Contains(item))
                            sa.Add(item);
                    }
                }
                else
                    break;
            }
        }
        //设置常数
        private static void SetConstSJ(string stb, string type, string sj)
        {
            // Writes the constant sj for every unit (BM from m_strKHDY) when type is "ks", or for
            // every person (zrzx, gh from m_strKHRY) otherwise. The sj text is placed into the SQL
            // as written. Nothing is written while g_bzb is set.
            if (ClassYYBB.g_bzb)
                return;
            string strSQL;
            if (type == "ks")
                strSQL = " insert into " + stb + " (zrzx,sj ) select BM , " + sj + " from " + ClassYYBB.m_strKHDY;
            else
                strSQL = " insert into " + stb + " (zrzx,rygh,sj ) select  zrzx ,gh, " + sj + " from " + ClassYYBB.m_strKHRY;
            Global.ExecuteSQL(strSQL);
        }
        //补充常数
        private static void FillConstSJ(string stb, string type, string sj)
        {
            // Like SetConstSJ, but only adds rows that are not already in stb. Units are matched
            // on bm, and people on the concatenation zrzx+gh against zrzx+rygh, so existing values
            // are kept and only gaps get the constant.
            if (ClassYYBB.g_bzb)
                return;
            string strSQL;
            if (type == "ks")
                strSQL = " insert into " + stb + " (zrzx,sj) select BM , " + sj + " from " + ClassYYBB.m_strKHDY + " where   bm not in (select zrzx from " + stb + ")";
            else
                strSQL = " insert into " + stb + " (zrzx,rygh,sj ) select zrzx ,gh, " + sj + " from " + ClassYYBB.m_strKHRY + " where  zrzx+gh not in (select zrzx+rygh from " + stb + ")";
            Global.ExecuteSQL(strSQL);
        }
        //删除数据
        private static void DeleteSJ(string stb, string type)
        {
            // Empties stb. Both branches issue the same delete, so type does not change the
            // result.
            string strSQL;
            if (type == "ks")
                strSQL = " delete from " + stb;
            else
                strSQL = " delete from  " + stb;
            Global.ExecuteSQL(strSQL);
        }
        //部分方程
        public static string GetSqlWhere(string sf, string kjq)
        {
            // Convenience overload for callers that need only the combined condition. The four
            // per-part outputs are received into locals and then dropped.
            string tbxm = "";
            string sqlk = "";
            string sqlr = "";
            string sqlx = "";
            return ClassYYBB.GetSqlWhere(sf, kjq, ref sqlk, ref sqlx, ref sqlr, ref tbxm);
        }
        //部分方程
        public static string GetSqlWhere(string sf, string kjq, ref string sqlk, ref string sqlx, ref string sqlr, ref string tbxm)
        {
            // Builds three conditions and joins them with "and": sqlk on unit (zrzx) from the /K
            // parts, sqlr on unit plus person from the /R parts, and sqlx on item (xmbm) from the
            // /X parts. A part that is absent becomes " 1=1 ". A /L level filter with no value, or
            // one that yields the "(1=1" clause, makes the method return "1=2" at once. In that
            // early case the later ref outputs keep their incoming values.
            ArrayList zql = new ArrayList();
            string strTable = Global.str_ys_yszb;
            string strTableZRZX = Global.str_ys_zrzx;
            string strSql;
            //按第一个函数主体 KS函数
            Global.GetFormulaPart(sf, "/K", "/", zql);
            // Each /K entry changes the ks table in turn. An empty entry resets it to every bm in
            // the unit table. A /L entry adds the matching units. A tb_ entry switches ks to that
            // table. Otherwise the entry is a comma list of units.
            if (zql.Count > 0)
            {
                // The /K helper table name uses the fixed "_ks" suffix rather than m_random.
                string ks = Global.GetTempTableName() + "_ks";
                strSql = " create table " + ks + " ( zrzx varchar(50))";
                Global.ExecuteSQL(strSql);
                for (int index = 0; index < zql.Count; ++index)
                {
                    string item = zql[index].ToString().Trim();
                    // Backslash forms \L and \V are normalised to /L and /V, so the /L test below
                    // also matches entries written with a backslash.
                    item = item.Replace("\\L", "/L");
                    item = item.Replace("\\V", "/V");
                    bool bSetRelated = false;
                    // A "^" anywhere in the entry marks it as "this unit only", without expanding
                    // to sub-units. Only the first character is then dropped. Later list elements
                    // may still carry their own leading "^", which is stripped below.
                    if (item.IndexOf("^") != -1)
                    {
                        bSetRelated = true;
                        item = item.Substring(1);
                    }
                    if (item == "")
                    {
                        strSql = " delete from " + ks;
                        Global.ExecuteSQL(strSql);
                        strSql = " insert into " + ks + " select bm from " + strTableZRZX;
                        Global.ExecuteSQL(strSql);
                        continue;
                    }
                    // GetLV splits the entry into a level (lv) and a value (vt). GetSubSql then
                    // builds the filter for the category named by its first argument.
                    if (item.Contains("/L") == true)
                    {
                        string lv = "";
                        string vt = "";
                        Global.GetLV(item, ref lv, ref vt);
                        if (vt == "")
                        {
                            return "1=2";
                        }
                        string strWhere = Global.GetSubSql("责任中心", lv, vt, "");
                        strSql = " select bm from " + strTableZRZX + " where " + strWhere;
                        // The filter is compared after trimming, so "(1=1" with surrounding spaces
                        // still triggers the "1=2" return.
                        if (string.Equals(strWhere.Trim(), "(1=1"))
                        {
                            return "1=2";
                        }
                        // Delete-then-insert keeps ks free of duplicate zrzx when entries overlap.
                        // The same pattern is used for every list element below.
                        Global.ExecuteSQL(" delete from " + ks + " where zrzx in (" + strSql + ") ");
                        Global.ExecuteSQL(" insert into " + ks + " " + strSql + " ");
                        continue;
                    }
                    int tbIndex = item.IndexOf("tb_");
                    if (tbIndex != -1)
                    {

                        // An entry naming an existing tb_ table replaces the helper table
                        // entirely. The final sqlk then selects zrzx from that table. Units
                        // already added to the previous ks table are no longer referenced.
                        ks = item;
                        continue;
                    }
                    else
                    {
                        // Empty elements from doubled or trailing commas are skipped. For example,
                        // "1001,,1002," yields 1001 and 1002.
                        foreach (string part in item.Split(new char[]{ ',' }))
                        {
                            if (part.Trim() == "")
                            {
                                continue;
                            }
                            else
                            {
                                string zrzx = part.Trim();
                                if (bSetRelated)
                                {
                                    if (zrzx[0] == '^')
                                        zrzx = zrzx.Substring(1);
                                    strSql = " delete from " + ks + " where zrzx ='" + EscapeSqlText(zrzx) + "'";
                                    Global.ExecuteSQL(strSql);
                                    strSql = " insert into " + ks + " values('" + EscapeSqlText(zrzx) + "')";
                                    Global.ExecuteSQL(strSql);
                                }
                                else
                                {
                                    //这个函数是用来看这个类型的 父子关系从表 在这个父子关系从表里面推出其子表的
                                    string subzrzx = Global.GetSubZRZX(zrzx, strTableZRZX);
                                    // GetSubZRZX returns the name of a table holding the given
                                    // unit's sub-units. Each of them is added with the same
                                    // delete-then-insert step.
                                    ArrayList sazrzx = new ArrayList();
                                    Global.FillArrayList1(sazrzx, " select zrzx from " + subzrzx);
                                    foreach (string subsqzrzx in sazrzx)
                                    {
                                        strSql = " delete from " + ks + " where zrzx ='" + EscapeSqlText(subsqzrzx) + "'";
                                        Global.ExecuteSQL(strSql);
                                        strSql = " insert into " + ks + " values('" + EscapeSqlText(subsqzrzx) + "')";
                                        Global.ExecuteSQL(strSql);
                                    }
                                }
                            }
                        }
                    }
                }
                // sqlk points at whichever table ks names at this point, including a tb_ table
                // chosen by a /K entry.
                sqlk = " zrzx in ( select zrzx from " + ks + ") ";
            }
            else
                sqlk = " 1=1 ";

            // zql is passed again for the /R parts.
            Global.GetFormulaPart(sf, "/R", "/", zql);
            if (zql.Count > 0)
            {
                string ry = Global.GetTempTableName() + "_ry";
                strSql = " create table " + ry + " ( zrzx varchar(50),rygh varchar(50))";
                Global.ExecuteSQL(strSql);
                for (int index = 0; index < zql.Count; ++index)
                {
                    // An empty /R entry loads every (zrzx, gh) pair from str_t_khry. Entries after
                    // it in zql can still add to or replace rows.
                    if (zql[index].ToString().Trim() == "")
                    {
                        strSql = " delete from " + ry;
                        Global.ExecuteSQL(strSql);
                        strSql = " insert into " + ry + " select zrzx,gh from " + Global.str_t_khry;
                        Global.ExecuteSQL(strSql);
                        continue;
                    }
                    // The whole entry is handed to GetLV. Its "责任个人" filter is applied to
                    // str_t_khry, so the people added are those rows together with their zrzx.
                    if (zql[index].ToString().Trim().IndexOf("/L") != -1)
                    {
                        string lv = "";
                        string vt = "";
                        Global.GetLV(zql[index].ToString().Trim(), ref lv, ref vt);
                        if (vt == "")
                        {
                            return "1=2";
                        }
                        string strWhere = Global.GetSubSql("责任个人", lv, vt, "");
                        if (strWhere.Trim() == "(1=1")
                        {
                            return "1=2";
                        }
                        // People are matched on zrzx+' '+rygh. The space separator stops different
                        // pairs from forming the same concatenated key.
                        strSql = " delete from " + ry + " where zrzx+' '+rygh in (select zrzx+' '+gh from " + Global.str_t_khry + " where " + strWhere + " )";
                        Global.ExecuteSQL(strSql);
                        strSql = " insert into " + ry + " select zrzx,gh from " + Global.str_t_khry + " where " + strWhere;
                        Global.ExecuteSQL(strSql);
                        continue;
                    }
                    // A comma list names person numbers. Each gh removes any earlier rows for that
                    // number and then re-adds every str_t_khry row with that gh, so one person can
                    // appear under several units.
                    foreach (string part in zql[index].ToString().Trim().Split(new char[]
                    {
                        ','
                    }))
                    {
                        string gh = part.Trim();
                        if (!(gh == ""))
                        {
                            strSql = " delete from " + ry + " where rygh ='" + EscapeSqlText(gh) + "'";
                            Global.ExecuteSQL(strSql);
                            strSql = " insert into " + ry + " select zrzx,gh from " + Global.str_t_khry + " where gh='" + EscapeSqlText(gh) + "'";
                            Global.ExecuteSQL(strSql);
                        }
                    }
                }
                // The condition compares the caller's zrzx and rygh columns against the pairs
                // collected in the ry table.
                sqlr = " zrzx+' '+rygh in ( select zrzx+' '+rygh from " + ry + ") ";
            }
            else
            {
                sqlr = " 1=1 ";
            }
            // The tbxm name is returned through the ref parameter even when there is no /X part.
            // In that case the table is never created here.
            tbxm = Global.GetTempTableName() + "_xm";
            //这个函数主要是针对x
            Global.GetFormulaPart(sf, "/X", "/", zql);
            // /X entries have no empty-entry reset and no tb_ handling. Each entry is either a /L
            // item filter or a comma list of item codes.
            if (zql.Count > 0)
            {
                strSql = " create table " + tbxm + " ( xmbm varchar(50))";
                Global.ExecuteSQL(strSql);
                for (int index = 0; index < zql.Count; ++index)
                {
                    if (zql[index].ToString().Trim().IndexOf("/L") != -1)
                    {
                        string lv = "";
                        string vt = "";
                        Global.GetLV(zql[index].ToString().Trim(), ref lv, ref vt);
                        if (vt == "")
                        {
                            return "1=2";
                        }
                        string strWhere = Global.GetSubSql("考核项目", lv, vt, "");
                        if (strWhere.Trim() == "(1=1")
                        {
                            return "1=2";
                        }
                        // Level-filtered items are taken as bm from str_ys_yszb, using the "考核项目"
                        // filter.
                        strSql = " select bm from " + strTable + " where " + strWhere;
                        Global.ExecuteSQL(" delete from " + tbxm + " where xmbm in (" + strSql + ") ");
                        Global.ExecuteSQL(" insert into " + tbxm + " " + strSql + " ");
                        continue;
                    }
                    foreach (string part in zql[index].ToString().Trim().Split(new char[]{ ',' }))
                    {
                        string xmbm = part.Trim();
                        if (xmbm == "")
                        {
                            continue;
                        }
                        strSql = " delete from " + tbxm + " where xmbm ='" + EscapeSqlText(xmbm) + "'";
                        Global.ExecuteSQL(strSql);
                        strSql = " insert into " + tbxm + " values('" + EscapeSqlText(xmbm) + "')";
                        Global.ExecuteSQL(strSql);
                    }
                }
                sqlx = " xmbm in ( select xmbm from " + tbxm + ") ";
            }
            else
            {
                sqlx = " 1=1 ";
            }
            // Example: with only a /K part present, the result is " zrzx in ( select zrzx from
            // <ks> )  and  1=1  and  1=1 ".
            return string.Concat(new string[] { sqlk, " and ", sqlr, " and ", sqlx });
        }
        //求平均
        private static string operate_Averagef(string by, bool ks, string kjq 
            )
        {
            // by is either a bare table name or "table;filter". The text after the first ";" goes
            // through the two-argument GetSqlWhere. For example, "tb_a;/K1001" averages sj in tb_a
            // where zrzx belongs to unit 1001 or its sub-units.
            string strF = "";
            string strTable;
            if (by.IndexOf(";") == -1)
            {
                strF = "";
                strTable = by;
            }
            else
            {
                strTable = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strF = " where " + ClassYYBB.GetSqlWhere(by, kjq);
            }
            // The average comes back as text through GetSingValueDouble, so callers keep it as a
            // numeric operand.
            string strSql = " select avg(sj) from " + strTable + " " + strF;
            return Global.GetSingValueDouble(strSql).ToString();
        }
        //求合计
        private static string operate_Countf(string by, bool ks, string kjq)
        {
            // Same input form as operate_Averagef, but the result is sum(sj) of the filtered rows,
            // not a row count.
            string strF = "";
            string strTable;
            if (by.IndexOf(";") == -1)
            {
                strF = "";
                strTable = by;
            }
            else
            {
                strTable = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strF = " where " + ClassYYBB.GetSqlWhere(by, kjq);
            }
            string strSql = " select sum(sj) from " + strTable + " " + strF;
            return Global.GetSingValueDouble(strSql).ToString();
        }

        private static string operate_Countv(string by, bool ks, string kjq)
        {
            // Unlike the scalar aggregates, this returns a table: one row per zrzx holding xmbm
            // 'count', a blank rygh, and the number of matching rows as sj.
            string strTableTemp = CreateTB_xm();
            string strF = "";
            string strTable;
            if (by.IndexOf(";") == -1)
            {
                strF = "";
                strTable = by;
            }
            else
            {
                strTable = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strF = " where " + ClassYYBB.GetSqlWhere(by, kjq);
            }
            // With no ";" in by, strF is empty, so every row of the source table is counted.
            string strSql = " insert into "+strTableTemp+" select  'count',zrzx, ' ',count(*) from " + strTable +" "+ strF + " group by zrzx ";
            Global.ExecuteSQL(strSql);

            return strTableTemp;
        }
        //求和
        private static string operate_Sumf(string by, bool ks, string kjq)
        {
            string strF = "";
            string strTable;
            if (by.IndexOf(";") == -1)
            {
                strF = "";
                strTable = by;
            }
            else
            {
                strTable = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strF = " where " + ClassYYBB.GetSqlWhere(by, kjq);
            }
            // The table part is wrapped as a "/X####=" formula and passed to CacuGS with a fresh
            // item table. The sum is then taken over the table name CacuGS returns, not the
            // original table.
            strTable = "/X####=" + strTable;
            string tbname = CreateTB_xm();
            // The filter built from the text after ";" is applied to the result table, so that
            // table must carry the columns the filter names.
            tbname = CacuGS(strTable, tbname, kjq, ks, null);//把strTable当考核数据公式来求
            string strSql = " select sum(sj) from " + tbname + " " + strF;
            return Global.GetSingValueDouble(strSql).ToString();
        }
        //各种计算 1K2
        private static string operate_gs(string a, string theta, string b, string type, bool bzb)
        {
            // The g_bzb flag is shared: setting it here changes the table layout and column lists
            // used by every later helper call.
            ClassYYBB.g_bzb = bzb;
            bool isnuma = ClassYYBB.IsDigit(a);
            bool isnumb = ClassYYBB.IsDigit(b);
            double aa = 0.0;
            double bb = 0.0;
            double cc = 0.0;
            if (isnuma)
                aa = Convert.ToDouble(a);
            if (isnumb)
                bb = Convert.ToDouble(b);
            // Two numeric operands are folded at once and the result is returned as a number
            // string. For example, "3" ^ "2" gives "9", and "5" / "0" gives "0" instead of an
            // error. Any operator other than ^ * - + / throws.
            if (isnuma && isnumb)
            {
                switch (theta[0])
                {
                    case '^':
                        cc = Math.Pow(aa, bb);
                        // Results of ^ beyond ±1e200 throw an ArgumentException, so very large
                        // exponent results never flow into later steps.
                        if (cc > Math.Pow(10.0, 200.0))
                        {
                            cc = 0.0;
                            throw new ArgumentException("指数运算不合法!");
                        }
                        if (cc < -Math.Pow(10.0, 200.0))
                        {
                            cc = 0.0;
                            throw new ArgumentException("指数运算不合法!");
                        }
                        break;
                    case '*':
                        cc = aa * bb;
                        break;
                    case '-':
                        cc = aa - bb;
                        break;
                    case '+':
                        cc = aa + bb;
                        break;
                    case '/':
                        // Dividing by zero yields 0 rather than infinity.
                        if (bb == 0.0)
                            cc = 0.0;
                        else
                            cc = aa / bb;
                        break;
                    default:
                        throw new ArgumentException("未知符号");
                }
                return Convert.ToString(cc);
            }
            else
            {
                string strTempTable;
                // Exactly one operand is a number. A "ks" or "gr" table is created and filled by
                // operate_calcu_tn or operate_calcu_nt, depending on which side holds the tb_
                // table. The number keeps its position in the expression, so 10 - tb_x gives
                // 10-sj.
                if ((isnuma || isnumb))
                {
                    if (type == "ks")
                        strTempTable = ClassYYBB.CreateTB_ks();
                    else
                        strTempTable = ClassYYBB.CreateTB_gr();
                    if (a.IndexOf("tb_") != -1 || b.IndexOf("tb_") != -1)
                    {
                        if (a.IndexOf("tb_") != -1)
                            ClassYYBB.operate_calcu_tn(strTempTable, a, b, theta, type);
                        else
                            ClassYYBB.operate_calcu_nt(strTempTable, a, b, theta, type);
                    }
                    // If neither operand contains "tb_", the new table is returned empty.
                    return strTempTable;
                }
                else
                {
                    // Neither operand is a number. Only the case where both are tb_ tables fills
                    // the new table, through operate_calcu_tt.
                    if (type == "ks")
                        strTempTable = ClassYYBB.CreateTB_ks();
                    else
                        strTempTable = ClassYYBB.CreateTB_gr();
                    if (a.IndexOf("tb_") != -1 && b.IndexOf("tb_") != -1)
                        ClassYYBB.operate_calcu_tt(strTempTable, a, b, theta, type);
                    return strTempTable;
                }
            }
        }
        /// <summary>
        /// Unit-level variant of operate_gs used with report data. Results always go into a "ks"
        /// table. Besides numbers and tb_ tables, operands may be report-cell references containing
        /// ":". tbzrzx limits the units that are read, and each entry of sakjq selects one data
        /// table.
        /// </summary>
        private static string operate_gs(string a, string theta, string b, string tbzrzx, ArrayList sakjq)
        {
            bool isnuma = ClassYYBB.IsDigit(a);
            bool isnumb = ClassYYBB.IsDigit(b);
            double aa = 0.0;
            double bb = 0.0;
            double cc = 0.0;
            if (isnuma)
                aa = Convert.ToDouble(a);
            if (isnumb)
                bb = Convert.ToDouble(b);
            // The "\x" prefix is added after the IsDigit checks. From here on it is what marks an
            // operand as a cell reference for the dispatch below.
            if (a.IndexOf(":") != -1)
            {
                a = "\\x" + a;
            }
            if (b.IndexOf(":") != -1)
            {
                b = "\\x" + b;
            }
            // Numeric folding follows the same rules as the other overload: the ±1e200 bound on ^,
            // 0 for division by zero, and an exception for unknown operators.
            if (isnuma && isnumb)
            {
                switch (theta[0])
                {
                    case '^':
                        cc = Math.Pow(aa, bb);
                        if (cc > Math.Pow(10.0, 200.0))
                        {
                            cc = 0.0;
                            throw new ArgumentException("指数运算不合法!");
                        }
                        if (cc < -Math.Pow(10.0, 200.0))
                        {
                            cc = 0.0;
                            throw new ArgumentException("指数运算不合法!");
                        }
                        break;
                    case '*':
                        cc = aa * bb;
                        break;
                    case '-':
                        cc = aa - bb;
                        break;
                    case '+':
                        cc = aa + bb;
                        break;
                    case '/':
                        if (bb == 0.0)
                            cc = 0.0;
                        else
                            cc = aa / bb;
                        break;
                    default:
                        throw new ArgumentException("未知符号");
                }
                return Convert.ToString(cc);
            }
            else
            {
                string strTempTable;
                // One numeric operand: a tb_ table is handled before a cell reference. The operand
                // order passed on keeps subtraction and division the right way round.
                if (isnuma || isnumb)
                {
                    strTempTable = ClassYYBB.CreateTB_ks();
                    if (a.IndexOf("tb_") != -1 || b.IndexOf("tb_") != -1)
                    {
                        if (a.IndexOf("tb_") != -1)
                            ClassYYBB.operate_calcu_tn(strTempTable, a, b, theta, "ks");
                        else
                            ClassYYBB.operate_calcu_nt(strTempTable, a, b, theta, "ks");
                    }
                    else if (a.IndexOf("\\x") != -1 || b.IndexOf("\\x") != -1)
                    {
                        // The "\x" operand is read from the report data tables by operate_calcu_in
                        // or operate_calcu_ni.
                        if (a.IndexOf("\\x") != -1)
                            ClassYYBB.operate_calcu_in(strTempTable, a, b, theta, "ks", tbzrzx, sakjq);
                        else
                            ClassYYBB.operate_calcu_ni(strTempTable, a, b, theta, "ks", tbzrzx, sakjq);
                    }
                    return strTempTable;
                }
                else
                {
                    // With no numeric operand, the routine is chosen by which side is a tb_ table:
                    // both (tt), left only (ti), right only (it), or neither, meaning two cell
                    // references (ii).
                    strTempTable = ClassYYBB.CreateTB_ks();
                    if (a.IndexOf("tb_") != -1 && b.IndexOf("tb_") != -1)
                        ClassYYBB.operate_calcu_tt(strTempTable, a, b, theta, "ks");
                    else if (a.IndexOf("tb_") != -1)
                        ClassYYBB.operate_calcu_ti(strTempTable, a, b, theta, "ks", tbzrzx, sakjq);
                    else if (b.IndexOf("tb_") != -1)
                        ClassYYBB.operate_calcu_it(strTempTable, a, b, theta, "ks", tbzrzx, sakjq);
                    else
                        ClassYYBB.operate_calcu_ii(strTempTable, a, b, theta, "ks", tbzrzx, sakjq);
                    return strTempTable;
                }
            }
        }
        //单项公式
        private static void operate_by(string stb, string by, string typefp, string kslx)
        {
            // Writes each unit's share of the by expression into stb. With no \x items, every unit
            // gets 1 through SetConstSJ.
            ArrayList sa = new ArrayList();
            ClassYYBB.splitItem(by, sa,"\\x");
            if (sa.Count <= 0)
                ClassYYBB.SetConstSJ(stb, "ks", "1");
            else
            {
                // The pivot table has one float column per item, named "x" plus the item code.
                // Each stb_ks row puts its sj into the column of its own xmbm and 0 into the
                // others.
                ClassYYBB.m_random++;
                string stemp = Global.GetTempTableName() + ClassYYBB.m_random;
                string strSql = " create table " + stemp + " (zrzx varchar(50)";
                for (int index = 0; index < sa.Count; ++index)
                    strSql = strSql + ",x" + sa[index] + " float default 0 ";
                string strCreate = strSql + ")";
                Global.ExecuteSQL(strCreate);
                string strInsert = " insert into " + stemp + " select zrzx ";//bm is zrzx
                for (int index = 0; index < sa.Count; ++index)
                    strInsert = strInsert + ", case when  xmbm ='" + EscapeSqlText(sa[index].ToString()) + "' then  sj  else 0  end ";
                string strInsertFrom = strInsert + " from " + ClassYYBB.stb_ks;
                Global.ExecuteSQL(strInsertFrom);
                by = by.Replace("\\x", "x");
                // by is rewritten from \x101 to x101 so that it names the pivot columns, for
                // example sum(x101+x102).
                string strSql1 = " select sum(" + by + ") from " + stemp;
                double totalsum = Global.GetSingValueDouble(strSql1);
                // The total is taken over every row of the pivot. If it is within 1e-5 of zero,
                // every unit gets a constant 1 instead, which avoids dividing by zero.
                if (Math.Abs(totalsum) <= 1E-05)
                    ClassYYBB.SetConstSJ(stb, "ks", "1");
                else
                {
                     // Only units whose typefp column equals kslx are written. Each gets its group
                     // sum divided by the overall total. Example: a total of 200 and a unit sum of
                     // 50 give 0.25. Because the total also includes units outside the filter, the
                     // written shares can add up to less than 1.
                     strSql = " insert into " + stb + " select zrzx,sum(" +
                             by + ")/(" + (totalsum).ToString() + ") from " + stemp + "  where zrzx in ( select bm from " + ClassYYBB.m_strKHDY + " where " +//再次做一次分解 指数 每个考核对象的costsum/totalsum  means 某考核对象当指标的比例
                             typefp + "='" + EscapeSqlText(kslx) + "') group by zrzx ";
                    Global.ExecuteSQL(strSql);
                }
            }
        }
        //单项公式
        private static void operate_by(string stb, string by, string typekhdy, string kslx, string typefp, string rylx, string ry)
        {
            // Per-person version of the share calculation. Shares are computed per (zrzx, rygh)
            // and can be limited to people whose typefp attribute matches one of the role codes
            // listed in ry.
            ArrayList sa = new ArrayList();
            ClassYYBB.splitItem(by, sa,"\\x");
            if (sa.Count <= 0)
            {
                ClassYYBB.SetConstSJ(stb, "gr", "1");
            }
            else
            {
                ClassYYBB.m_random++;
                string stemp = Global.GetTempTableName() + ClassYYBB.m_random;
                string strSql = " create table " + stemp + " (zrzx varchar(50),rygh varchar(50) ";
                for (int index = 0; index < sa.Count; ++index)
                    strSql = strSql + ",x" + sa[index] + " float default 0 ";
                string strCreate = strSql + ")";
                Global.ExecuteSQL(strCreate);
                string strInsert = " insert into " + stemp + " select zrzx,rygh ";
                for (int index = 0; index < sa.Count; ++index)
                    strInsert = strInsert + ", case when  xmbm ='" + EscapeSqlText(sa[index].ToString()) + "' then  sj  else 0  end ";
                string strInsertFrom = strInsert + " from " + ClassYYBB.stb_ks;
                Global.ExecuteSQL(strInsertFrom);
                // The grouped copy goes into stemp+"1" via select-into. Every per-person column
                // sum gets 1e-10 added, so a person with no data still holds a tiny non-zero
                // value.
                strSql = "  select zrzx,rygh ";
                for (int index = 0; index < sa.Count; ++index)
                    strSql = strSql + ", sum(x" + sa[index] + ")+1e-10 x" + sa[index] + "  ";
                string strSumInto = strSql + "   into " + stemp + "1 from " + stemp + " group by zrzx,rygh";
                Global.ExecuteSQL(strSumInto);
                // From here stemp refers to the grouped table, not the raw pivot.
                stemp = stemp + "1";
                by = by.Replace("\\x", "x");
                // Each role code in ry is turned into a role name through str_t_sxdy, under the
                // attribute returned by GetSXItem_reverse. The clause starts from " 1=2 " so that
                // each name can be appended with " or ".
                string[] src = ry.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string subjbh = Global.GetSXItem_reverse("责任个人", typefp);
                string strWhere = " 1=2 ";
                for (int index = 0; index < src.GetLength(0); ++index)
                {
                    string roleName = Global.GetSingValue(" select mc from " + Global.str_t_sxdy + " where dxlx='员工角色' and sxlx='" + EscapeSqlText(subjbh) + "' and dm='" + EscapeSqlText(src[index].Trim()) + "'");
                    strWhere = strWhere + " or " + typefp + "='" + EscapeSqlText(roleName) + "'";
                }
                // An empty role list (for example "" or ",,") means no role filter, so every
                // person in m_strKHRY qualifies.
                if (src.GetLength(0) == 0)
                    strWhere = "1=1";
                // Here the total covers only the filtered people, so their written shares add up
                // to about 1.
                string strSql1 = " select sum(" + by + ") from " + stemp + " where zrzx+' '+rygh in ( select zrzx+' '+gh from " +
                    ClassYYBB.m_strKHRY + " where " + strWhere + ")";
                double totalsum = Global.GetSingValueDouble(strSql1);
                // A total within 1e-5 of zero falls back to a constant 1 for every person.
                if (Math.Abs(totalsum) <= 1E-05)
                {
                    ClassYYBB.SetConstSJ(stb, "gr", "1");
                }
                else
                {
                    // People are matched on zrzx+' '+rygh against zrzx+gh from m_strKHRY. Example:
                    // a filtered total of 80 and one person's sum of 20 give 0.2.
                    string strSql2 = " insert into " + stb + " select zrzx,rygh,sum(" +
                        by + ")/(" + (totalsum).ToString() + ") from " + stemp + " where zrzx+' '+rygh in ( select zrzx+' '+gh from " +
                        ClassYYBB.m_strKHRY + " where " + strWhere + ")    group by zrzx,rygh  ";
                    Global.ExecuteSQL(strSql2);
                }
            }
        }
        //单项公式
        //最经典的指标算法
        private static void operate_bl(string stb, string by, string typefp, string kslx)
        {
            // Same as the unit-level operate_by, except the total is restricted to the same typefp
            // = kslx units as the output. The shares written for those units therefore add up to
            // 1.
            ArrayList sa = new ArrayList();
            ClassYYBB.splitItem(by, sa,"\\x");
            if (sa.Count <= 0)
                ClassYYBB.SetConstSJ(stb, "ks", "1");
            else
            {
                ClassYYBB.m_random++;
                string stemp = Global.GetTempTableName() + ClassYYBB.m_random;
                string strSql = " create table " + stemp + " (zrzx varchar(50)";
                for (int index = 0; index < sa.Count; ++index)
                    strSql = strSql + ",x" + sa[index] + " float default 0 ";
                string strCreate = strSql + ")";
                Global.ExecuteSQL(strCreate);
                string strInsert = " insert into " + stemp + " select zrzx ";
                for (int index = 0; index < sa.Count; ++index)
                    strInsert = strInsert + ", case when  xmbm ='" + EscapeSqlText(sa[index].ToString()) + "' then  sj  else 0  end ";
                string strInsertFrom = strInsert + " from " + ClassYYBB.stb_ks;
                Global.ExecuteSQL(strInsertFrom);
                by = by.Replace("\\x", "x");
                // Example: if units A and B match kslx and their sums are 30 and 10, the total is
                // 40 and the shares written are 0.75 and 0.25.
                string strSql1 = " select sum(" + by + ") from " + stemp + " where zrzx in " +
                    "( select bm from " + ClassYYBB.m_strKHDY + " where " + typefp + "='" + EscapeSqlText(kslx) + "') ";
                double totalsum = Global.GetSingValueDouble(strSql1);
                // A near-zero total for the filtered units gives every unit a constant 1.
                if (Math.Abs(totalsum) <= 1E-05)
                    ClassYYBB.SetConstSJ(stb, "ks", "1");
                else
                {
                    string strSql2 = " insert into " + stb + " select zrzx,sum(" +//条目指标最大的就是 xx/totalsum  这里就直接相除了
                             by + ")/(" + (totalsum).ToString() + ") from " + stemp + "  where zrzx in ( select bm from " + ClassYYBB.m_strKHDY + " where " +
                             typefp + "='" + EscapeSqlText(kslx) + "') group by zrzx ";
                    Global.ExecuteSQL(strSql2);
                }
            }
        }
        //计算中 考核对象为考核，考核人员为个人
        private static void operate_calcu_tn(string stbr, string stb, string snum, string theta, string type)
        {
            // Applies "table theta number" row by row. For example, theta "*" with snum "2" writes
            // sj*(2) for each zrzx, or for each zrzx, rygh when type is not "ks".
            string strSql;
            string sz = "";
            // sz copies tdatetime and zy when g_bzb is set. This matches the extra columns
            // CreateTB_gr adds in that mode.
            if (ClassYYBB.g_bzb)
                sz = ",tdatetime,zy ";
            if (type == "ks")
                strSql = " insert into " + stbr + " select zrzx, sj" + theta + "(" + snum + ") " + sz + " from " + stb;
            else
                strSql = " insert into " + stbr + " select zrzx,rygh, sj" + theta + "(" + snum + ") " + sz + " from " + stb;
            Global.ExecuteSQL(strSql);
        }
        //计算中 考核对象为考核，考核人员为个人
        private static void operate_calcu_nt(string stbr, string snum, string stb, string theta, string type)
        {
            // Mirror of operate_calcu_tn with the number on the left, for example (10)-sj, so
            // non-commutative operators keep their order.
            string strSql;
            string sz = "";
            if (ClassYYBB.g_bzb)
                sz = ",tdatetime,zy ";
            if (type == "ks")
                strSql = " insert into " + stbr + " select zrzx, (" + snum + ")" + theta + "sj " + sz + " from " + stb;
            else
                strSql = " insert into " + stbr + " select zrzx,rygh, (" + snum + ")" + theta + "sj " + sz + " from " + stb;
            Global.ExecuteSQL(strSql);
        }

        //targettable + notation + innertable ,考核考核  
        private static void operate_calcu_ti(string stbr, string stb, string sxm, string theta, string type, string tbzrzx, ArrayList sakjq)
        {
            // Evaluates "table theta item". The item operand is first turned into a table with the
            // same row layout, and the result then comes from operate_calcu_tt, with the original
            // table on the left.
            string sz = "";
            if (ClassYYBB.g_bzb)
                sz = ",tdatetime,zy ";
            // The "\x" marker is removed. For "ks", ":" is then replaced with two spaces, and
            // GetCodeFromText and GetNameFromText split the text into a report code and a cell
            // name.
            sxm = sxm.Replace("\\x", "");
            string stemp;
            string strSql;
            if (type == "ks")
            {
                stemp = ClassYYBB.CreateTB_ks();
                sxm = sxm.Replace(":", "  ");
                string codeFromText = Global.GetCodeFromText(sxm);
                string nameFromText = Global.GetNameFromText(sxm);
                // Each entry of sakjq selects one data table, named "tb" + m_strZT + entry +
                // "_data". Rows are summed per unitno for units in tbzrzx, matching the cell as
                // col with "$" removed plus row. With g_bzb set, sz also adds tdatetime and zy to
                // the grouping.
                foreach (string kjq in sakjq)
                {
                    string tbData = "tb" + Global.m_strZT + kjq + "_data";
                    strSql = "insert into " + stemp + " select unitno,sum(cast(data as float)) data " + sz + " from " + tbData + " where reportno='" + EscapeSqlText(codeFromText) + "' and replace(col,'$','')+row='" + EscapeSqlText(nameFromText) + "' and unitno in ( select unitno from " + tbzrzx + ") group by unitno "
                        + sz;
                    Global.ExecuteSQL(strSql);
                }
                // Collapses the rows from all data tables into one sj per zrzx, stored in
                // stemp+"1". For example, 5 from one table and 7 from another give 12.
                strSql = " select zrzx,sum(sj) sj into " + stemp + "1 from " + stemp + " group by zrzx ";
                Global.ExecuteSQL(strSql);
                stemp = stemp + "1";
            }
            else
            {
                // For a non-"ks" type, the item is taken from stb_ks instead: its sj is summed per
                // (zrzx, rygh) for the matching xmbm.
                stemp = ClassYYBB.CreateTB_gr();
                strSql = "insert into " + stemp + "  select zrzx,rygh,sum(sj) sj  " + sz + "  from " + ClassYYBB.stb_ks +
                    " where xmbm='" + EscapeSqlText(sxm) + "'    group by zrzx,rygh " + sz;
                Global.ExecuteSQL(strSql);
            }
            ClassYYBB.operate_calcu_tt(stbr, stb, stemp, theta, type);//stemp 以及刚刚计算出来的结果
        }
        //考核项目
        private static void operate_calcu_it(string stbr, string sxm, string stb, string theta, string type, string tbzrzx, ArrayList sakjq)
        {
            // Mirror of operate_calcu_ti with the item on the left. The item is built into a table
            // the same way, then passed to operate_calcu_tt as the first operand, so "item -
            // table" keeps its order.
            string sz = "";
            if (ClassYYBB.g_bzb)
                sz = ",tdatetime,zy ";
            sxm = sxm.Replace("\\x", "");
            string stemp;
            string strSql;
            if (type == "ks")
            {
                stemp = ClassYYBB.CreateTB_ks();
                sxm = sxm.Replace(":", "  ");
                string codeFromText = Global.GetCodeFromText(sxm);
                string nameFromText = Global.GetNameFromText(sxm);
                foreach (string kjq in sakjq)
                {
                    string tbData = "tb" + Global.m_strZT + kjq + "_data";
                    // Same per-table read as in operate_calcu_ti: one insert for each entry of
                    // sakjq, limited to the units in tbzrzx, and summed per unit afterwards.
                    strSql = "insert into " + stemp + " select unitno,sum(cast(data as float)) data " + sz + " from " + tbData + " where reportno='" + EscapeSqlText(codeFromText) + "' and replace(col,'$','')+row='" + EscapeSqlText(nameFromText) + "' and unitno in ( select unitno from " + tbzrzx + ") group by unitno " + sz;
                    Global.ExecuteSQL(strSql);
                }
                strSql = " select zrzx,sum(sj) sj into " + stemp + "1 from " + stemp + " group by zrzx ";
                Global.ExecuteSQL(strSql);
                stemp = stemp + "1";
            }
            else
            {
                stemp = ClassYYBB.CreateTB_gr();
                strSql = "insert into " + stemp + "  select zrzx,rygh,sum(sj) sj  " + sz + " from " + ClassYYBB.stb_ks +
                    " where xmbm='" + EscapeSqlText(sxm) + "'   group by zrzx,rygh " + sz;
                Global.ExecuteSQL(strSql);
            }
            // The item table comes first and the given table second, the reverse of
            // operate_calcu_ti.
            ClassYYBB.operate_calcu_tt(stbr, stemp, stb, theta, type);
        }
    }
}
