/*
 * Writes allocation weights for special allocation bases. Each routine looks up a basis code's
 * type (lx), staff-category list (ryfl) and condition (tj) in str_t_fpyj and turns them into a
 * query that yields one weight per department or per staff member. It sums those weights into a
 * common denominator fz, then inserts each weight beside fz into str_rt_fpK, str_rt_fpR_FZ or
 * str_rt_fpR. Two dispatchers pick the income-based or headcount-based routine from an
 * allocation-kind string. All SQL is built by concatenation, and EscapeSqlText doubles quotes in
 * spliced text. Each routine opens a connection with ConnectDB, streams rows through GetReaders,
 * calls Global.ExecuteSQL per insert, and closes reader and connection before returning true.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VELRETRO
{
    public partial class Global
    {

        /// <summary>
        /// Doubles every single quote so a value can sit inside a quoted SQL literal; e.g. O'Neil
        /// becomes O''Neil. Null comes back as null, and string concatenation turns it into an
        /// empty string in the query.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Writes one row per department into str_rt_fpK for basis fpyj under item xm, holding the
        /// department's weight rs and the total fz, so its share is rs/fz. Nothing is written
        /// unless the basis type is 科室分配依据 and tj contains 总 or 净.
        /// </summary>
        private static bool Get_fpyj_special_rs_K(string fpyj,string xm)
        {
            // bok is never changed, so the method returns true whenever it returns at all; SQL
            // errors surface only through ShowSqlError.
            bool bok = true;
            string strSql = null;

            // Escaped once here and then reused in every query and insert below, so these values
            // must not be escaped a second time.
            fpyj = EscapeSqlText(fpyj);
            xm = EscapeSqlText(xm);

            //读取科室分配依据信息
            string strType = GetSingValue(" select lx from " + str_t_fpyj + " where bm='" + fpyj + "'");
            // ryfl must come back as a non-null string, because its Length drives the loop below.
            string strRyfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string strTj = GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + fpyj + "'");

            //得到科室分配依据的人员分类条件
            string where = " where ( 1=2 ";

            // The leading 1=2 is false, so rows pass only through an added OR CBFL=... term, and
            // an empty ryfl matches nobody. Each pass takes one code off strRyfl through
            // GetCodeFromTextTruncat, which must shorten the string for the loop to end, and looks
            // up that code's category name in str_t_sxdy; e.g. two codes give ( 1=2 or CBFL
            // ='name1' or CBFL ='name2') .
            while (strRyfl.Length > 0)
            {
                string CBFL = Global.GetCodeFromTextTruncat(ref strRyfl, ",");
                where += " or CBFL ='" + EscapeSqlText(GetSingValue(" Select mc from " + str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlText(CBFL) + "'")) + "'";
            }
            where += ") ";

            // Opened before the branch and closed on every path out, including the early return
            // when no query was built; GetReaders takes it by ref.
            OleDbConnection cnt = ConnectDB();


            if (strType == "科室分配依据")
            {

                // When tj contains neither marker, strsql_sub stays null and nothing is written.
                string strsql_sub = null;
                // 总 is tested before 净, so a condition containing both takes the staff-count path.
                if (strTj.IndexOf("总") != -1)
                {

                    // Counts the filtered staff per department name in str_t_rydy; the join below
                    // maps each name to its department code bm and drops names with no department
                    // record.
                    strsql_sub = " ( select zrzx , cast( count(*) as float) as rs from " + str_t_rydy + where  + " group by zrzx ) as b ";

                    strsql_sub = " select a.bm, b.rs as rs from " + strsql_sub + " left outer join " + str_t_zrzx + " a on b.zrzx=a.mc where a.bm is not null";

                }
                else if (strTj.IndexOf("净") != -1)//医务人员不能参与到科室茅底的的人数
                {

                    // Gives each staff number its department code and category, so participation
                    // rows keyed by department code and staff number can be filtered by category.
                    string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                    // A department's weight is the sum of sfcy times jsxs over its participants in
                    // item xm; e.g. three people with sfcy 1, 1, 0 and jsxs 1, 1.5, 1 give 2.5.
                    strsql_sub = " ( select  zrzx_bm as zrzx, sum(cast(sfcy as float) *jsxs) as rs from " + str_t_cyry_zc + " aa left outer join (" + strsql_cbfl + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " + where + " and  xm_bm ='" + xm + "' group by zrzx_bm ) as b ";

                    strsql_sub = " select a.bm, b.rs as rs from " + strsql_sub + " left outer join " + str_t_zrzx + " a on b.zrzx=a.bm where a.bm is not null";
                }
                // Still null only when tj held neither marker; the connection is closed before
                // leaving.
                if (strsql_sub == null)
                {
                    cnt.Close();
                    return bok;
                }

                    //科室1分配一个工分人数
                    double fz = GetSingValueDouble(" select cast(sum(c.rs) as float ) from (" + strsql_sub + ") as c");

                    // fz comes from a separate query over the same subquery before any row is
                    // read, so every inserted row carries the same denominator; e.g. weights 3 and
                    // 5 give rows (3, 8) and (5, 8).
                    OleDbDataReader Reader = null;
                    GetReaders(strsql_sub, ref cnt, ref Reader);

                    try
                    {
                        while (Reader.Read())
                        {

                            // The department code is escaped because it goes back into the insert
                            // statement.
                            string zrzx_bm = EscapeSqlText(Reader.GetString(0));
                            double rs = Reader.GetDouble(1);
                            // Columns are item, department, basis, weight and denominator,
                            // followed by the constants 1 and '##'.
                            strSql = " insert into " + str_rt_fpK + " values('" + xm + "','" + zrzx_bm + "','" + fpyj + "'," + rs + "," + fz + ",1,'##')";
                            Global.ExecuteSQL(strSql);
                        }

                    }
                    catch (OleDbException ee)
                    {
                        // An SQL error ends the loop after the message; rows already inserted
                        // stay, since nothing here rolls them back.
                        Global.ShowSqlError(ee);
                    }
                    finally
                    {
                        Reader.Close();
                    }
            }

            cnt.Close();

            return bok;
        }

        /// <summary>
        /// Routes by allocation kind to the routine that writes str_rt_fpR_FZ: 按收入分配 to the income
        /// one, 按人数分配 to the headcount one. Any other kind writes nothing, and the returned bool is
        /// ignored.
        /// </summary>
        private static void Get_fpyj_special_R_FZ(string yjlx, string fpyj, string zrzx, string xm)
        {

            switch (yjlx)
            {
                case "按收入分配":
                    Get_fpyj_special_sr_R_FZ(fpyj, zrzx,xm);
                    break;

                case "按人数分配":

                    Get_fpyj_special_rs_R_FZ(fpyj, zrzx,xm);

                    break;

                default:
                    break;

            }

        }




        /// <summary>
        /// Writes one row per staff member of department zrzx into str_rt_fpR_FZ for a person-level
        /// income basis under item xm. Works only for type 个人分配依据; tj selects total income (总),
        /// income scaled by participation from str_t_cyry_fz (净), or income from a listed set of
        /// items.
        /// </summary>
        private static bool Get_fpyj_special_sr_R_FZ(string fpyj, string zrzx, string xm)
        {
            bool bok = true;
            string strSql = null;

            fpyj = EscapeSqlText(fpyj);
            zrzx = EscapeSqlText(zrzx);
            xm = EscapeSqlText(xm);

            //读取科室分配依据信息
            string strType = GetSingValue(" select lx from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string strRyfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string strTj = GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + fpyj + "'");

            string where = " where ( 1=2 ";

            while (strRyfl.Length > 0)
            {
                string CBFL = Global.GetCodeFromTextTruncat(ref strRyfl, ",");
                where += " or CBFL ='" + EscapeSqlText(GetSingValue(" Select mc from " + str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlText(CBFL) + "'")) + "'";
            }
            where += ") ";


            OleDbConnection cnt = ConnectDB();

            if (strType == "个人分配依据")
            {

                // Every branch ends with a query returning (rygh, sumsj) for department zrzx,
                // which both the total and the reader below use.
                if (strTj.IndexOf("总") != -1)
                {
                    string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                    // Sums income sj per department and staff number across all items.
                    strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

                    // Attaches each person's category for the ryfl filter; income with no matching
                    // staff record gets a null cbfl and fails every CBFL comparison.
                    strSql = "select zrzx,rygh,sumsj,cbfl from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";

                    strSql = "select rygh, sumsj from (" + strSql + ") as e  " + where + " and zrzx = '" + zrzx + "'";
                }
                else if (strTj.IndexOf("净") != -1)//医务人员不能参与到科室茅底的的人数
                {

                    string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                    strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

                    // Joins the participation rows recorded for this item (fzks_bm = xm); a person
                    // without one gets null sfcy and jsxs, so their scaled income is null and SUM
                    // skips it.
                    strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh left join ( select * from " + str_t_cyry_fz  + " where fzks_bm ='" + xm  + "') as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";

                    strSql = "select rygh,sumsj*sfcy*jsxs as sumsj from (" + strSql + ") as e " + where + " and zrzx='" + zrzx + "'";

                }
                else
                {

                    // Otherwise tj is a ';'-separated item list whose last character is dropped
                    // before splitting; e.g. "A;B;" gives A and B. The appended '' entry keeps the
                    // IN list valid even if the list is empty, as with an empty tj.
                    string[] arrCbfl = (strTj.Length > 0 ? strTj.Substring(0, strTj.Length - 1) : strTj).Split(';');

                    // e.g. items A and B build the list ('A','B','').
                    string inset = " (";

                    for (int i = 0; i < arrCbfl.Length; i++)
                        inset += "'" + EscapeSqlText(arrCbfl[i]) + "',";

                    inset += "'')";

                    string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";


                    // Only income from the listed item codes (xmbm) is counted.
                    strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " where xmbm in " + inset + " group by zrzx,rygh ";

                    strSql = "select zrzx,rygh,sumsj,cbfl from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";


                    strSql = "select rygh, sumsj from (" + strSql + ") as e  " + where + " and zrzx = '" + zrzx + "'";

                }



                //科室2分配的总工分

                double fz = GetSingValueDouble(" select cast(sum(f.sumsj) as float ) from (" + strSql + ") as f ");


                // When the total is zero, the query becomes every staff member of department zrzx
                // with weight 1.0, and fz becomes the headcount, so 4 staff get 1/4 each. The ryfl
                // filter does not apply here.
                if (Math.Abs(fz) < 0.0000000001)
                {
                    strSql = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";
                    strSql = " select a.gh  rygh,cast(1.0 as float) as sj from (" + strSql + ") as a where a.bm = '" + zrzx + "'";
                    fz = GetSingValueDouble(" select cast(count(*) as float ) from (" + strSql + ") as g ");
                }

                // Reads whichever query is current, the weighted one or the equal-share fallback.
                OleDbDataReader Reader = null;
                GetReaders(strSql, ref cnt, ref Reader);

                try
                {
                    while (Reader.Read())
                    {

                        string ry_gh = EscapeSqlText(Reader.GetString(0));
                        double sj = 1.0;

                        // In the fallback, sj reads 1.0 and fz is the headcount, so the stored
                        // denominator gives an equal split.
                        if (Math.Abs(fz) > 0.0000000001)
                             sj =  Reader.GetDouble(1);

                        // Unlike the department table, each row also carries the department code
                        // and the staff number.
                        strSql = " insert into " + str_rt_fpR_FZ + " values('" + xm + "','" + zrzx + "','" + ry_gh + "','" + fpyj + "'," + sj + "," + fz + ",1,'##')";
                        Global.ExecuteSQL(strSql);
                    }
                }
                catch (OleDbException ee)
                {
                    // An SQL error ends the loop after the message; rows already inserted are
                    // kept.
                    Global.ShowSqlError(ee);
                }
                finally
                {
                    Reader.Close();
                }

            }

            cnt.Close();

            return bok;



        }

        /// <summary>
        /// Writes one row per staff member of department zrzx into str_rt_fpR_FZ for a person-level
        /// headcount basis. With 总 each filtered staff member weighs 1, so fz is the headcount;
        /// with 净 the weight is sfcy times jsxs from str_t_cyry_fz for item xm. Other types or
        /// conditions write nothing.
        /// </summary>
        private static bool Get_fpyj_special_rs_R_FZ(string fpyj, string zrzx, string xm)
        {
            bool bok = true;
            string strSql = null;

            fpyj = EscapeSqlText(fpyj);
            zrzx = EscapeSqlText(zrzx);
            xm = EscapeSqlText(xm);

            //读取科室分配依据信息
            string strType = GetSingValue(" select lx from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string strRyfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string strTj = GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + fpyj + "'");

            string where = " where ( 1=2 ";

            while (strRyfl.Length > 0)
            {
                string CBFL = Global.GetCodeFromTextTruncat(ref strRyfl, ",");
                where += " or CBFL ='" + EscapeSqlText(GetSingValue(" Select mc from " + str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlText(CBFL) + "'")) + "'";
            }
            where += ") ";


            OleDbConnection cnt = ConnectDB();

            if (strType == "个人分配依据")
            {

                if (strTj.IndexOf("总") != -1)
                {

                    // Staff are filtered by category and matched to department zrzx through the
                    // department name; every weight is the constant 1.0.
                    strSql = " ( select zrzx , gh  from " + str_t_rydy + where + "  ) as b ";
                    strSql = " select gh, cast(1.0 as float)as rs from " + strSql + " left outer join " + str_t_zrzx + " a on b.zrzx=a.mc where bm='" + zrzx + "'";
                }
                else if (strTj.IndexOf("净") != -1)//医务人员不能参与到科室茅底的的人数
                {


                    string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                    // Rows with sfcy 0 remain but weigh 0; e.g. sfcy 1 with jsxs 0.8 weighs 0.8.
                    strSql = " ( select  zrzx_bm as zrzx,ry_gh, cast(sfcy as float) *jsxs as rs from " + str_t_cyry_fz + " aa left outer join (" + strsql_cbfl + ") as bb on aa.zrzx_bm=bb.bm and aa.ry_gh=bb.gh " + where + " and  fzks_bm ='" + xm + "'  ) as b ";

                    strSql = " select ry_gh, b.rs as rs from " + strSql + " left outer join " + str_t_zrzx + " a on b.zrzx=a.bm where bm='" + zrzx + "'";

                }
                // Null only when tj held neither marker, since strSql is not assigned otherwise.
                if (strSql == null)
                {
                    cnt.Close();
                    return bok;
                }

                // e.g. weights 1, 0.8 and 0 give fz 1.8, stored on each of the three rows.
                double fz = GetSingValueDouble(" select cast(sum(c.rs) as float ) from (" + strSql + ") as c");
    
                OleDbDataReader Reader = null;
                GetReaders(strSql, ref cnt, ref Reader);

                try
                {
                    while (Reader.Read())
                    {

                        string ry_gh = EscapeSqlText(Reader.GetString(0));
                        double sj = Reader.GetDouble(1);

                        strSql = " insert into " + str_rt_fpR_FZ + " values('" + xm + "','" + zrzx + "','" + ry_gh + "','" + fpyj + "'," + sj + "," + fz + ",1,'##')";
 
                        Global.ExecuteSQL(strSql);
                    }
                }
                catch (OleDbException ee)
                {
                    Global.ShowSqlError(ee);
                }
                finally
                {
                    Reader.Close();
                }

            }

            cnt.Close();

            return bok;

        }





        /// <summary>
        /// Same routing as the str_rt_fpR_FZ dispatcher, but to the routines that write str_rt_fpR;
        /// unknown kinds write nothing.
        /// </summary>
        private static void Get_fpyj_special_R(string yjlx, string fpyj, string zrzx, string xm)
        {

            switch (yjlx)
            {
                case "按收入分配":
                    Get_fpyj_special_sr_R(fpyj, zrzx, xm);
                    break;

                case "按人数分配":

                    Get_fpyj_special_rs_R(fpyj, zrzx, xm);

                    break;

                default:
                    break;

            }

        }

         


        /// <summary>
        /// Writes per-person income weights for department zrzx into str_rt_fpR under item xm. It
        /// follows the str_rt_fpR_FZ income routine but matches the longer phrases 参与分配的总收入 and
        /// 参与分配的净收入, takes participation from str_t_cyry_zc, and writes nothing when the total is
        /// zero rather than splitting equally.
        /// </summary>
        private static bool Get_fpyj_special_sr_R(string fpyj,string zrzx,string xm)
        {
            bool bok = true;
            string strSql = null;

            fpyj = EscapeSqlText(fpyj);
            zrzx = EscapeSqlText(zrzx);
            xm = EscapeSqlText(xm);

            //读取科室分配依据信息
            string strType = GetSingValue(" select lx from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string strRyfl = GetSingValue(" select ryfl from " + str_t_fpyj + " where bm='" + fpyj + "'");
            string strTj = GetSingValue(" select tj from " + str_t_fpyj + " where bm='" + fpyj + "'");

            string where = " where ( 1=2 ";

            while (strRyfl.Length > 0)
            {
                string CBFL = Global.GetCodeFromTextTruncat(ref strRyfl, ",");
                where += " or CBFL ='" + EscapeSqlText(GetSingValue(" Select mc from " + str_t_sxdy + " where dxlx='员工角色' and sxlx='成本分类' and dm='" + EscapeSqlText(CBFL) + "'")) + "'";
            }
            where += ") ";


            OleDbConnection cnt = ConnectDB();

            if (strType == "个人分配依据")
            {

                // When m_bKNZY is set, the second group of queries is used: every branch, the
                // total-income one included, multiplies income by sfcy and jsxs and keeps only
                // rows with knzy = 1.
                if (!m_bKNZY)
                {
                    if (strTj.IndexOf("参与分配的总收入") != -1)
                    {
                        string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                        strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

                        strSql = "select zrzx,rygh,sumsj,cbfl from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";

                        strSql = "select rygh, sumsj from (" + strSql + ") as e  " + where + " and zrzx = '" + zrzx + "'";
                    }
                    else if (strTj.IndexOf("参与分配的净收入") != -1)//医务人员不能参与到科室茅底的的人数
                    {

                        string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                        strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

                        // Participation comes from str_t_cyry_zc rows for this item (xm_bm = xm);
                        // people without one get a null product, which SUM skips.
                        strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh left join (select * from  " + str_t_cyry_zc + "  where xm_bm ='" + xm + "') as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";

                        strSql = "select rygh,sumsj*sfcy*jsxs as sumsj from (" + strSql + ") as e " + where + " and zrzx='" + zrzx + "'";
                    }
                    else
                    {

                        // Parsed like the item list in the str_rt_fpR_FZ income routine: last
                        // character dropped, split on ';', then closed with an empty entry.
                        string[] arrCbfl = (strTj.Length > 0 ? strTj.Substring(0, strTj.Length - 1) : strTj).Split(';');

                        string inset = " (";

                        for (int i = 0; i < arrCbfl.Length; i++)
                            inset += "'" + EscapeSqlText(arrCbfl[i]) + "',";

                        inset += "'')";

                        string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";


                        strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " where xmbm in " + inset + " group by zrzx,rygh ";

                        strSql = "select zrzx,rygh,sumsj,cbfl from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh ";


                        strSql = "select rygh, sumsj from (" + strSql + ") as e  " + where + " and zrzx = '" + zrzx + "'";

                    }
                }
                else
                {

                    if (strTj.IndexOf("参与分配的总收入") != -1)
                    {
                        string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                        strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

                        strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs,knzy from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh left join (select * from  " + str_t_cyry_zc + "  where xm_bm ='" + xm + "') as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";

                        // knzy = 1 also drops people with no participation row, because their null
                        // knzy fails the comparison.
                        strSql = "select rygh,sumsj*sfcy*jsxs as sumsj from (" + strSql + ") as e " + where + " and zrzx='" + zrzx + "' and knzy =1";
                    }
                    else if (strTj.IndexOf("参与分配的净收入") != -1)//医务人员不能参与到科室茅底的的人数
                    {

                        string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";

                        strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " group by zrzx,rygh ";

                        strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs,knzy from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh left join (select * from  " + str_t_cyry_zc + "  where xm_bm ='" + xm + "') as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";

                        strSql = "select rygh,sumsj*sfcy*jsxs as sumsj from (" + strSql + ") as e " + where + " and zrzx='" + zrzx + "' and knzy =1";
                    }
                    else
                    {

                        // Same item-list parsing as above; the participation join and knzy filter
                        // apply here too.
                        string[] arrCbfl = (strTj.Length > 0 ? strTj.Substring(0, strTj.Length - 1) : strTj).Split(';');

                        string inset = " (";

                        for (int i = 0; i < arrCbfl.Length; i++)
                            inset += "'" + EscapeSqlText(arrCbfl[i]) + "',";

                        inset += "'')";

                        string strsql_cbfl = " select bm ,gh,a.cbfl from " + str_t_rydy + " a left outer join " + str_t_zrzx + " b on a.zrzx=b.mc ";


                        strSql = " select zrzx,rygh, sum(sj) as sumsj from " + str_t_sr_R + " where xmbm in " + inset + " group by zrzx,rygh ";

                        strSql = "select zrzx,rygh,sumsj,cbfl,sfcy,jsxs,knzy from (" + strSql + ") as c left outer join (" + strsql_cbfl + ") as d  on d.bm =c.zrzx and d.gh = c.rygh left join (select * from  " + str_t_cyry_zc + "  where xm_bm ='" + xm + "') as cc on cc.zrzx_bm =c.zrzx and cc.ry_gh = c.rygh ";


                        strSql = "select rygh,sumsj*sfcy*jsxs as sumsj from (" + strSql + ") as e " + where + " and zrzx='" + zrzx + "' and knzy =1";

                    }
                }



                //科室2分配的总工分
                
                double fz = GetSingValueDouble(" select cast(sum(f.sumsj) as float ) from (" + strSql + ") as f ");


                
                // A zero total leaves every share undefined, so the method returns without
                // writing, after closing the connection.
                if(Math.Abs(fz)<0.0000000001)
                {
                    cnt.Close();
                    return bok;//总工分=0,不进行科室2分配
                }

                OleDbDataReader Reader = null;
                GetReaders(strSql, ref cnt, ref Reader);

                try
                {
                    while (Reader.Read())
                    {

                        string ry_gh = EscapeSqlText(Reader.GetString(0));
                        // A null scaled income, from a missing participation row, is stored as 0
                        // instead of being read as a double.
                        double sj = Reader.IsDBNull(1) ? 0 : Reader.GetDouble(1);

                        // Columns are item, department, staff number, basis, weight and
                        // denominator, then the constants 1 and '##'.
                        strSql = " insert into " + str_rt_fpR + " values('" + xm + "','" + zrzx + "','" + ry_gh + "','" + fpyj + "'," + sj + "," + fz + ",1,'##')";

                        Global.ExecuteSQL(strSql);
                    }
                }
                catch (OleDbException ee)
                {
                    // An SQL error stops further inserts; rows already written are not undone.
                    Global.ShowSqlError(ee);
                }
                finally
                {
                    Reader.Close();
                }

            }

            cnt.Close();

            return bok;

        }







    }
}
