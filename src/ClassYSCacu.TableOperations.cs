/*
 * Builds and runs SQL that combines per-unit values with one arithmetic operator and appends the
 * rows to a result table. Item operands are first summed by item code from stb_ks into fresh
 * temporary tables, keyed by zrzx for type "ks" and by zrzx plus rygh otherwise. They are then
 * combined with a constant, or with a second item through operate_calcu_tt. When g_bzb is set,
 * tdatetime and zy are carried along as extra columns. GetTempTable sets the session's temporary
 * table names and current date, and drops two tables.
 */
using System;
using System.Globalization;
using DevExpress.XtraEditors.Filtering.Templates;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Controls;
using VELRETRO;

namespace VELRETRO
{
    public partial class ClassYSCacu
    {
        #region 结果计算
        /// <summary>
        /// Trims the input only to test it: it must be exactly one of + - * /, or ArgumentException
        /// is thrown. The argument is returned as passed, not trimmed.
        /// </summary>
        private static string CheckOperator(string theta)
        {
            string op = theta == null ? null : theta.Trim();
            if (op == null || op.Length != 1 || "+-*/".IndexOf(op[0]) < 0)
                throw new ArgumentException("theta");
            return theta;
        }

        /// <summary>
        /// Accepts any text that parses as a floating-point number under the invariant culture, so
        /// "1.5e3" and "-2" pass and "abc" or null throw. The text is returned unchanged for
        /// splicing into SQL.
        /// </summary>
        private static string CheckConstant(string sj)
        {
            double value;
            if (sj == null || !double.TryParse(sj.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new ArgumentException("sj");
            return sj;
        }

        /// <summary>
        /// Appends to stbr the result of stb1 theta stb2. Both tables must hold the same key
        /// columns as the chosen type.
        /// </summary>
        private static void operate_calcu_tt(string stbr, string stb1, string stb2, string theta,string type)        //two table operate
        {
            theta = CheckOperator(theta);

            string sqlwhat;
            string muti = "0";
            if (theta == "/")
                muti = "1e10";

            string suppliment = "";
            if (g_bzb)
                suppliment = ",tdatetime,zy ";

            // Before dividing, zero divisors in stb2 are overwritten in place with 1e10, so 5/0
            // yields 5/1e10 = 5e-10 instead of a division by zero. The change stays in stb2 after
            // the call.
            if (theta[0] == '/')
            {
                sqlwhat = "update " + stb2 + " set sj=1e10 where sj=0";
                Global.ExecuteSQL(sqlwhat);
            }

            // For "ks" rows are keyed by zrzx alone. Any other type also carries and matches on
            // rygh.
            if (type == "ks")
            {
                if (theta[0] == '+')
                {
                    // Addition does not join. Every row of both tables is appended, so a zrzx
                    // present in only one table still appears in stbr.
                    sqlwhat = " insert into " + stbr + " select zrzx,sj " + suppliment + " from " + stb1;  
                    Global.ExecuteSQL(sqlwhat);
                    sqlwhat = " insert into " + stbr + " select zrzx,sj  " + suppliment + " from " + stb2;
                    Global.ExecuteSQL(sqlwhat);
                }
                else if (theta[0] == '-')
                {
                    sqlwhat = " insert into " + stbr + " select zrzx,sj  " + suppliment + " from " + stb1;  
                    Global.ExecuteSQL(sqlwhat);
                    // Subtraction appends stb1 as is and stb2 with sj negated. A unit with 10 in
                    // stb1 and 4 in stb2 gives rows 10 and -4.
                    sqlwhat = " insert into " + stbr + " select zrzx,-sj  " + suppliment + " from " + stb2;
                    Global.ExecuteSQL(sqlwhat);
                }
                else
                {
                    // Multiplication and division use an inner join on zrzx, so a unit missing
                    // from either table yields no row. When g_bzb is set, the extra columns come
                    // from stb1.
                    sqlwhat = " insert into " + stbr + " select a.zrzx, a.sj" + theta + "b.sj " + (g_bzb ? ",a.tdatetime,a.zy " : "")
                           + "from " + stb1 + " a , " + stb2 + " " + "b "
                           + "where a." + "zrzx=b." + "zrzx ";
                    Global.ExecuteSQL(sqlwhat);

                }
            }
            else
            {
                if (theta[0] == '+')
                {
                    sqlwhat = " insert into " + stbr + " select zrzx,rygh,sj  " + suppliment + " from " + stb1;
                    Global.ExecuteSQL(sqlwhat);
                    sqlwhat = " insert into " + stbr + " select zrzx,rygh,sj  " + suppliment + " from " + stb2;
                    Global.ExecuteSQL(sqlwhat);
                }
                else if (theta[0] == '-')
                {
                    sqlwhat = " insert into " + stbr + " select zrzx,rygh,sj  " + suppliment + " from " + stb1;
                    Global.ExecuteSQL(sqlwhat);
                    sqlwhat = " insert into " + stbr + " select zrzx,rygh,-sj  " + suppliment + " from " + stb2;
                    Global.ExecuteSQL(sqlwhat);
                }
                else
                {
                    // Same join as the "ks" case, but rows must match on both zrzx and rygh.
                    sqlwhat = " insert into " + stbr + " select a.zrzx, a.rygh,a.sj" + theta + "b.sj " + (g_bzb ? ",a.tdatetime,a.zy " : "")
                           + "from " + stb1 + " a , " + stb2 + " " + "b "
                           + "where a." + "zrzx=b." + "zrzx " + "and a." + "rygh=b." + "rygh";
                    Global.ExecuteSQL(sqlwhat);
                }
            }

                       
        }


        /// <summary>
        /// Computes item sxm theta constant sj for each unit, with the item sum on the left.
        /// </summary>
        private static void operate_calcu_in(string stbr, string sxm, string sj, string theta, string type)          //item and constant operate
        {
            // Removes "\x" sequences and doubles single quotes so the item code can sit inside a
            // quoted SQL literal.
            sxm = sxm.Replace("\\x", "").Replace("'", "''");
            sj = CheckConstant(sj);
            theta = CheckOperator(theta);

            string sqlwhat;
            string stb_p;

            string suppliment = "";
            if (g_bzb)
                suppliment = ",tdatetime,zy ";

            if (type == "ks")
            {
                stb_p = CreateTB_ks();
                // Sums sj per zrzx for rows whose xmbm equals the item code. The extra columns are
                // also grouped on when present.
                sqlwhat = "insert into " + stb_p + "  select zrzx,sum(sj) sj " + suppliment + " from " + stb_ks +
                            " where xmbm='" + sxm + "'   group by zrzx " + suppliment;
                Global.ExecuteSQL(sqlwhat); 
                // FillConstSJ is called on the new table with a fill value of "0".
                FillConstSJ(stb_p, type,"0");
                // The constant is wrapped in parentheses so a negative value keeps its sign, for
                // example sj*(-2).
                sqlwhat = " insert into " + stbr + " select zrzx, sj" + theta + "(" + sj + ") " + suppliment + " from " + stb_p;
            }
            else
            {
                stb_p = CreateTB_gr();
                sqlwhat = "insert into " + stb_p + "  select zrzx,rygh,sum(sj) sj " + suppliment + " from " + stb_ks +
                            " where xmbm='" + sxm + "'   group by zrzx,rygh " + suppliment;
                Global.ExecuteSQL(sqlwhat); 
                FillConstSJ(stb_p, type,"0");
                sqlwhat = " insert into " + stbr + " select zrzx,rygh, sj" + theta + "(" + sj + ") " + suppliment + " from " + stb_p;
            }
            Global.ExecuteSQL(sqlwhat);
        }

        /// <summary>
        /// Computes constant sj theta item sxm for each unit, with the item sum as the right
        /// operand.
        /// </summary>
        private static void operate_calcu_ni(string stbr, string sj, string sxm, string theta, string type)          //constant and item operate
        {
            sxm = sxm.Replace("\\x", "").Replace("'", "''");
            sj = CheckConstant(sj);
            theta = CheckOperator(theta);


            string sqlwhat;
            string stb_p;

            string suppliment = "";
            if (g_bzb)
                suppliment = ",tdatetime,zy ";

            if (type == "ks")
            {
                stb_p = CreateTB_ks();
                sqlwhat = "insert into " + stb_p + "  select zrzx,sum(sj) sj " + suppliment + " from " + stb_ks +
                                   " where xmbm='" + sxm + "'   group by zrzx " + suppliment;
                Global.ExecuteSQL(sqlwhat); 

                // For division the item sum is the divisor. FillConstSJ gets "1e10" and any zero
                // sum is replaced by 1e10, so 3/0 becomes 3e-10.
                if (theta == "/")
                {
                    FillConstSJ(stb_p, type,"1e10");
                    sqlwhat = " update " + stb_p + " set sj=1e10 where sj=0";
                    Global.ExecuteSQL(sqlwhat);
                }
                else
                    FillConstSJ(stb_p, type, "0");

                // Writes (constant) theta sj for each summed row into the result table.
                sqlwhat = " insert into " + stbr + " select zrzx, (" + sj + ")" + theta + "sj " + suppliment + " from " + stb_p;
            }
            else
            {
                stb_p = CreateTB_gr();
                sqlwhat = "insert into " + stb_p + " select zrzx,rygh,sum(sj) sj " + suppliment + " from " + stb_ks +
                             " where xmbm='" + sxm + "'   group by zrzx,rygh " + suppliment;
                Global.ExecuteSQL(sqlwhat); 

                if (theta == "/")
                {
                    FillConstSJ(stb_p, type,"1e10");
                    sqlwhat = " update " + stb_p + " set sj=1e10 where sj=0";
                    Global.ExecuteSQL(sqlwhat);
                }
                else
                    FillConstSJ(stb_p, type, "0");

                sqlwhat = " insert into " + stbr + " select zrzx,rygh, (" + sj + ")" + theta + "sj " + suppliment + " from " + stb_p;
            }

            Global.ExecuteSQL(sqlwhat);
        }


        /// <summary>
        /// Sums each of the two item codes into its own new temporary table, then combines them row
        /// by row through operate_calcu_tt.
        /// </summary>
        private static void operate_calcu_ii(string stbr, string sxm, string sxm2, string theta,string type)   //item and item operate
        {
            string sqlwhat;
            string stb1;
            string stb2;

            sxm = sxm.Replace("\\x", "").Replace("'", "''");
            sxm2 = sxm2.Replace("\\x", "").Replace("'", "''");

            string suppliment = "";
            if (g_bzb)
                suppliment = ",tdatetime,zy ";

            if (type == "ks")
            {
                stb1 = CreateTB_ks();
                sqlwhat = "insert into " + stb1 + " select zrzx,sum(sj) sj " + suppliment + " from " + stb_ks +
                       " where xmbm='" + sxm + "' group by zrzx " + suppliment;
                Global.ExecuteSQL(sqlwhat); 

                stb2 = CreateTB_ks();
                sqlwhat = "insert into " + stb2 + " select zrzx,sum(sj) sj " + suppliment + " from " + stb_ks +
                    " where xmbm='" + sxm2 + "'   group by zrzx " + suppliment;
                Global.ExecuteSQL(sqlwhat);
 
            }
            else
            {
                stb1 = CreateTB_gr();
                sqlwhat = "insert into " + stb1 + " select zrzx,rygh,sum(sj) sj " + suppliment + " from " + stb_ks +
                            " where xmbm='" + sxm + "'  group by zrzx,rygh " + suppliment;
                Global.ExecuteSQL(sqlwhat);

                stb2 = CreateTB_gr();
                sqlwhat = "insert into " + stb2 + " select zrzx,rygh,sum(sj) sj " + suppliment + " from " + stb_ks +
                            " where xmbm='" + sxm2 + "'  group by zrzx,rygh " + suppliment;
                Global.ExecuteSQL(sqlwhat);

               
            }
            // For division, operate_calcu_tt rewrites zeros in stb2, the second item's temporary
            // table, not in stb_ks.
            operate_calcu_tt(stbr, stb1, stb2, theta,type);
        }

        /// <summary>
        /// Call before a calculation run, since the other methods write to and drop tables whose
        /// names are set here.
        /// </summary>
        public static void GetTempTable()
        {
              // Each table name is a fresh Global.GetTempTableName() result plus a fixed suffix.
              m_str_tbKD  = Global.GetTempTableName() + "_kd";
              m_str_tbHL  = Global.GetTempTableName() + "_HL";
              m_str_tbYJ  = Global.GetTempTableName() + "_yj";
                  m_str_tbYP  = Global.GetTempTableName() + "_yp";
              m_str_tbZX   = Global.GetTempTableName() + "_zx";
              m_str_tbEX   = Global.GetTempTableName() + "_EX";
              m_str_tbKJ   = Global.GetTempTableName() + "_KJ";
              m_str_tbQREX   = Global.GetTempTableName() + "_QREX";
              m_str_tbQRKJ   = Global.GetTempTableName() + "_QRKJ";
                  m_str_tbYPEX   = Global.GetTempTableName() + "_YPEX";
                  m_str_tbYPKJ   = Global.GetTempTableName() + "_YPKJ";
              m_str_tbResult   = Global.GetTempTableName() + "_result";
            // Reads Global.m_strDateD as digits in yyyyMMdd order: year from the first four, month
            // from the next two, day from the next two. A string shorter than eight characters or
            // with non-digits throws before anything is dropped.
            m_DateTimeCur = new DateTime(Convert.ToInt32(Global.m_strDateD.Substring(0, 4)), Convert.ToInt32(Global.m_strDateD.Substring(4, 2)), Convert.ToInt32(Global.m_strDateD.Substring(6, 2)));
            m_strDateTimeCur = m_DateTimeCur.ToString("yyyyMMdd");

            // Empties the list of temporary tables recorded as created, so none from an earlier
            // run is counted.
            saTemptableCreated.Clear();

            // Drops the tables named by m_strTT_zy and m_strTT_mz, which are not renamed by this
            // method.
            Global.ExecuteSQL("drop table " + m_strTT_zy);
            Global.ExecuteSQL("drop table " + m_strTT_mz);
        }

        
        #endregion 
    }
}
