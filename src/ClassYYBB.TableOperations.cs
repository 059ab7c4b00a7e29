/*
 * Builds SQL that computes one value per responsibility unit (zrzx), or per unit and person (zrzx,
 * rygh), into a result table by combining report cells, item totals and constant expressions with
 * an arithmetic operator. operate_calcu_in, operate_calcu_ni and operate_calcu_ii first collect
 * their operands into temp tables made by CreateTB_ks or CreateTB_gr. operate_calcu_ii then hands
 * both tables to operate_calcu_tt, which writes the combined rows. When g_bzb is set, every
 * statement also carries tdatetime and zy through its select and group-by lists. GetTempTable must
 * run first: it assigns the working table names, parses the current date and clears the shared
 * temp-table list.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace VELRETRO
{
    public partial class ClassYYBB
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, for example
        /// O'Neil becomes O''Neil; null is returned unchanged.
        /// </summary>
        private static string SqlText(string s)
        {
            if (s == null) return s;
            return s.Replace("'", "''");
        }

        /// <summary>
        /// Writes stb1 theta stb2 into stbr; type "ks" works per zrzx, and any other type works per
        /// zrzx and rygh.
        /// </summary>
        private static void operate_calcu_tt(string stbr,string stb1,string stb2,string theta, string type)
        {
            string sql;

            // The leading comma lets this fragment be appended straight after the last selected
            // column, and after the last group-by column in the other methods.
            string sdatetime="";
            if (g_bzb == true) sdatetime = ",tdatetime,zy ";


            // For division, zeros in the divisor table become 1e10, so a row yields a tiny
            // quotient instead of a divide-by-zero error; for example 5/0 becomes 5/1e10 = 5e-10.
            if (theta[0] == '/')
            {
                sql= "update "+stb2+" set sj=1e10 where sj=0";
                Global.ExecuteSQL(sql);
            }


            if (type == "ks")
            {
                if (theta[0] == '+')
                {
                    // Addition only appends both tables' rows, so a unit can appear twice in stbr,
                    // and a unit present in one table still appears.
                    sql = " insert into " + stbr + " select zrzx,sj " + sdatetime + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    sql = " insert into " + stbr + " select zrzx,sj  " + sdatetime + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else if (theta[0] == '-')
                {
                    sql = " insert into " + stbr + " select zrzx,sj  " + sdatetime + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    // Subtraction appends stb1 as is and stb2 with sj negated, for example 7 and 3
                    // are stored as rows 7 and -3.
                    sql = " insert into " + stbr + " select zrzx,-sj  " + sdatetime + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else
                {
                    // Other operators are spliced into the expression (a.sj*b.sj and so on) over
                    // an inner join on zrzx, so units missing from either table produce no row.
                    sql = " insert into " + stbr + " select a.zrzx, a.sj" + theta + "b.sj " + (g_bzb ? ",a.tdatetime,a.zy " : "") + " from " + stb1 + " a , " + stb2 + " b where a.zrzx=b.zrzx ";
                    Global.ExecuteSQL(sql);
                }
            }
            else
            {
                if (theta[0] == '+')
                {
                    sql = " insert into " + stbr + " select zrzx,rygh,sj  " + sdatetime + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    sql = " insert into " + stbr + " select zrzx,rygh,sj  " + sdatetime + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else if (theta[0] == '-')
                {
                    sql = " insert into " + stbr + " select zrzx,rygh,sj  " + sdatetime + " from " + stb1;
                    Global.ExecuteSQL(sql);
                    sql = " insert into " + stbr + " select zrzx,rygh,-sj  " + sdatetime + " from " + stb2;
                    Global.ExecuteSQL(sql);
                }
                else
                {
                    // The person-level join matches on both zrzx and rygh; rows without a partner
                    // on both keys are dropped.
                    sql = " insert into " + stbr + " select a.zrzx, a.rygh,a.sj" + theta + "b.sj " + (g_bzb ? ",a.tdatetime,a.zy " : "") + " from " + stb1 + " a , " + stb2 + " b where a.zrzx=b.zrzx and a.rygh=b.rygh";
                    Global.ExecuteSQL(sql);
                }
            }

        }

        /// <summary>
        /// Computes item theta (sj) into stbr, where sj is an SQL expression placed in parentheses
        /// so that the operator binds to the whole expression.
        /// </summary>
        private static void operate_calcu_in(string stbr,string sxm,string sj, string theta, string type, string tbzrzx, ArrayList sakjq)
        {
            // Removes every literal backslash-x sequence from the item text before it is parsed or
            // matched.
            sxm=sxm.Replace("\\x","");
            string sql;
            string stb,tbckys;
            string sdatetime = "";
            if (g_bzb == true) sdatetime = ",tdatetime,zy ";

            if (type == "ks")
            {
                stb=CreateTB_ks();
                // Colons become two spaces before GetCodeFromText and GetNameFromText split the
                // text into the report number and the column-plus-row key.
                sxm = sxm.Replace(":", "  ");
                string reportno = SqlText(Global.GetCodeFromText(sxm));
                string col_row = SqlText(Global.GetNameFromText(sxm));
                foreach (string skjq in sakjq)
                {
                    // Each entry of sakjq names one data table, built as "tb" + m_strZT + entry +
                    // "_data".
                    tbckys = "tb"+Global.m_strZT+skjq+"_data";
                    // Sums the matching report cell per unitno, counting only units listed in
                    // tbzrzx; the $ signs are stripped from col so that the concatenation col+row
                    // matches col_row.
                    sql = "insert into " + stb + "  select unitno,sum(cast(data as float)) data " + sdatetime + " from " + tbckys + " where reportno='" + reportno + "' and replace(col,'$','')+row='" + col_row + "' and unitno in ( select unitno from " +
                        tbzrzx +") group by unitno " + sdatetime;
                    Global.ExecuteSQL(sql);
                    // FillConstSJ is called after every period's insert, with fill value "0".
                    FillConstSJ(stb, type,"0");
                }
                // The period rows are summed per zrzx before the operator is applied, so the
                // result is sum(sj)+(sj expression), not a per-row sum.
                sql = " insert into " + stbr + " select zrzx, sum(sj)" + theta + "(" + sj + ") " + sdatetime + " from " + stb + " group by zrzx " + sdatetime;
                Global.ExecuteSQL(sql);

            }
            else
            {
                stb=CreateTB_gr();
                // At person level the operand is taken from the rows of stb_ks whose xmbm equals
                // the item, summed per zrzx and rygh.
                sql = "insert into " + stb + "  select zrzx,rygh,sum(sj) sj " + sdatetime + " from " + stb_ks + " where xmbm='" + SqlText(sxm) + "'   group by zrzx,rygh " + sdatetime;
                Global.ExecuteSQL(sql);
                FillConstSJ(stb, type, "0");
                sql = " insert into " + stbr + " select zrzx,rygh, sj" + theta + "(" + sj + ") " + sdatetime + " from " + stb;
                Global.ExecuteSQL(sql);
            }
        }

        /// <summary>
        /// Mirror of operate_calcu_in with the constant on the left: it writes (sj) theta item into
        /// stbr.
        /// </summary>
        private static void operate_calcu_ni(string stbr, string sj, string sxm, string theta, string type, string tbzrzx, ArrayList sakjq)
        {
            sxm = sxm.Replace("\\x", "");
            string sql;
            string stb, tbckys;
            string sdatetime="";
            if (g_bzb == true) sdatetime = ",tdatetime,zy ";


            if (type == "ks")
            {
                stb = CreateTB_ks();
                sxm = sxm.Replace(":", "  ");
                string reportno = SqlText(Global.GetCodeFromText(sxm));
                string col_row = SqlText(Global.GetNameFromText(sxm));
                foreach (string skjq in sakjq)
                {
                    tbckys = "tb" + Global.m_strZT + skjq + "_data";
                    sql = "insert into " + stb + "  select unitno,sum(cast(data as float)) data  " + sdatetime + " from   " + tbckys + " where reportno='" + reportno + "' and replace(col,'$','')+row='" + col_row + "' and unitno in ( select unitno from " +
                        tbzrzx + ") group by unitno " + sdatetime;
                    Global.ExecuteSQL(sql);
                }
                // SELECT INTO creates a new table named stb plus "1" holding the per-zrzx totals,
                // so that table name must not already exist.
                sql = " select zrzx,sum(sj) sj " + sdatetime + " into " + stb + "1 from " + stb + " group by zrzx " + sdatetime;
                Global.ExecuteSQL(sql);
                stb = stb + "1";
                // This test needs theta to be exactly "/", whereas operate_calcu_tt looks only at
                // the first character.
                if (theta == "/")
                {
                    // The item is the divisor here, so missing units are filled with 1e10 and zero
                    // totals are raised to 1e10; for example 100 divided by a zero total becomes
                    // 100/1e10 = 1e-8.
                    FillConstSJ(stb, type, "1e10");
                    sql = " update " + stb + " set sj=1e10 where sj=0";
                    Global.ExecuteSQL(sql);
                }
                else
                    FillConstSJ(stb, type, "0");
                // The constant expression comes first, so subtraction and division run with the
                // item on the right.
                sql = " insert into " + stbr + " select zrzx, (" + sj + ")" + theta + "sj " + sdatetime + " from " + stb;

            }
            else
            {
                stb = CreateTB_gr();
                sql = "insert into " + stb + " select zrzx,rygh,sum(sj) sj " + sdatetime + " from " + stb_ks + " where xmbm='" + SqlText(sxm) + "'   group by zrzx,rygh " + sdatetime;
                Global.ExecuteSQL(sql);
                if (theta == "/")
                {
                    FillConstSJ(stb, type, "1e10");
                    sql = " update " + stb + " set sj=1e10 where sj=0";
                    Global.ExecuteSQL(sql);
                }
                else
                    FillConstSJ(stb, type, "0");
                sql = " insert into " + stbr + " select zrzx,rygh, (" + sj + ")" + theta + "sj " + sdatetime + " from " + stb;
            }
            // Runs whichever result statement the chosen branch built.
            Global.ExecuteSQL(sql); ;
        }

        /// <summary>
        /// Computes item theta item2: each item is aggregated into its own table, and
        /// operate_calcu_tt then combines the two tables.
        /// </summary>
        private static void operate_calcu_ii(string stbr, string sxm, string sxm2, string theta, string type, string tbzrzx, ArrayList sakjq)
        {
            sxm = sxm.Replace("\\x", "");
            sxm2 = sxm2.Replace("\\x", "");
            string sql;
            string stb, stb1, tbckys;
 
            string sdatetime="";
            if (g_bzb == true) sdatetime = ",tdatetime,zy ";


            if (type == "ks")
            {
                stb = CreateTB_ks();
                stb1 = CreateTB_ks();
                sxm = sxm.Replace(":", "  ");
                string reportno = SqlText(Global.GetCodeFromText(sxm));
                string col_row = SqlText(Global.GetNameFromText(sxm));
                foreach (string sk in sakjq)
                {
                    tbckys = "tb" + Global.m_strZT + (string)sk + "_data";
                    sql = "insert into " + stb + " select unitno,sum(cast(data as float)) data  " + sdatetime + " from   " + tbckys + " where reportno='" + reportno + "' and replace(col,'$','')+row='" + col_row + "' and unitno in ( select unitno from " +
                        tbzrzx + ") group by unitno " + sdatetime;
                    Global.ExecuteSQL(sql);
                }
                sql = " select zrzx,sum(sj) sj " + sdatetime + " into " + stb + "1 from " + stb + " group by zrzx " + sdatetime;
                Global.ExecuteSQL(sql);
                 // From here stb refers to the aggregated copy made by SELECT INTO.
                 stb =stb+ "1";

                 
                 // The second item is parsed the same way as the first, reusing reportno and
                 // col_row.
                 sxm2 = sxm2.Replace(":", "  ");
                 reportno = SqlText(Global.GetCodeFromText(sxm2));
                 col_row = SqlText(Global.GetNameFromText(sxm2));
                foreach (object sk in sakjq)
                {
                    tbckys = "tb" + Global.m_strZT + (string)sk + "_data";
                    sql = "insert into " + stb1 + " select unitno,sum(cast(data as float)) data  " + sdatetime + " from   " + tbckys + " where reportno='" + reportno + "' and replace(col,'$','')+row='" + col_row + "' and unitno in ( select unitno from " +
                        tbzrzx + ") group by unitno " + sdatetime;
                    Global.ExecuteSQL(sql);
                }
                sql = " select zrzx,sum(sj) sj " + sdatetime + " into " + stb1 + "1 from " + stb1 + " group by zrzx " + sdatetime;
                Global.ExecuteSQL(sql);
                // Both operands now refer to aggregated "1" tables with one row per zrzx.
                stb1 = stb1 + "1";
            }
            else
            {
                stb = CreateTB_gr();
                sql = "insert into " + stb + " select zrzx,rygh,sum(sj) sj " + sdatetime + " from " + stb_ks + " where xmbm='" + SqlText(sxm) + "'  group by zrzx,rygh " + sdatetime;
                Global.ExecuteSQL(sql);

                stb1 = CreateTB_gr();
                sql = "insert into " + stb1 + " select zrzx,rygh,sum(sj) sj " + sdatetime + " from " + stb_ks + " where xmbm='" + SqlText(sxm2) + "'  group by zrzx,rygh " + sdatetime;
                Global.ExecuteSQL(sql);
 
            }

            // Division zero handling and the join or append rules for each operator are applied
            // inside operate_calcu_tt.
            operate_calcu_tt(stbr, stb, stb1, theta, type);

        }

 

        /// <summary>
        /// 创建临时的表名
        /// </summary>
        public static void GetTempTable()
        {
            // Every working table gets the name returned by GetTempTableName followed by its own
            // suffix.
            m_str_tbKD = Global.GetTempTableName()+"_kd";
            m_str_tbHL= Global.GetTempTableName()+ "_HL";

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

            // Reads m_strDateD as yyyyMMdd: characters 0 to 3 give the year, 4 and 5 the month,
            // and 6 and 7 the day; a shorter or non-numeric string, or an impossible day, throws.
            m_DateTimeCur = new DateTime(Convert.ToInt32(Global.m_strDateD.Substring(0, 4)), Convert.ToInt32(Global.m_strDateD.Substring(4, 2)), Convert.ToInt32(Global.m_strDateD.Substring(6, 2)));
            // Re-formatting the parsed date gives an eight-digit yyyyMMdd string.
            m_strDateTimeCur = m_DateTimeCur.ToString("yyyyMMdd");


            // Empties the shared list of created temp tables, then drops the m_strTT_zy and
            // m_strTT_mz tables.
            saTemptableCreated.Clear();
            Global.ExecuteSQL("drop table " + m_strTT_zy);
            Global.ExecuteSQL("drop table " + m_strTT_mz);
           
        }

    }
}
