/*
 * Evaluates assessment formulas by turning each operand into SQL work on temporary tables.
 * operate_gs handles one binary step: two numbers are computed in memory. Otherwise it creates a
 * result table and routes to an operate_calcu_* helper by operand kind, where a string containing
 * 'tb_' is a table and one containing \x is an item code summed from stb_ks. Item helpers reduce
 * items to per-unit tables and then call operate_calcu_tt, so all table arithmetic shares one rule
 * for joins and zero divisors. operate_by and operate_bl write share tables, operate_Q reads one
 * person's cell values, and GetTempTable resets the shared names and current date.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace VELRETRO
{
    public partial class ClassKHCacu
    {
        /// <summary>
        /// Splits the formula on ';' and uses the first part to get the person code matched against
        /// bgly. With two parts it returns the single sj stored for that person, period and cell.
        /// With three parts it builds a temp table that pairs cells by column and returns that
        /// table's name. Any other part count gives an empty string.
        /// </summary>
        private static string operate_Q(string by, bool ks, string kjq)//by为字符串，存放公式，ks为真时表示算科室
        {
            string rygh;
            string jsy = "";
            string m_strCELL;

            string tb = "";
            string sKSGL;
            string stb_Q = "";
            string cellvalue = "";
            string rsq_q = "";
            string rsq_z = "";
            // GetGSDate fills the start and end period strings. Only the end, rsq_z, is used
            // below: it picks the monthly table and is the datetime LIKE prefix.
            Global.GetGSDate(by, kjq, ref rsq_q, ref rsq_z, g_strDate);
            DateTime r_dt;
            DateTime r_dt2;
            r_dt = Global.s2t(rsq_q);
            r_dt2 = Global.s2t(rsq_z);
            // A four-character end value is treated as a year and moved to its last day, so a
            // year-only end selects that year's month-12 table.
            if (rsq_z.Length == 4) r_dt2 = Global.s2t(rsq_z + "1231");
            string hscxrq = r_dt2.ToString("yyyyMM");

            // The source table name is "tb" + m_strZT + the end period as yyyyMM + "_khsj_Y".
            tb = "tb" + Global.m_strZT + hscxrq + "_khsj_Y";

            string[] sarrgs;
            string sgl;
            ArrayList rStArr;

            sarrgs = by.Split(';');
            // A formula with no ';' has no cell part and yields an empty string.
            if (sarrgs.GetLength(0) < 2) return "";

            sgl = sarrgs[0];

            // GetFormulaPart splits on the /B marker, so a bare person code gets the prefix added
            // before parsing. The first extracted part is taken as the person code.
            if (sgl.IndexOf("/B") == -1)
                sgl = "/B" + sgl;
            rStArr = new ArrayList();
            Global.GetFormulaPart(sgl, "/B", "/", rStArr);
            rygh = Global.o2s(rStArr[0]);

            string sql;
            // Two parts: the second is an exact cell name, and the stored sj is returned as text.
            if (sarrgs.GetLength(0) == 2)
            {
                m_strCELL = sarrgs[1];
                sql = " select sj from " + tb + " where bgly='" + rygh.Replace("'", "''") + "' and datetime like '" + rsq_z +
                        "%' and cell='" + m_strCELL.Replace("'", "''") + "'";

                cellvalue = Global.GetSingValue(sql);
                return cellvalue;
            }
            else if (sarrgs.GetLength(0) == 3)
            {
                // Three parts: the third has the form name=prefix. Without '=' the method returns
                // an empty string before creating any table.
                sgl = Global.o2s(sarrgs[2]);

                string[] arr;
                arr = sgl.Split('=');
                if (arr.GetLength(0) < 2) return "";
                sgl = arr[1];
                // The temp table name ends with the text before '='. The table holds one row per
                // column letter: desteq is the column, desteqsj the value from the prefix cells,
                // and destsj the matching value from the second part's cells.
                stb_Q = Global.GetTempTableName() + "_" + arr[0];
                sql = " create table " + stb_Q + "(desteq varchar(10),desteqsj varchar(250),destsj varchar(250))";
                Global.ExecuteSQL(sql);

                sql = " select cell,sj from " + tb + " where bgly='" + rygh.Replace("'", "''") + "' and datetime like '" + rsq_z + "%' and cell like '" + sgl.Replace("'", "''") + "%' ";

                ArrayList rStArrRec;
                rStArr = new ArrayList();
                Global.GetMultiValue_Array(sql, rStArr);

                foreach (object o in rStArr)
                {
                    rStArrRec = (ArrayList)o;
                    string cell = Global.o2s(rStArrRec[0]);
                    string sj = Global.o2s(rStArrRec[1]);
                    string strR = "";
                    string strC = "";
                    // GetANPart splits the cell reference into row and column parts. Only the
                    // column is kept, so cells from different rows of the same column produce rows
                    // with the same desteq.
                    Global.GetANPart(ref strR, ref strC, cell);
                    sql = " insert into " + stb_Q + " (desteq,desteqsj) values('" + strC.Replace("'", "''") + "','" + sj.Replace("'", "''") + "')";
                    Global.ExecuteSQL(sql);
                }


                // The second part is used as another cell prefix. Its values fill destsj only on
                // rows whose column came from the first pass, so a column found only here is
                // dropped.
                sgl = Global.o2s(sarrgs[1]);
                rStArr.Clear();
                sql = " select cell,sj from " + tb + " where bgly='" + rygh.Replace("'", "''") + "' and datetime like '" + rsq_z + "%' and cell like '" + sgl.Replace("'", "''") + "%' ";
                Global.GetMultiValue_Array(sql, rStArr);
                foreach (object o in rStArr)
                {
                    rStArrRec = (ArrayList)o;
                    string cell = Global.o2s(rStArrRec[0]);
                    string sj = Global.o2s(rStArrRec[1]);
                    string strR = "";
                    string strC = "";
                    Global.GetANPart(ref strR, ref strC, cell);
                    sql = " update " + stb_Q + " set destsj= '" + sj.Replace("'", "''") + "' where desteq='" + strC.Replace("'", "''") + "'";
                    Global.ExecuteSQL(sql);
                }
            }

            // Returns the temp table name in the three-part case, or an empty string when there
            // were more than three parts.
            return stb_Q;
        }

        /// <summary>
        /// Applies one operator to two operands. The returned string is either the numeric result
        /// or the name of a new result table of per-unit rows.
        /// </summary>
        private static string operate_gs(string a, string theta, string b, string type, bool bzb)
        {
            // g_bzb is kept in shared state because every operate_calcu_* helper reads it to
            // decide whether to carry the tdatetime and zy columns.
            g_bzb = bzb;
            bool IsDigita, IsDigitb;
            double da = 0, db = 0, dresult = 0;
            string szResult;
            IsDigita = IsDigit(a);
            IsDigitb = IsDigit(b);
            if (IsDigita) da = Convert.ToDouble(a);
            if (IsDigitb) db = Convert.ToDouble(b);
            if (IsDigita && IsDigitb)            //如果都为数字，则返回计算结果
            {
                switch (theta[0])
                {
                    case '+':
                        dresult = da + db;
                        break;
                    case '-':
                        dresult = da - db;
                        break;
                    case '*':
                        dresult = da * db;
                        break;
                    case '/':
                        // Division by zero yields 0 rather than infinity; for example, 5/0 gives
                        // 0.
                        if (db == 0) dresult = 0; else
                            dresult = da / db;
                        break;
                    case '^':
                        dresult = Math.Pow(da, db);
                        // A power result beyond ±1e200 is rejected with an exception instead of
                        // being returned.
                        if (dresult < -1e200 || dresult > 1e200)
                        {
                            dresult = 0;
                            throw (new ArgumentException("指数运算不合法!"));
                        }
                        break;
                    default:
                        throw (new ArgumentException("未知符号"));
                }
                szResult = Convert.ToString(dresult);


            }
            else                                        //否则返回结果表名
            {
                string stbm;

                // Type "ks" builds a per-unit result table; any other value builds a
                // per-unit-and-person table.
                if (type == "ks")
                    stbm = CreateTB_ks();
                else
                    stbm = CreateTB_gr();

                // Exactly one operand is numeric, and the other is routed by content: 'tb_' (a
                // table) is checked before \x (an item). If it contains neither, no helper runs
                // and the empty result table is still returned.
                if (IsDigita || IsDigitb)
                {
                    if (a.IndexOf("tb_") != -1 || b.IndexOf("tb_") != -1)
                    {
                        if (a.IndexOf("tb_") != -1)
                            operate_calcu_tn(stbm, a, b, theta, type);
                        else
                            operate_calcu_nt(stbm, a, b, theta, type);


                    }
                    else if (a.IndexOf(@"\x") != -1 || b.IndexOf(@"\x") != -1)
                    {
                        if (a.IndexOf(@"\x") != -1)
                            operate_calcu_in(stbm, a, b, theta, type);
                        else
                            operate_calcu_ni(stbm, a, b, theta, type);
                    }
                }
                else
                {
                    // Neither operand is numeric. Operands containing 'tb_' are treated as tables,
                    // and all others as item codes.
                    if (a.IndexOf("tb_") != -1 && b.IndexOf("tb_") != -1)
                        operate_calcu_tt(stbm, a, b, theta, type);
                    else if (a.IndexOf("tb_") != -1)
                        operate_calcu_ti(stbm, a, b, theta, type);
                    else if (b.IndexOf("tb_") != -1)
                        operate_calcu_it(stbm, a, b, theta, type);
                    else
                        operate_calcu_ii(stbm, a, b, theta, type);
                }

                return stbm;
            }

            return szResult;

        }

        /// <summary>
        /// Writes per-unit shares for a basis formula. Each unit's formula value is divided by the
        /// formula's total over every stb_ks row. Rows are written only for units whose typefp
        /// column in m_strKHDY equals kslx. Example: basis \xA+\xB with a grand total of 200 gives
        /// a unit summing 50 a share of 0.25.
        /// </summary>
        private static void operate_by(string stb, string by, string typefp, string kslx)
        {
            //stb ks
            ArrayList r_Items = new ArrayList();
            // splitItem collects the item codes marked with \x. A basis with no items sets every
            // share to the constant 1.
            splitItem(by, r_Items, @"\x");
            if (r_Items.Count > 0)
            {
                // m_random is incremented so this call's pivot table gets its own name.
                m_random++;
                string stb1 = Global.GetTempTableName() + m_random.ToString();
                // The pivot table has one float column x<code> per item, so the basis formula can
                // run as SQL once \x is rewritten to x.
                string sql = " create table " + stb1 + " (zrzx varchar(50)";
                for (int i = 0; i < r_Items.Count; i++)
                    sql = sql + ",x" + r_Items[i].ToString() + " float default 0 ";
                sql = sql + ")";
                Global.ExecuteSQL(sql);
                // Each stb_ks row becomes one pivot row, with its sj in the column of its own item
                // and 0 in the others.
                sql = " insert into " + stb1 + " select zrzx ";
                for (int i = 0; i < r_Items.Count; i++)
                    sql = sql + @", case when  xmbm ='" + r_Items[i].ToString().Replace("'", "''") + "' then  sj  else 0  end ";
                sql = sql + " from " + stb_ks;
                Global.ExecuteSQL(sql);
                by = by.Replace(@"\x", "x");
                sql = " select sum(" + by + ") from " + stb1;
                // The denominator is the formula summed over all pivot rows, not only the selected
                // units.
                double dby = Global.GetSingValueDouble(sql);
                // A total within 1e-5 of zero would make the shares meaningless, so every share is
                // set to 1 instead.
                if (Math.Abs(dby) <= 1E-5)
                    SetConstSJ(stb, "ks", "1");
                else
                {
                    // dby is written into the SQL as text, and each selected unit gets the sum of
                    // its rows' formula divided by it.
                    sql = " insert into " + stb + " select zrzx,sum(" + by + ")/(" + dby.ToString() + ") from " + stb1 + "  where zrzx in ( select bm from " + m_strKHDY + " where " + typefp + "='" + kslx.Replace("'", "''") + "') group by zrzx ";
                    Global.ExecuteSQL(sql);
                }
            }
            else
            {
                SetConstSJ(stb, "ks", "1");
                return;
            }

        }

        /// <summary>
        /// Person-level version of operate_by. The pivot keeps rygh, and both the numerator and
        /// denominator are limited to m_strKHRY staff with the selected role names, so the written
        /// shares sum to 1 over those people.
        /// </summary>
        private static void operate_by(string stb, string by, string typekhdy, string kslx, string typefp, string rylx, string ry)
        {
            //stb gr
            ArrayList r_Items = new ArrayList();
            splitItem(by, r_Items, @"\x");
            if (r_Items.Count > 0)
            {
                m_random++;
                string stb1 = Global.GetTempTableName() + m_random.ToString();
                string sql = " create table " + stb1 + " (zrzx varchar(50),rygh varchar(50) ";
                for (int i = 0; i < r_Items.Count; i++)
                    sql = sql + ",x" + r_Items[i].ToString() + " float default 0 ";
                sql = sql + ")";
                Global.ExecuteSQL(sql);
                sql = " insert into " + stb1 + " select zrzx,rygh ";
                for (int i = 0; i < r_Items.Count; i++)
                    sql = sql + @", case when  xmbm ='" + r_Items[i].ToString().Replace("'", "''") + "' then  sj  else 0  end ";
                sql = sql + " from " + stb_ks;
                Global.ExecuteSQL(sql);

                sql = "  select zrzx,rygh ";
                for (int i = 0; i < r_Items.Count; i++)
                    sql = sql + ", sum(x" + r_Items[i].ToString() + ")+1e-10 x" + r_Items[i].ToString() + "  ";
                // SELECT INTO creates a second table named with a trailing 1, and that table
                // replaces stb1 for the rest of the method.
                sql = sql + "   into " + stb1 + "1 from " + stb1 + " group by zrzx,rygh";
                Global.ExecuteSQL(sql);
                stb1 = stb1 + "1";

                by = by.Replace(@"\x", "x");

                string[] arr_ry;

                // ry is a comma-separated list of role codes; empty entries are dropped.
                arr_ry = ry.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                string S_csfs;
                // Each code's name is looked up in str_t_sxdy and added as an OR condition on the
                // typefp column. The filter starts from 1=2, so only the listed roles match.
                S_csfs = Global.GetSXItem_reverse("责任个人",typefp);
                string s_where_ry = " 1=2 ";
                string s_dm;
                for (int i = 0; i < arr_ry.GetLength(0); i++)
                {
                    s_dm = Global.GetSingValue(" select mc from " + Global.str_t_sxdy + " where dxlx='员工角色' and sxlx='" + S_csfs.Replace("'", "''") + "' and dm='" + arr_ry[i].Trim().Replace("'", "''") + "'");
                    s_where_ry = s_where_ry + " or " + typefp + "='" + s_dm.Replace("'", "''") + "'";
                }
                // With no role codes there is no filter, and every person in m_strKHRY is
                // included.
                if (arr_ry.GetLength(0) == 0) s_where_ry = "1=1";

                double dby;
                // Rows are matched to staff by joining unit and person code with a space, on both
                // sides of the IN test.
                sql = " select sum(" + by + ") from " + stb1 + " where zrzx+' '+rygh in ( select zrzx+' '+gh from " + m_strKHRY + " where " + s_where_ry + ")";
                dby = Global.GetSingValueDouble(sql);
                if (Math.Abs(dby) <= 1E-5)
                    SetConstSJ(stb, "gr", "1");
                else
                {
                    sql = " insert into " + stb + " select zrzx,rygh,sum(" + by + ")/(" + dby.ToString() +
                          ") from " + stb1 + " where zrzx+' '+rygh in ( select zrzx+' '+gh from " + m_strKHRY + " where " + s_where_ry + ")     group by zrzx,rygh  ";
                    Global.ExecuteSQL(sql);
                }
            }
            else
            {
                SetConstSJ(stb, "gr", "1");
                return;
            }

        }

        /// <summary>
        /// Same pivot as the unit-level operate_by, but the denominator is limited to the units
        /// selected by typefp and kslx, so the written shares add up to 1. For example, selected
        /// units summing 30 and 70 get 0.3 and 0.7.
        /// </summary>
        private static void operate_bl(string stb, string by, string typefp, string kslx)
        {
            //stb ks
            ArrayList r_Items = new ArrayList();
            splitItem(by, r_Items, @"\x");
            if (r_Items.Count > 0)
            {
                m_random++;
                string stb1 = Global.GetTempTableName() + m_random.ToString();
                string sql = " create table " + stb1 + " (zrzx varchar(50)";
                for (int i = 0; i < r_Items.Count; i++)
                    sql = sql + ",x" + r_Items[i].ToString() + " float default 0 ";
                sql = sql + ")";
                Global.ExecuteSQL(sql);
                sql = " insert into " + stb1 + " select zrzx ";
                for (int i = 0; i < r_Items.Count; i++)
                    sql = sql + @", case when  xmbm ='" + r_Items[i].ToString().Replace("'", "''") + "' then  sj  else 0  end ";
                sql = sql + " from " + stb_ks;
                Global.ExecuteSQL(sql);
                by = by.Replace(@"\x", "x");
                double dby;
                sql = " select sum(" + by + ") from " + stb1 + " where zrzx in ( select bm from " + m_strKHDY + " where " + typefp + "='" + kslx.Replace("'", "''") + "') ";
                dby = Global.GetSingValueDouble(sql);
                if (Math.Abs(dby) <= 1E-5)
                    SetConstSJ(stb, "ks", "1");
                else
                {
                    sql = " insert into " + stb + " select zrzx,sum(" + by + ")/(" + dby.ToString() + ") from " + stb1 + "  where zrzx in ( select bm from " + m_strKHDY + " where " + typefp + "='" + kslx.Replace("'", "''") + "') group by zrzx ";
                    Global.ExecuteSQL(sql);
                }
            }
            else
            {
                SetConstSJ(stb, "ks", "1");
                return;
            }

        }

        /// <summary>
        /// Table op number: writes sj theta number for every row of stb. For example, theta * with
        /// number 2 turns an sj of 15 into 30. The parentheses keep a negative number as one
        /// operand.
        /// </summary>
        private static void operate_calcu_tn(string stbr, string stb, string snum, string theta, string type)
        {
            string sql;
            string b = "";
            // With g_bzb set, tdatetime and zy are copied as trailing columns, so the result table
            // has to provide matching columns.
            if (g_bzb) b = ",tdatetime,zy ";
            if (type == "ks")
                sql = " insert into " + stbr + " select zrzx, sj" + theta + "(" + snum + ") " + b + " from " + stb;
            else
                sql = " insert into " + stbr + " select zrzx,rygh, sj" + theta + "(" + snum + ") " + b + " from " + stb;

            Global.ExecuteSQL(sql);
        }

        /// <summary>
        /// Number op table: the mirror of operate_calcu_tn, writing number theta sj. Operand order
        /// therefore matters for - and /.
        /// </summary>
        private static void operate_calcu_nt(string stbr, string snum, string stb, string theta, string type)
        {

            string sql;

            string b = "";
            if (g_bzb) b = ",tdatetime,zy ";
            if (type == "ks")
                sql = " insert into " + stbr + " select zrzx, (" + snum + ")" + theta + "sj " + b + " from " + stb;
            else
                sql = " insert into " + stbr + " select zrzx,rygh, (" + snum + ")" + theta + "sj " + b + " from " + stb;

            Global.ExecuteSQL(sql);
        }

        /// <summary>
        /// Table op item: the item is first summed per unit (and per person) from stb_ks into a new
        /// table, then combined by operate_calcu_tt with the given table on the left.
        /// </summary>
        private static void operate_calcu_ti(string stbr, string stb, string sxm, string theta, string type)
        {
            sxm = sxm.Replace(@"\x", "");
            string sql;
            string stb1;
            string b = "";
            if (g_bzb) b = ",tdatetime,zy ";
            if (type == "ks")
            {
                stb1 = CreateTB_ks();
                // When g_bzb is set, the same tdatetime,zy suffix also extends the GROUP BY, so
                // sums are kept separately per date and zy.
                sql = "insert into " + stb1 + " select zrzx,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'   group by zrzx  " + b;
                Global.ExecuteSQL(sql);
            }
            else
            {
                stb1 = CreateTB_gr();
                sql = "insert into " + stb1 + "  select zrzx,rygh,sum(sj) sj  " + b + "  from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'    group by zrzx,rygh " + b;
                Global.ExecuteSQL(sql);
            }
            operate_calcu_tt(stbr, stb, stb1, theta, type);
        }

        /// <summary>
        /// Item op table: same aggregation, but the item table becomes the left operand of
        /// operate_calcu_tt.
        /// </summary>
        private static void operate_calcu_it(string stbr, string sxm, string stb, string theta, string type)
        {
            sxm = sxm.Replace(@"\x", "");
            string sql;
            string stb1;
            string b = "";
            if (g_bzb) b = ",tdatetime,zy ";
            if (type == "ks")
            {
                stb1 = CreateTB_ks();
                sql = "insert into " + stb1 + " select zrzx,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'    group by zrzx " + b;
                Global.ExecuteSQL(sql);
            }
            else
            {
                stb1 = CreateTB_gr();
                sql = "insert into " + stb1 + "  select zrzx,rygh,sum(sj) sj  " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'   group by zrzx,rygh " + b;
                Global.ExecuteSQL(sql);
            }
            operate_calcu_tt(stbr, stb1, stb, theta, type);
        }

        /// <summary>
        /// Combines two per-unit tables into stbr. For + and - it appends rows, negating the right
        /// side for -, so keys on only one side survive and shared keys appear twice. Other
        /// operators use an inner join, so keys missing from either side drop out. Example: left
        /// X=10, Y=4 and right X=2; '+' gives rows X=10, Y=4, X=2, while '*' gives only X=20.
        /// </summary>
        private static void operate_calcu_tt(string stbr, string stb1, string stb2, string theta, string type)
        {
            string sql;
            string bm;
            string b = "";
            if (g_bzb) b = ",tdatetime,zy ";

            string e0 = "0";
            if (theta == "/") e0 = "1e10";

            // Zero divisors in the right table are rewritten to 1e10 in place, so a quotient
            // becomes near zero instead of a division error; for example, 5/0 becomes 5e-10.
            if (theta[0] == '/')
            {
                sql = "update " + stb2 + " set sj=1e10 where sj=0";
                Global.ExecuteSQL(sql);
            }

            if (type == "ks")
            {
                if (theta[0] == '+')
                {
                    sql = " insert into " + stbr + " select zrzx,sj " + b + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    sql = " insert into " + stbr + " select zrzx,sj  " + b + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else if (theta[0] == '-')
                {
                    sql = " insert into " + stbr + " select zrzx,sj  " + b + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    sql = " insert into " + stbr + " select zrzx,-sj  " + b + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else
                {
                    // In the joined case, tdatetime and zy are taken from the left table.
                    sql = " insert into " + stbr + " select a.zrzx, a.sj" + theta + "b.sj " + (g_bzb ? ",a.tdatetime,a.zy " : "") + " from " + stb1 +
                          " a , " + stb2 + " b where a.zrzx=b.zrzx ";
                    Global.ExecuteSQL(sql);
                }

            }
            else
            {
                if (theta[0] == '+')
                {
                    sql = " insert into " + stbr + " select zrzx,rygh,sj  " + b + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    sql = " insert into " + stbr + " select zrzx,rygh,sj  " + b + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else if (theta[0] == '-')
                {
                    sql = " insert into " + stbr + " select zrzx,rygh,sj  " + b + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    sql = " insert into " + stbr + " select zrzx,rygh,-sj  " + b + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else
                {
                    sql = " insert into " + stbr + " select a.zrzx, a.rygh,a.sj" + theta + "b.sj " + (g_bzb ? ",a.tdatetime,a.zy " : "") + " from " + stb1 +
                          " a , " + stb2 + " b where a.zrzx=b.zrzx and a.rygh=b.rygh";
                    Global.ExecuteSQL(sql);
                }
            }

        }

        /// <summary>
        /// Item op number: sums the item per unit (and per person), calls FillConstSJ with 0, then
        /// writes sj theta number for each row.
        /// </summary>
        private static void operate_calcu_in(string stbr, string sxm, string sj, string theta, string type)
        {
            sxm = sxm.Replace(@"\x", "");
            string sql;
            string stb;
            string b = "";
            if (g_bzb) b = ",tdatetime,zy ";
            if (type == "ks")
            {
                stb = CreateTB_ks();
                sql = "insert into " + stb + "  select zrzx,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'   group by zrzx " + b;
                Global.ExecuteSQL(sql);
                FillConstSJ(stb, type, "0");
                sql = " insert into " + stbr + " select zrzx, sj" + theta + "(" + sj + ") " + b + " from " + stb;
            }
            else
            {
                stb = CreateTB_gr();
                sql = "insert into " + stb + "  select zrzx,rygh,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'   group by zrzx,rygh " + b;
                Global.ExecuteSQL(sql);
                FillConstSJ(stb, type, "0");
                sql = " insert into " + stbr + " select zrzx,rygh, sj" + theta + "(" + sj + ") " + b + " from " + stb;
            }
            Global.ExecuteSQL(sql);
        }

        /// <summary>
        /// Number op item: like operate_calcu_in but with the number on the left. When dividing,
        /// FillConstSJ gets 1e10 and zero sums are replaced by 1e10, so 100 divided by a zero item
        /// gives 1e-8 rather than an error.
        /// </summary>
        private static void operate_calcu_ni(string stbr, string sj, string sxm, string theta, string type)
        {
            sxm = sxm.Replace(@"\x", "");
            string sql;
            string stb;
            string b = "";
            if (g_bzb) b = ",tdatetime,zy ";

            if (type == "ks")
            {
                stb = CreateTB_ks();
                sql = "insert into " + stb + "  select zrzx,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'   group by zrzx " + b;
                Global.ExecuteSQL(sql);
                if (theta == "/")
                {
                    FillConstSJ(stb, type, "1e10");
                    sql = " update " + stb + " set sj=1e10 where sj=0";
                    Global.ExecuteSQL(sql);
                }
                else FillConstSJ(stb, type, "0");

                sql = " insert into " + stbr + " select zrzx, (" + sj + ")" + theta + "sj " + b + " from " + stb;
            }
            else
            {
                stb = CreateTB_gr();
                sql = "insert into " + stb + "  select zrzx,rygh,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'   group by zrzx,rygh " + b;
                Global.ExecuteSQL(sql);
                if (theta == "/")
                {
                    FillConstSJ(stb, type, "1e10");
                    sql = " update " + stb + " set sj=1e10 where sj=0";
                    Global.ExecuteSQL(sql);
                }
                else FillConstSJ(stb, type, "0");
                sql = " insert into " + stbr + " select zrzx,rygh, (" + sj + ")" + theta + "sj " + b + " from " + stb;
            }
            Global.ExecuteSQL(sql);
        }

        /// <summary>
        /// Item op item: both item codes are summed into their own tables and combined by
        /// operate_calcu_tt, so its append-or-join rule and zero-divisor rewrite apply.
        /// </summary>
        private static void operate_calcu_ii(string stbr, string sxm, string sxm2, string theta, string type)
        {
            sxm = sxm.Replace(@"\x", "");
            sxm2 = sxm2.Replace(@"\x", "");
            string sql;
            string stb, stb2;
            string b = "";
            if (g_bzb) b = ",tdatetime,zy ";
            if (type == "ks")
            {
                stb = CreateTB_ks();
                sql = "insert into " + stb + " select zrzx,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "' group by zrzx " + b;
                Global.ExecuteSQL(sql);
                stb2 = CreateTB_ks();
                sql = "insert into " + stb2 + " select zrzx,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm2.Replace("'", "''") + "'   group by zrzx " + b;
                Global.ExecuteSQL(sql);
            }
            else
            {
                stb = CreateTB_gr();
                sql = "insert into " + stb + " select zrzx,rygh,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm.Replace("'", "''") + "'  group by zrzx,rygh " + b;
                Global.ExecuteSQL(sql);
                stb2 = CreateTB_gr();
                sql = "insert into " + stb2 + " select zrzx,rygh,sum(sj) sj " + b + " from " + stb_ks + " where xmbm='" + sxm2.Replace("'", "''") + "'  group by zrzx,rygh " + b;
                Global.ExecuteSQL(sql);
            }

            operate_calcu_tt(stbr, stb, stb2, theta, type);
        }

        /// <summary>
        /// Resets the shared temp table names, each made from the session temp name plus a fixed
        /// suffix, and sets the current date.
        /// </summary>
        public static void GetTempTable()
        {
            m_str_tbKD = Global.GetTempTableName() + "_kd";
            m_str_tbHL = Global.GetTempTableName() + "_HL";
            m_str_tbYJ = Global.GetTempTableName() + "_yj";
            m_str_tbYP = Global.GetTempTableName() + "_yp";
            m_str_tbZX = Global.GetTempTableName() + "_zx";
            m_str_tbEX = Global.GetTempTableName() + "_EX";
            m_str_tbKJ = Global.GetTempTableName() + "_KJ";
            m_str_tbQREX = Global.GetTempTableName() + "_QREX";
            m_str_tbQRKJ = Global.GetTempTableName() + "_QRKJ";
            m_str_tbYPEX = Global.GetTempTableName() + "_YPEX";
            m_str_tbYPKJ = Global.GetTempTableName() + "_YPKJ";
            m_str_tbResult = Global.GetTempTableName() + "_result";
            // m_strDateD is read as yyyyMMdd from its first eight characters; a shorter or
            // non-numeric value throws here.
            m_DateTimeCur = new DateTime(Convert.ToInt32(Global.m_strDateD.Substring(0, 4)), Convert.ToInt32(Global.m_strDateD.Substring(4, 2)), Convert.ToInt32(Global.m_strDateD.Substring(6, 2)));
            m_strDateTimeCur = m_DateTimeCur.ToString("yyyyMMdd");
            // The record of created temp tables is cleared and the zy and mz tables are dropped.
            ClassKHCacu.saTemptableCreated.Clear();
            Global.ExecuteSQL("drop table " + ClassKHCacu.m_strTT_zy);
            Global.ExecuteSQL("drop table " + ClassKHCacu.m_strTT_mz);
        }

    }
}
