/*
 * Allocates hospital-level expense rows for one report month across responsibility centers and,
 * for department-level reports, copies raw expense rows into a working table. ProcessZC_Y pairs
 * each unprocessed source row with every center in str_rt_K and fills a fixed ratio (gdbl) and an
 * allocation-basis ratio (fpyjbl). It computes each share as yssj*gdbl*fpyjbl, corrects rounding
 * through Process_XSJD_K and appends the result to str_rt_zc_K. The steps must run in this order,
 * because each reads columns that the previous step wrote. All methods share static table-name
 * fields, the precision m_iXSJD and helpers such as ExecuteSQL, GetReaders and GetSingValue.
 */
using System;
using DevExpress.XtraBars;
using System.Collections;
using System.Data.OleDb;
using System.Management;
using System.Security.Cryptography;
using Microsoft.Office.Interop.Owc11;
using System.Windows.Forms;
using System.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using System.Text;
using DevExpress.XtraEditors;
using System.Drawing.Printing;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Xsl;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization.Formatters.Binary;


namespace VELRETRO
{
	public partial class Global 
	{
        // 转义SQL字符串中的单引号
        private static string QuoteSqlValue(string value)
        {
            // A null value is returned unchanged; otherwise each single quote is doubled, so a'b
            // becomes a''b for use inside a quoted SQL literal.
            if (value == null)
                return value;
            return value.Replace("'", "''");
        }

        // 处理院级支出
        private static bool ProcessZC_Y(CBGCL bg, FormProgressNew dPro)
        {
            string errStr = "";
            string strSQL = "";

            // This shared static is set on every call, including calls that return early below.
            m_strFpyjZCLX = "支出";	// "自定义"

            dPro.ShowText("正在处理【院级】支出\n");
            // The connection is opened before the type check, so the early-return branch closes
            // it. Report types other than Y, and codes other than *2, count as success with
            // nothing done.
            OleDbConnection cnn = ConnectDB();
            if (bg.m_sType != "Y" && bg.m_sBH != "*2")//若是院级报表或*2,则继续
            {
                cnn.Close();
                return true;
            }

            errStr = "正在处理【院级】支出\n";
            errStr = errStr + bg.m_sBH + "  " + bg.m_sBM + "  时间：" + bg.m_sDate;
            dPro.ShowText(errStr);

            // The CROSS JOIN yields one row per source row per center, so 3 expense rows and 10
            // centers give 30 rows. Only unprocessed rows (sfcl=0) whose DateTime starts with the
            // six characters of bg.m_sDate are taken.
            strSQL = "SELECT a.XMBM as xmbm, a.XMNM as xmnm , b.BM as zrzx, b.NBBM as zrzxnm, a.DateTime as dateTime, a.BGLY as bgly, a.SJ as yssj  FROM "
                + str_t_hssj_Y + " a CROSS JOIN " + str_t_zrzx + " b WHERE  a.Type = '" + QuoteSqlValue(str_zc_lx) + "' and substring(a.DateTime,1,6) ='" + QuoteSqlValue(bg.m_sDate)
                + "' and a.sfcl=0 and bgly='" + QuoteSqlValue(bg.m_sBH) + "'";

            // select * maps by position, so the inner column order must match the seven listed
            // columns.
            strSQL = "insert into " + str_rt_K + " ( xmbm,xmnm,zrzx,zrzxnm,datetime,bgly,yssj)  select * from (" + strSQL + ") as c";
            ExecuteSQL(strSQL);
           
            // This resets every row of str_rt_K. gdbl=1 means no fixed ratio applies, and fpyjbl
            // stays 0 for any pair that step five skips.
            strSQL = " update " + str_rt_K + " set gdbl=1,fpyjbl = 0,sj=0";				//初始化分配系数
            ExecuteSQL(strSQL);

            
            // 2、处理固定比例
            errStr = "正在处理【院级】支出\n处理固定比例......";
            dPro.ShowText(errStr);

            // Picks fixed ratios of scope 个人 for this expense code and type. The inner join
            // condition is filtered by BL IS NOT NULL, so only matched pairs return.
            strSQL = " SELECT DISTINCT " + str_rt_K + ".XMBM + '  ' + " + str_rt_K + ".ZRZX AS Expr1, " + str_rt_K + ".XMBM, " 
                + str_rt_K + ".ZRZX, " + str_t_fpbl + ".BL FROM " + str_rt_K + " LEFT OUTER JOIN " + str_t_fpbl 
                + " ON " + str_rt_K + ".XMBM = " + str_t_fpbl + ".XM_BM AND " + str_rt_K + ".ZRZX = " + str_t_fpbl 
                + ".ZRZX_BM WHERE (" + str_t_fpbl + ".BL IS NOT NULL and zc_bh='" + QuoteSqlValue(str_zc) + "' and ZC_LX='" + QuoteSqlValue(str_zc_lx) + "' and fpfw ='个人')";

            OleDbDataReader dr = null;
            GetReaders(strSQL, ref cnn, ref dr);
            try
            {
                string xmbm, zrzx;
                double dbl;
                while (dr.Read())
                {
                    xmbm = dr.GetString(1);
                    zrzx = dr.GetString(2);
                    // BL is stored as a percentage, so 25 becomes 0.25.
                    dbl = dr.GetDouble(3) / 100;
                    strSQL = " update " + str_rt_K + " set gdbl = " + dbl + " where xmbm='" + QuoteSqlValue(xmbm) + "' and zrzx='" + QuoteSqlValue(zrzx) + "' ";
                    ExecuteSQL(strSQL);
                }
            }
            catch (OleDbException xn)
            {
                // Only OleDbException is caught here; other exceptions propagate after the finally
                // block closes the reader.
                ShowSqlError(xn);
            }
            finally
            {
                dr.Close();
            }


            // 3 处理分配依据

            errStr = "正在处理【院级】支出\n处理分配依据......";
            dPro.ShowText(errStr);

            // Collects each distinct item and basis-code pair of scope 科室 for this expense code
            // and type.
            strSQL = "SELECT distinct  " + str_rt_K + ".XMBM, " + str_t_fpyjbl + ".FPYJ_BM  FROM "
                + str_rt_K + " LEFT OUTER JOIN " + str_t_fpyjbl + " ON " + str_rt_K + ".XMBM = " + str_t_fpyjbl
                + ".XM_BM   WHERE (" + str_t_fpyjbl + ".BL IS NOT NULL and zc_bh='" + QuoteSqlValue(str_zc) + "' and ZC_LX='" + QuoteSqlValue(str_zc_lx) + "' and fpfw ='科室')";

            dr = null;
            GetReaders(strSQL, ref cnn, ref dr);
            try
            {
                string xmbm, fpyj, fpyjLX;
                while (dr.Read())
                {
                    xmbm = dr.GetString(0);
                    fpyj = dr.GetString(1);
                    // The basis's data source (sjly) chooses how its figures are gathered.
                    fpyjLX = GetSingValue(" select sjly from " + str_t_fpyj + " where bm = '" + QuoteSqlValue(fpyj) + "' and lx ='科室分配依据'");// 根据分配依据编码取数据来源
                    if (fpyjLX == "按工作(受益)量分配")
                    {
                        strSQL = " select * from " + str_t_hssj_K + " where type = '支出分配依据' and xmbm='" + QuoteSqlValue(fpyj) + "'";
                        // str2 ends with a trailing "and " and is passed as is to Copy_fpyj_K,
                        // together with the row query and the item code.
                        string str2 = " select sum(sj) from " + str_t_hssj_K + " where type = '支出分配依据' and xmbm='" + QuoteSqlValue(fpyj) + "' and ";
                        Copy_fpyj_K(strSQL, str2, xmbm);
                    }
                    else
                    {
                        // Every data source other than workload-based goes to Get_fpyj_special_K,
                        // with the source name, basis code and item.
                        Get_fpyj_special_K(fpyjLX, fpyj, xmbm);
                    }
                }
            }
            catch (OleDbException xn)
            {
                ShowSqlError(xn);
            }
            finally
            {
                dr.Close(); ;
            }

            // 4、计算分配系数
            errStr = "正在处理【院级】支出\n计算分配系数......";
            dPro.ShowText(errStr);

            CalcuZS(str_rt_fpK, "K");

            // A share is the row amount over its total. For example, yssj 20 with zs 80 gives
            // 0.25. Rows whose zs is null or not above 1e-10 keep their earlier fpyjbl, which
            // avoids division by zero.
            strSQL = " update " + str_rt_fpK + " set fpyjbl = yssj / zs where zs is not null and zs > 1e-10 ";
            ExecuteSQL(strSQL);
            // Records the basis ratios in str_rt_fpxs_K, tagged as 支出 with the report code and
            // month.
            strSQL = " insert into " + str_rt_fpxs_K + " ( xmbm,xmlx,zrzx,fpyj,fpyjbl,bgly,datetime) " +
                        "select xmbm,'支出',zrzx,fpyj,fpyjbl ,'" + QuoteSqlValue(bg.m_sBH) + "','"
                        + QuoteSqlValue(bg.m_sDate) + "' from " + str_rt_fpK;
            ExecuteSQL(strSQL);


            //五、处理分配依据
            strSQL = " select distinct xmbm , zrzx from " + str_rt_K;
            dr = null;
            GetReaders(strSQL, ref cnn, ref dr);
            try
            {
                string xmbm, zrzx;
                double sumbl;
                ArrayList fpyjs, blList;
                while (dr.Read())
                {
                    xmbm = dr.GetString(0);
                    zrzx = dr.GetString(1);

                    // The lists are recreated for each pair, because the helper fills fpyjs and
                    // blList in parallel and index i pairs them.
                    fpyjs = new ArrayList();
                    blList = new ArrayList();
                    Get_fpyj_bl_from_FPYJBL(xmbm, "##", "科室", fpyjs, blList); // 从分配依据比例表取数据
                    // An item with no basis is skipped, so its fpyjbl stays 0 and the check below
                    // catches it.
                    if (fpyjs.Count <= 0)
                        continue;

                    sumbl = 0;
                    for (int i = 0; i < fpyjs.Count; i++)
                    {
                        sumbl = sumbl + GetSingValueDouble(" Select fpyjbl from " + str_rt_fpK + " where zrzx='" + QuoteSqlValue(zrzx) + "'  and fpyj='" + QuoteSqlValue(Convert.ToString(fpyjs[i])) + "' and xmbm='" + QuoteSqlValue(xmbm) + "'") * Convert.ToDouble(blList[i]);
                    }

                    strSQL = " update " + str_rt_K + " set fpyjbl=" + sumbl + " where xmbm ='" + QuoteSqlValue(xmbm) + "' and zrzx='" + QuoteSqlValue(zrzx) + "'  ";
                    ExecuteSQL(strSQL);
                }
            }
            catch (OleDbException xn)
            {
                ShowSqlError(xn);
            }
            finally
            {
                dr.Close();
            }

            // 检查项目 没有分配因依据
            ArrayList arrDebug = new ArrayList();
            // Sums the amounts and ratios over all centers of each item. An item with an amount
            // above 1e-5 but a ratio total below 1e-10 cannot be allocated.
            strSQL = " select xmbm, sum(yssj) as sumyssj,sum( fpyjbl) as sumbl from " + str_rt_K + " group by xmbm ";
            strSQL = " select xmbm from (" + strSQL + ") as b where sumyssj > 1e-5 and sumbl <1e-10 ";
            dr = null;
            GetReaders(strSQL, ref cnn, ref dr);
            try
            {
                string xmbm;
                while (dr.Read())
                {
                    xmbm = dr.GetString(0);
                    arrDebug.Add(xmbm);
                }
            }
            catch (OleDbException xn)
            {
                ShowSqlError(xn);
            }
            finally
            {
                dr.Close();
            }
            // Any such item aborts the run with false before sj is computed, so nothing from this
            // run reaches str_rt_zc_K.
            if (arrDebug.Count > 0)
            {
                String strDebug = "下列项目:没有责任中心分配依据,数据不能分配:\n";
                for (int i = 0; i < arrDebug.Count; i++)
                    strDebug += arrDebug[i] + "\n";
                MessageBox.Show(strDebug);
                cnn.Close();
                return false;               
            }


            // 六、计算分配数据
            errStr = "正在处理【院级】支出\n计算分配数据......";
            dPro.ShowText(errStr);
            // With yssj 1000, gdbl 1 and fpyjbl 0.32, sj becomes 320.
            strSQL = " update " + str_rt_K + " set sj = yssj *gdbl*fpyjbl ";
            ExecuteSQL(strSQL);


            // 调整分配数据的小数精度
            errStr = "正在处理【院级】支出\n调整数据小数精度......";
            dPro.ShowText(errStr);

            Process_XSJD_K(str_rt_K);

            // select * maps by position onto the ten listed columns, so str_rt_K's column order
            // must match.
            strSQL = " insert into " + str_rt_zc_K + " ( xmbm,xmnm,zrzx,zrzxnm,datetime,bgly,yssj,gdbl,fpyjbl,sj) select  * from " + str_rt_K;
            ExecuteSQL(strSQL);

            cnn.Close();
            return true;
        }


        // 1、处理小数精度
        /// <summary>
        /// 处理小数精度
        /// </summary>
        /// <param name="strK">表名</param>
        private static void Process_XSJD_K(string strK)
        {
            string strSQL;

            //	转换数据类型
            strSQL = " update " + strK + " set sj = cast(sj as decimal(38," + m_iXSJD.ToString() + "))";
            ExecuteSQL(strSQL);

            // Groups the shares of one source amount so that the sum of the rounded shares can be
            // compared with yssj.
            strSQL = " select xmbm,datetime,bgly,yssj,sum(sj) from " + strK + " group by xmbm,datetime,bgly,yssj";
            // This method opens its own connection for the reader and closes it at the end.
            OleDbConnection cnn = ConnectDB();
            OleDbDataReader dr = null;
            GetReaders(strSQL, ref cnn, ref dr);
            try
            {
                while (dr.Read())
                {
                    double yssj = dr.GetDouble(3);
                    double sumsj = 0;
                    try
                    {
                        // A null sum makes GetDouble throw; the exception is swallowed and the sum
                        // counts as 0.
                        sumsj = dr.GetDouble(4);
                    }
                    catch
                    {
                    }
                    // With three shares of 33.33 from 100, the leftover is 0.01.
                    double poorsj = yssj - sumsj;

                    // Differences below 10^-(m_iXSJD+1), such as 0.001 at 2 decimals, are treated
                    // as noise and left alone.
                    if (Math.Abs(poorsj) < Math.Pow(10, -1 * (m_iXSJD + 1))
                        || Math.Abs(poorsj) == 0)// 使用绝对值
                    {
                        continue;
                    }
                    string xmbm = dr.GetString(0);
                    string datetime = dr.GetString(1);
                    string bgly = dr.GetString(2);

                    // Ordering by sj descending puts the center with the largest share first.
                    strSQL = " select zrzx from " + strK + " where xmbm='" + QuoteSqlValue(xmbm) + "' and datetime ='"
                        + QuoteSqlValue(datetime) + "' and bgly='" + QuoteSqlValue(bgly) + "' order by sj desc";
                    string zrzx = GetSingValue(strSQL);

                    // The whole leftover goes to that one center, so 33.33 becomes 33.34 and the
                    // shares total 100 again.
                    strSQL = " update " + strK + " set sj = sj+(" + poorsj + ") where"
                           + "  xmbm='" + QuoteSqlValue(xmbm) + "' and datetime ='"
                        + QuoteSqlValue(datetime) + "' and bgly='" + QuoteSqlValue(bgly) + "' and zrzx ='" + QuoteSqlValue(zrzx) + "'";
                    ExecuteSQL(strSQL);
                }
            }
            catch (OleDbException xn)
            {
                ShowSqlError(xn);
            }
            finally
            {
                dr.Close();
            }
            cnn.Close();
        }

        // 科室 处理科级支出
        private static bool ProcessZC_K_KS(CBGCL bg, FormProgressNew dPro)
        {
            string errStr = "";
            string strSQL = "";

            string strSQL_00 = null;
            string strSQL_01 = null;

            m_strFpyjZCLX = "支出";	// "自定义"

            // Only department-type reports, or the code *2, load data; any other type skips
            // straight to returning true.
            dPro.ShowText("正在处理【科级】支出\n");

            // 一、读取数据
            if (bg.m_sType == "K" || bg.m_sBH == "*2")//若是科级报表或*2,则继续
            {
                errStr = "正在处理【科级】支出\n";
                errStr = errStr + bg.m_sBH + "  " + bg.m_sBM + "  时间：" + bg.m_sDate;
                dPro.ShowText(errStr);


                //	1、取出需要进行分摊的数据

                strSQL_00 = " select gh as rygh,bm as zrzx, a.nbbm as rynm from " + str_t_rydy
                          + " a left outer join " + str_t_zrzx + " b on a.zrzx = b.mc where bm is not null ";

                // Takes unprocessed department rows of this expense type, report code and month,
                // using the same six-character date prefix match as the hospital-level step.
                strSQL_01 = " select * from " + str_t_hssj_K + " where type ='" + QuoteSqlValue(str_zc_lx) + "' and bgly ='" + QuoteSqlValue(bg.m_sBH)
                + "' and sfcl=0 and substring(DateTime,1,6) ='" + QuoteSqlValue(bg.m_sDate) + "'";

                // select * relies on str_rt_K having the same columns, in the same order, as
                // str_t_hssj_K.
                strSQL = " insert into " + str_rt_K + "  select * from (" + strSQL_01 + ") as c ";

                ExecuteSQL(strSQL);

            }

            // Returns true in every case, including reports that were skipped.
            return true;
        }
    }
}
