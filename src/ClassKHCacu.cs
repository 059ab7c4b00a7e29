/*
 * Evaluates performance-assessment formulas against SQL Server data. CacuGS takes a formula of the
 * form /X<item>=expression and passes it to ReplaceData, which swaps each data reference (/B, /K,
 * /R and similar markers) for the name of a temporary table. CacuGS then evaluates the expression
 * with an operator stack and an operand stack, handing conditional functions such as \SUMF or
 * \LOOKUPK to their operate_ helpers. CalcuGS_ fills each referenced table by walking the months
 * of its date range and calling GetDataofDate once per month; the first successful month creates
 * the table and later months append to it, with the shared list saTemptableCreated recording which
 * tables already exist. A table result is summed into the caller's result table, while a scalar
 * result is returned as text.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Management;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VELRETRO
{
    public partial class ClassKHCacu
    {
        #region 需转入存储过程
        private static string m_strKHDY;		//考核方案项数据表名
        private static string m_strKHRY;		//考核人员定义数据表名
        private static string m_str_tbKD;		//课时定义数据表名
        private static string m_str_tbHL;		//收费定义数据表名
        private static string m_str_tbYJ;		//材料价格表名
        private static string m_str_tbYP;		//药品价格表名
        private static string m_str_tbZX;		//治疗项目价格表名
        private static string m_str_tbEX;		//额外收入定义数据表名
        private static string m_str_tbKJ;		//考勤定义数据表名

        private static string m_str_tbQREX;	//确认数据表－导入额外（全部）
        private static string m_str_tbQRKJ;	//确认数据表－导入考勤－全部
        private static string m_str_tbYPEX;	//门诊确认数据表－导入额外（药品）
        private static string m_str_tbYPKJ;	//门诊确认数据表－导入考勤－药品
        public static string m_str_tbResult;	//计算结果能入数据表名
        #endregion

        #region 存储计算中间数据的全局变量

        private static DateTime m_DateTimeCur;
        private static string m_strDateTimeCur;

        /// <summary>
        /// Passed to Global.GetGSDate together with each data reference and its period when
        /// CalcuGS_ resolves the reference's date range.
        /// </summary>
        private static string g_strDate;
        /// <summary>
        /// Joined to a fixed name marker in g_bbgs mode 2 to pull extra people from the
        /// assessed-people table into the filters.
        /// </summary>
        private static string g_xzbm;
        private static string g_kjq;                    //当前会计区

        #endregion

        public ClassKHCacu()
        {
        }

        #region 处理替换公式
        /// <summary>
        /// 把公式中的/B、/X等各项替换成计算结果
        /// </summary>
        /// <param name="gs">当前公式</param>
        private static void ReplaceData(ref string gs, string kjq, bool ks,
                                        FormProgressNew formProgress, bool bzb, string zrzx)
        {
            gs = Global.ReplaceDataFomula(gs);
            // The three branches are tested in order, so a formula containing /LOOKUPK is treated
            // as a lookup even if it also contains /E or /Q.
            if (gs.IndexOf("/LOOKUPK") != -1)
            {
                //重定向所有函数的/
                gs = gs.Replace("/LOOKUPK", "\\LOOKUPK");
                // Keeps only the expression after the first '=', dropping the /X item prefix; no
                // data references are resolved for these function formulas, and CacuGS later reads
                // the function token in its backslash form.
                gs = gs.Substring(gs.IndexOf("=") + 1);
            }
            else if (gs.IndexOf("/E") != -1)
            {
                //重定向所有函数的/
                gs = gs.Replace("/E", "\\E");
                gs = gs.Substring(gs.IndexOf("=") + 1);
            }
            else if (gs.IndexOf("/Q") != -1)
            {
                //重定向所有函数的/
                gs = gs.Replace("/Q", "\\Q");
                gs = gs.Substring(gs.IndexOf("=") + 1);
            }
            else
            {
                // list1 and list2 pair each function marker with its backslash spelling by index,
                // so Replace can switch between the two spellings in either direction.
                ArrayList list1 = new ArrayList();
                list1.Add("/SUMF");
                list1.Add("/COUNTF");
                list1.Add("/COUNTV");
                list1.Add("/LOOKUPF");
                list1.Add("/AVERAGEF");
                list1.Add("/E");
                list1.Add("/Q");

                ArrayList list2 = new ArrayList();
                list2.Add("\\SUMF");
                list2.Add("\\COUNTF");
                list2.Add("\\COUNTV");
                list2.Add("\\LOOKUPF");
                list2.Add("\\AVERAGEF");
                list2.Add("\\E");
                list2.Add("\\Q");

                string gsPart;

                //预先替换所有的"/"为"\"
                string operator1 = "+-*()\\";
                // These data-reference markers keep their slash. Every other slash is a division
                // sign or a function marker and becomes a backslash, so later scans for '/' stop
                // only at data references. operator1 lists the characters that end a
                // data-reference segment.
                ArrayList arr1 = new ArrayList();
                arr1.Add("/B");
                arr1.Add("/D");
                arr1.Add("/X");
                arr1.Add("/K");
                arr1.Add("/G");
                arr1.Add("/R");
                arr1.Add("/L");
                arr1.Add("/V");
                arr1.Add("/?K");
                arr1.Add("/?G");
                // A slash directly before a parenthesis is never a data reference, so it is
                // rewritten up front.
                gs = gs.Replace("/(", "\\(");

                // A '/' whose two-character prefix is neither a listed marker nor '/?' becomes a
                // backslash. For example, 'A/2' becomes 'A\2', while '/B1' keeps its slash.
                for (int i = 0; i < gs.Length; i++)
                {
                    if (gs[i] == '/' && i + 1 <= gs.Length)
                    {
                        string gsPart2 = gs.Substring(i, 2);
                        bool b2 = false;
                        for (int j = 0; j < arr1.Count; j++)
                        {
                            if (gsPart2 == arr1[j].ToString() || gsPart2 == "/?")
                            {
                                b2 = true;
                                break;
                            }
                        }
                        if (!b2)
                        {
                            gs = gs.Remove(i, 1);
                            gs = gs.Insert(i, "\\");
                        }
                    }
                }


                // Function markers that the loop turned into backslashes are switched back to
                // their slash form here.
                for (int i = 0; i < list1.Count; i++)
                    gs = gs.Replace(list2[i].ToString(), list1[i].ToString());

                //处理/X
                ArrayList arr2 = new ArrayList();
                // Only a formula with an /X item part before '=' is processed further; xmbm is the
                // item code handed to every CalcuGS_ call for this formula.
                Global.GetFormulaPart(gs, "/X", "=", arr2);
                if (arr2.Count > 0)
                {
                    string xmbm = arr2[0].ToString();
                    // From here on, only the right-hand side of the formula is scanned.
                    gs = gs.Substring(gs.IndexOf("=") + 1);
                    // Each pass handles the first remaining '/'. A non-marker slash is neutralised
                    // to a backslash. A marker starts a segment running up to the next operator1
                    // character; CalcuGS_ evaluates that segment, and its returned table name
                    // replaces it. The loop ends when no slash is left.
                    while (gs.IndexOf("/") != -1)
                    {
                        //处理/B...(...);
                        int index = gs.IndexOf("/");
                        bool b1 = false;

                        for (int i = 0; i < arr1.Count; i++)
                        {
                            // IndexOf finds only the first occurrence of each marker, so the slash
                            // counts as a marker only when the earliest occurrence of some marker
                            // sits exactly at index.
                            if (index == gs.IndexOf(arr1[i].ToString()))
                            {
                                b1 = true;
                                break;
                            }
                        }

                        if (!b1)
                        {
                            gs = gs.Remove(index, 1);
                            gs = gs.Insert(index, "\\");
                            continue;
                        }

                        gsPart = "";
                        // Example: in '/B1/K01+5' the segment is '/B1/K01', because '/' is not in
                        // operator1 and the '+' ends it.
                        for (int i = index; i < gs.Length; i++)
                        {
                            if (operator1.IndexOf(gs[i]) != -1)
                            {
                                break;
                            }
                            gsPart += gs[i];
                        }

                        if (gsPart == "")
                        {
                            continue;
                        }

                        // The returned name replaces every identical segment at once, so a
                        // reference that repeats in the formula is fetched only once.
                        string value = CalcuGS_(xmbm, gsPart, kjq, ks, formProgress, bzb, zrzx);
                        gs = gs.Replace(gsPart, value);
                    }

                    // Restores the division slashes first, then turns function markers back to the
                    // backslash form that CacuGS looks for when it reads tokens.
                    gs = gs.Replace("\\", "/");
                    for (int i = 0; i < list1.Count; i++)
                        gs = gs.Replace(list1[i].ToString(), list2[i].ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// 替换公式中的变量为同条件下的比较数或替换为计算结果
        /// </summary>
        public static string RepalceVar_always(string sr, Hashtable ht)
        {
            // An empty string is returned unchanged.
            if (sr.Length <= 0)
            {
                return sr;
            }

            // Occurrences followed by a space are replaced first, as whole tokens. A
            // space-terminated longer key is therefore substituted before a shorter key that
            // prefixes it can rewrite part of it in the second pass. Hashtable order is not
            // defined, so keys that overlap in other ways can still clash.
            foreach (DictionaryEntry entry in ht)
            {
                sr = sr.Replace(Global.o2s(entry.Key) + " ", Global.o2s(entry.Value) + " ");
            }
            // The second pass catches keys that are not followed by a space, for example at the
            // end of the string.
            foreach (DictionaryEntry entry in ht)
            {
                sr = sr.Replace(Global.o2s(entry.Key), Global.o2s(entry.Value));
            }
            return sr;
        }

        /// <summary>
        /// 替换公式中的变量为同条件下的比较数
        /// </summary>
        public static string RepalceVar(string gs, Hashtable ht)
        {
            if (gs.Length <= 0)
            {
                return gs;
            }
            string text1 = gs;
            string text2 = "";
            // For a '#name=...' formula the left side is kept out of substitution: text2 gets the
            // part before '=', and text1 gets the rest including the '='.
            if (gs[0] == '#' && gs.IndexOf("=") != -1)
            {
                text2 = gs.Substring(0, gs.IndexOf("="));
                text1 = gs.Substring(gs.IndexOf("="));
            }
            foreach (DictionaryEntry entry in ht)
            {
                text1 = text1.Replace(Global.o2s(entry.Key) + " ", Global.o2s(entry.Value) + " ");
            }
            foreach (DictionaryEntry entry in ht)
            {
                text1 = text1.Replace(Global.o2s(entry.Key), Global.o2s(entry.Value));
            }
            // CODE( and TR( are evaluated only for '#' formulas, and only once no '#' variable is
            // left inside their parentheses.
            if (text2 != "")
            {
                if (text1.IndexOf("CODE(") != -1)
                {
                    // tt1 is everything before CODE(, and tt2 is the argument up to the first ')'.
                    // The converted argument replaces the call, and whatever followed the closing
                    // parenthesis is dropped.
                    string tt2 = text1.Substring(text1.IndexOf("CODE(") + 5);
                    string tt1 = text1.Substring(0, text1.IndexOf("CODE("));
                    if (tt2.IndexOf(")") != -1)
                        tt2 = tt2.Substring(0, tt2.IndexOf(")"));
                    if (tt2.IndexOf("#") == -1)
                    {
                        text1 = tt1 + Global.GetCodeFromText(tt2);
                    }
                }

                // TR(text,n) keeps the text minus its last n characters: for '=TR(ABCDE,2)', tt1
                // is '=', li is 2 and text1 becomes '=ABC'. The split uses the last comma, so the
                // text part may itself contain commas.
                if (text1.IndexOf("TR(") != -1)
                {
                    string tt2 = text1.Substring(text1.IndexOf("TR(") + 3);
                    string tt1 = text1.Substring(0, text1.IndexOf("TR("));
                    if (tt2.IndexOf(")") != -1)
                        tt2 = tt2.Substring(0, tt2.IndexOf(")"));
                    if (tt2.IndexOf("#") == -1)
                    {
                        int index1 = tt2.LastIndexOf(",");
                        if (index1 != -1)
                        {
                            int li = Global.O2I(tt2.Substring(index1 + 1));
                            tt2 = tt2.Substring(0, index1);
                            text1 = tt1 + tt2.Substring(0, tt2.Length - li);
                        }
                    }
                }
            }
            // The untouched left side is joined back to the substituted right side.
            gs = text2 + text1;
            return gs;

        }

        /// <summary>
        /// 取指定会计期间的考核数据存入过渡表
        /// </summary>
        /// <param name="gs">替换之后的公式</param>
        /// <param name="zrzx">责任中心</param>
        /// <param name="kjq">账套会计期间</param>
        /// <param name="ks">true：责任中心做收支/false：责任人做收支</param>
        /// <returns></returns>
        private static bool GetDataofDate(string gs, string kjq, bool ks,
                                        FormProgressNew formProgress, bool bzb, string zrzx,
                                        bool bRS, string tbr)
        {
            // Table names are 'tb' plus the account-set code, the period and a suffix, so each
            // month in a range reads its own set of tables.
            string tbKHDY = "tb" + Global.m_strZT + kjq + "_KHDY";			// 考核项数据表
            string tbJXKHZB = "tb" + Global.m_strZT + kjq + "_JXKHZB";		// 绩效考核指标
            string tbKHRYDY = "tb" + Global.m_strZT + kjq + "_khrydy";		// 考核人数据表
            string tbKHSJ_R = "tb" + Global.m_strZT + kjq + "_khsj_r";		// 人员项目数据
            string tbKHSJ_K = "tb" + Global.m_strZT + kjq + "_khsj_k";		// 科室项目数据

            string sqlWhere_KHDY = "";
            string sqlWhere_EX = "";
            string sqlWhere_KJ = "";
            string strJsbm = "";

            // A month without a _KHDY table returns false. CalcuGS_ then neither creates nor
            // records the temporary table for that month.
            if (!Global.IsTableExist(tbKHDY))
            {
                return false;
            }

            // GetSqlWhere fills the three filter clauses and strJsbm, the table whose xmbm column
            // limits which adjustment items are taken.
            GetSqlWhere(gs, kjq, ref sqlWhere_KHDY, ref sqlWhere_EX, ref sqlWhere_KJ,
                        ref strJsbm);

            string sqlbg;
            bool bTz = false;
            bool bTzje = false;
            // Without /B, no source filter applies.
            string sqlWhere_hzbg = " 1=1 ";

            // /B lists source codes separated by commas. TZ and TZJE are flags that add adjustment
            // rows; every other code is stored in a helper table that the bgly filter reads.
            if (gs.IndexOf("/B") != -1)
            {
                //用于计算的是结果表而不是计算结果的表
                string strbbtz = Global.GetTempTableName() + "_bg";
                sqlbg = " create table " + strbbtz + " (bh varchar(50))";
                Global.ExecuteSQL(sqlbg);

                ArrayList list1 = new ArrayList();
                Global.GetFormulaPart(gs, "/B", "/", list1);
                // Only a single /B part is read. If none is found, the helper table stays empty
                // and the bgly filter matches no rows.
                if (list1.Count == 1)
                {
                    string bgly = list1[0].ToString();
                    string[] lya = bgly.Split(',');
                    for (int i = 0; i < lya.GetLength(0); i++)
                    {
                        bgly = lya[i].Trim();
                        if (bgly == "")
                        {
                            continue;
                        }
                        else if (bgly == "TZ")
                        {
                            bTz = true;
                        }
                        else if (bgly == "TZJE")
                        {
                            bTzje = true;
                        }
                        else
                        {
                            // Deleting before inserting keeps one row per code when /B repeats a
                            // code; single quotes are doubled so the code stays inside the SQL
                            // literal.
                            sqlbg = " delete from " + strbbtz + " where bh ='" + bgly.Replace("'", "''") + "'";
                            Global.ExecuteSQL(sqlbg);
                            sqlbg = " insert into " + strbbtz + " values('" + bgly.Replace("'", "''") + "')";
                            Global.ExecuteSQL(sqlbg);
                        }
                    }
                }
                sqlWhere_hzbg = " bgly in ( select bh from " + strbbtz + ") ";
            }

            // Rewrites the filter for the adjustment table, whose zrzx holds a code followed by a
            // space and more text. The leading column name of the trimmed clause is replaced by
            // the part of zrzx up to its first space. For example, zrzx = 'A01' becomes
            // substring(zrzx,1,patindex('% %',zrzx)) = 'A01'.
            string zrzx_where = sqlWhere_KHDY.Trim();
            if (sqlWhere_KHDY != " 1=1 ")
                zrzx_where = " substring(zrzx,1,patindex('% %',zrzx)) " + zrzx_where.Substring(zrzx_where.IndexOf(" "));
            else
                zrzx_where = sqlWhere_KHDY;


            // The adjustment rows belong to the current period, so only the first month adds them.
            bool bTzFirst = false == saTemptableCreated.Contains(tbr);
            // bRS counts people: each distinct zrzx and rygh pair contributes 1.00, so summing sj
            // per zrzx gives a headcount.
            if (bRS)
            {
                sqlbg = " select distinct zrzx,rygh,1.00 sj from " + tbKHSJ_R + " where " + sqlWhere_KHDY + " and " + sqlWhere_hzbg;
                // The first month creates tbr with SELECT INTO and later months append to it. The
                // order matters because INSERT fails on a table that does not exist yet, and
                // SELECT INTO fails on one that does.
                if (false == saTemptableCreated.Contains(tbr))
                {
                    sqlbg = " select zrzx, sj into " + tbr + " from (" + sqlbg + ") as a ";
                }
                else
                {
                    sqlbg = " insert into " + tbr + "  select zrzx, sj from (" + sqlbg + ") as a ";
                }
                Global.ExecuteSQL(sqlbg);
            }
            else if (bzb)
            {
                // g_bbgs 2 widens both the data filter and the adjustment filter to people whose
                // name in the assessed-people table contains the fixed marker followed by g_xzbm.
                string ss1 = sqlWhere_KHDY;
                if (g_bbgs == 2)
                {
                    ss1 = " (" + sqlWhere_KHDY + " or rygh in ( select gh from " + tbKHRYDY + " where xm like '%外来" + g_xzbm + "%' )) ";
                    zrzx_where = " (" + zrzx_where + " or substring(zrgr,1,patindex('% %',zrgr)) in ( select gh from " + tbKHRYDY + " where xm like '%外来" + g_xzbm + "%' ) )";
                }
                //为设置表格和结果表也考虑上
                if (false == saTemptableCreated.Contains(tbr))
                {
                    // The bzb table carries zrzx, rygh, sj, tdatetime and zy. Because zy is the
                    // fixed label plus bgly, rows stay split by source and date when CacuGS groups
                    // them.
                    sqlbg =
                         " select zrzx,rygh,sum(cast(sj as float)) sj,datetime tdatetime,'表格数据'+bgly zy into " + tbr + " from " + tbKHSJ_R +
                           " where " + ss1 + " and " + sqlWhere_EX + " and " + sqlWhere_hzbg +
                           " group by zrzx,rygh,datetime,bgly " +
                           "";

                }
                else
                {
                    sqlbg =
                           " insert  into " + tbr + " select zrzx,rygh,sum(cast(sj as float)) sj,datetime tdatetime,'表格数据'+bgly zy from " + tbKHSJ_R +
                           " where " + ss1 + " and " + sqlWhere_EX + " and " + sqlWhere_hzbg +
                           " group by zrzx,rygh,datetime,bgly " +
                            "";
                }
                Global.ExecuteSQL(sqlbg);

                //科室汇总边到收入统计中来
                sqlbg =
                        " insert into  " + tbr + "  select zrzx,'', sum(cast(sj as float)),datetime,'表格数据'+bgly from " + tbKHSJ_K +
                        " where " + sqlWhere_KHDY + " and " + sqlWhere_EX + " and " + sqlWhere_hzbg +
                        " group by zrzx,datetime,bgly";
                Global.ExecuteSQL(sqlbg);

                // Adjustments come from the _jxkh_tz table of the month in Global.m_strDate, not
                // of kjq. They are added only on the first month, so a multi-month range counts
                // them once. Only items listed in strJsbm and rows whose shry is longer than one
                // character are taken; TZ uses khcj as the value.
                if (bTz == true && bTzFirst)
                {
                    sqlbg =
                        " insert into " + tbr +
                        " select substring(zrzx,1,patindex('% %',zrzx)),substring(zrgr,1,patindex('% %',zrgr)),cast(khcj as float),rq,jcsy from " +
                        "tb" + Global.m_strZT + Global.m_strDate.Substring(0, 6) + "_jxkh_tz where substring(khxm,1,patindex('% %',khxm)) in ( select xmbm from "
                        + strJsbm + ") and len(shry)>1 and " + zrzx_where;
                    Global.ExecuteSQL(sqlbg);
                }
                // TZJE takes the je amount instead of khcj, under the same filters.
                if (bTzje == true && bTzFirst)
                {
                    sqlbg =
                        " insert into " + tbr +
                        " select substring(zrzx,1,patindex('% %',zrzx)),substring(zrgr,1,patindex('% %',zrgr)),je,rq,jcsy from " + "tb" + Global.m_strZT +
                        Global.m_strDate.Substring(0, 6) + "_jxkh_tz where substring(khxm,1,patindex('% %',khxm)) in ( select xmbm from " +
                        strJsbm + ") and len(shry)>1  and " + zrzx_where;
                    Global.ExecuteSQL(sqlbg);
                }
            }
            else
            {
                // ks builds a two-column zrzx/sj table that mixes person rows and department rows;
                // the adjustment inserts below must keep that column count.
                if (ks)
                {
                    if (false == saTemptableCreated.Contains(tbr))
                    {
                        sqlbg =
                              " select zrzx,cast(sj as float) sj into " + tbr + " from " + tbKHSJ_R + " where " + sqlWhere_KHDY + " and " +
                              sqlWhere_EX + " and " + sqlWhere_hzbg +
                              " ";
                    }
                    else
                    {
                        sqlbg =
                               "insert  into " + tbr + "  select zrzx,cast(sj as float) sj from " + tbKHSJ_R + " where " + sqlWhere_KHDY + " and " +
                               sqlWhere_EX + " and " + sqlWhere_hzbg +
                               " ";
                    }
                    Global.ExecuteSQL(sqlbg);

                    sqlbg =
                            " insert into  " + tbr + "  select zrzx, cast(sj as float) from " + tbKHSJ_K + " where " + sqlWhere_KHDY + " and " +
                            sqlWhere_EX + " and " + sqlWhere_hzbg + "  " +
                            "";
                    Global.ExecuteSQL(sqlbg);

                    if (bTz == true && bTzFirst)
                    {
                        sqlbg =
                            " insert into " + tbr +
                            " select substring(zrzx,1,patindex('% %',zrzx)),cast(khcj as float) from " +
                            "tb" + Global.m_strZT + Global.m_strDate.Substring(0, 6) + "_jxkh_tz where substring(khxm,1,patindex('% %',khxm)) in ( select xmbm from "
                            + strJsbm + ") and len(shry)>1  and " + zrzx_where;
                        Global.ExecuteSQL(sqlbg);
                    }
                    if (bTzje == true && bTzFirst)
                    {
                        sqlbg =
                            " insert into " + tbr +
                            " select substring(zrzx,1,patindex('% %',zrzx)),je from " + "tb" + Global.m_strZT +
                            Global.m_strDate.Substring(0, 6) + "_jxkh_tz where substring(khxm,1,patindex('% %',khxm)) in ( select xmbm from " +
                            strJsbm + ") and len(shry)>1  and " + zrzx_where;
                        Global.ExecuteSQL(sqlbg);
                    }
                }
                else
                {
                    // Person mode keeps rygh and, unlike the other modes, adds no department rows.
                    if (false == saTemptableCreated.Contains(tbr))
                    {
                        sqlbg =
                              " select zrzx,rygh,cast(sj as float) sj into " + tbr + " from " +
                              tbKHSJ_R + " where " + sqlWhere_KHDY + " and " + sqlWhere_EX + " and " +
                              sqlWhere_hzbg + "  " +
                              "";
                    }
                    else
                    {
                        sqlbg =
                               " insert into   " + tbr + " select zrzx,rygh,cast(sj as float) sj from " +
                               tbKHSJ_R + " where " + sqlWhere_KHDY + " and " + sqlWhere_EX + " and " +
                               sqlWhere_hzbg + "  " +
                               "";
                    }
                    Global.ExecuteSQL(sqlbg);

                    if (bTz == true && bTzFirst)
                    {
                        sqlbg =
                        " insert into " + tbr +
                        " select substring(zrzx,1,patindex('% %',zrzx)),substring(zrgr,1,patindex('% %',zrgr)),cast(khcj as float) from " +
                        "tb" + Global.m_strZT + Global.m_strDate.Substring(0, 6) + "_jxkh_tz where substring(khxm,1,patindex('% %',khxm)) in ( select xmbm from "
                        + strJsbm + ") and len(shry)>1  and " + zrzx_where;
                        Global.ExecuteSQL(sqlbg);
                    }
                    if (bTzje == true && bTzFirst)
                    {
                        sqlbg =
                        " insert into " + tbr +
                        " select substring(zrzx,1,patindex('% %',zrzx)),substring(zrgr,1,patindex('% %',zrgr)),je from " + "tb" + Global.m_strZT +
                        Global.m_strDate.Substring(0, 6) + "_jxkh_tz where substring(khxm,1,patindex('% %',khxm)) in ( select xmbm from " +
                        strJsbm + ") and len(shry)>1  and " + zrzx_where;
                        Global.ExecuteSQL(sqlbg);
                    }
                }
            }
            // True tells CalcuGS_ that tbr exists after this call.
            return true;
        }

        /// <summary>
        /// 计算公式
        /// </summary>
        /// <returns></returns>
        private static string CalcuGS_(string xmbm, string gs, string kjq, bool ks,
                                       FormProgressNew formProgress,
                                       bool bzb, string zrzx)
        {
            string utxt = "";
            // Anything from the first ';' onward is split off, has its slashes turned into
            // backslashes and is appended unchanged to the returned table name.
            if (gs.IndexOf(";") != -1)
            {
                utxt = gs.Substring(gs.IndexOf(";"));
                gs = gs.Substring(0, gs.IndexOf(";"));
                utxt = utxt.Replace("/", "\\");
            }

            //把 /L和/V替换成 \L 和 \V
            //因为它们在变量中，可能会数字后接L或V的情况。
            //如2.34L，直接运算时会把L当成字母而非单位
            gs = gs.Replace("/L", "\\L");
            gs = gs.Replace("/V", "\\V");

            //计算绩效考核指标
            ArrayList arr3 = new ArrayList();

            //看看公式中有没有/X项目编码
            Global.GetFormulaPart(gs, "/X", "/", arr3);
            // With no /X part, the item code is appended so GetDataofDate always sees one. With
            // /R, bresult switches GetDataofDate to headcount rows instead.
            bool bresult = false;
            if (arr3.Count <= 0)
            {
                if (gs.IndexOf("/R") == -1)
                {
                    gs = gs + "/X" + xmbm;
                }
                else
                {
                    string strxx = gs.Replace("/R", "/XRYDY");
                    bresult = true;
                }
            }

            // A /K filter from zrzx is added only when the formula does not name a department
            // itself.
            if (gs.IndexOf("/K") == -1 && zrzx.Length > 0)
            {
                gs = gs + "/K" + zrzx;
            }

            string stmpdate = "";
            string enddat = "";
            // GetGSDate fills the reference's start and end periods from gs, kjq and g_strDate.
            Global.GetGSDate(gs, kjq, ref stmpdate, ref enddat, g_strDate);

            //在存储过渡数据时用到
            m_random++;
            // m_random is incremented for each reference, so every data reference gets its own
            // temporary table name.
            string tbr = Global.GetTempTableName() + m_random.ToString();

            DateTime dt3 = Global.s2t(stmpdate);
            DateTime dt4 = Global.s2t(enddat);

            // A four-character end is read as a whole year and extended to 31 December. With a
            // start of 1 January 2024 and an end of '2024', the loop below visits 202401 through
            // 202412.
            if (enddat.Length == 4)
            {
                dt4 = Global.s2t(enddat + "1231");
            }
            // One GetDataofDate call is made per month. The first success creates tbr and is
            // recorded in saTemptableCreated, which makes later months append instead of create.
            for (DateTime dt = dt3; dt <= dt4; dt = dt.AddMonths(1))
            {
                string kjqj = dt.ToString("yyyyMM");
                bool bb = GetDataofDate(gs, kjqj, ks, formProgress, bzb, zrzx, bresult, tbr);
                if (bb == true)
                {
                    if (saTemptableCreated.Contains(tbr) == false)
                        saTemptableCreated.Add(tbr);
                }
            }
            // The caller replaces the data segment with this name, plus the ';' suffix if there is
            // one.
            return tbr + utxt;
        }

        #region 计算部分
        /// <summary>
        /// Evaluates the right side of 'name=expression' under the placeholder item code '####' and
        /// rebuilds 'name=value'. A result containing 'tb_' names a table, so its sj is read back
        /// with Global.GetSingValue; any other result is converted with Global.GetCodeFromText.
        /// </summary>
        public static string CacuBL(string vsFormula, string stb_jj, string kjq, bool ks, FormProgressNew formProgress)
        {
            string tt = vsFormula.Substring(0, vsFormula.IndexOf("="));
            string ts = vsFormula.Substring(vsFormula.IndexOf("="));
            vsFormula = "/X####" + ts;
            ts = CacuGS(vsFormula, stb_jj, kjq, ks, formProgress);
            if (ts.IndexOf("tb_") >= 0)
            {
                //存储过渡表
                string sql = " select cast (sj as varchar(50)) from " + ts;
                ts = Global.GetSingValue(sql);
            }
            else
                ts = Global.GetCodeFromText(ts);
            return tt + "=" + ts;
        }



        /// <summary>
        /// 各计算表形成的步骤,bzb是否收入责任中心表计算标志
        /// </summary>
        public static string CacuGS(string vsFormula, string stb_jj, string kjq, bool ks,
                                    FormProgressNew formProgress)
        {
            // Plain overload: no income-table mode and no default department.
            return CacuGS(vsFormula, stb_jj, kjq, ks, formProgress, false, "");
        }
        public static string CacuGS(string vsFormula, string stb_jj, string kjq, bool ks,
                                    FormProgressNew formProgress,
                                    bool bzb, string zrzx)
        {

            // The shared fields are reset on every call: g_bzb takes the mode, and m_strKHDY and
            // m_strKHRY are pointed at kjq's tables.
            g_bzb = bzb;
            m_strKHDY = "tb" + Global.m_strZT + kjq + "_khdy";			// 考核项数据表
            m_strKHRY = "tb" + Global.m_strZT + kjq + "_khrydy";		// 考核人数据表

            CStack cs1 = new CStack();			//运算符
            CStack cs2 = new CStack();			//数字和结果集							添加 b1

            // Only the first progress form passed in is kept for later calls.
            if (g_formProgress == null)
                g_formProgress = formProgress;

            string vsFormula_prg = null;
            int i = 0;
            string vsChar_prg = null, vsOperator_prg = null, vs2_prg = null, vs1_prg = null;

            vsFormula_prg = null;
            i = 0;

            // Inserts a zero after '(' when a minus follows, so a unary minus becomes binary:
            // '(-5)' becomes '(0-5)'.
            for (; i < vsFormula.Length; i++)
            {
                if (i < (vsFormula.Length - 1) && vsFormula[i] == '(' && vsFormula[i + 1] == '-')
                {
                    vsFormula_prg += vsFormula[i];
                    vsFormula_prg += "0";
                }
                else
                    vsFormula_prg += vsFormula[i];

            }
            vsFormula = vsFormula_prg;
            vsFormula_prg = null;

            string xmbm;
            ArrayList arr2 = new ArrayList();
            // CacuGS requires an /X part before '='; without one, arr2 stays empty and indexing it
            // throws.
            Global.GetFormulaPart(vsFormula, "/X", "=", arr2);
            xmbm = arr2[0].ToString();

            // After this call, data references are temporary table names and function tokens use a
            // backslash.
            ReplaceData(ref vsFormula, kjq, ks, formProgress, bzb, zrzx);

            string strTmpCacu = vsFormula;
            int i1 = 0;

            string strLocalResult = null;						// 本次结果
            string st2 = null;									//带引号的查询字符串
            string operator1 = "$^+-*/()!";						// 运算符定义
            vsFormula = vsFormula.ToLower();						// 确保计算公式中的标志符一致

            // The appended '!' pairs with the '!' pushed on cs1 below; the loop ends when it is
            // read with only that bottom '!' left.
            strTmpCacu += "!";

            //输入的公式在计算前可能是存在目标值的
            if (strTmpCacu[0] == '-')
                strTmpCacu = "0" + strTmpCacu;
            vsFormula = strTmpCacu;
            i1 = 0;

            cs1.SetNull();
            cs1.push("!");
            cs2.SetNull();

            do
            {
                // read takes i1 by reference and returns the token found at that position.
                vsChar_prg = read(ref i1, strTmpCacu);
                //此处进行优先级计算，"!"进栈时优先级最低，运算完成
                if (operator1.IndexOf(vsChar_prg) != -1)
                {
                    while (true)
                    {
                        // Precede compares the top stacked operator with the incoming one. ' '
                        // means mismatched brackets, '<' stacks the incoming operator, and '='
                        // removes a matching '(' when ')' arrives. '>' applies the top operator to
                        // the two top operands (the right one is popped first), then compares
                        // again with the new top. For '2+3*4!', '*' is stacked over '+', and '!'
                        // reduces 3*4 before 2+12.
                        switch (Precede(cs1.topStack(), vsChar_prg))
                        {
                            case ' ':
                                throw new System.ArgumentException("括号书写错误");
                            case '<':
                                cs1.push(vsChar_prg);
                                break;
                            case '=':
                                if (vsChar_prg == ")")
                                    cs1.pop();
                                break;
                            case '>':
                                {
                                    vsOperator_prg = cs1.pop();
                                    vs2_prg = cs2.pop();
                                    vs1_prg = cs2.pop();
                                    if (ks)
                                        cs2.push(operate_gs(vs1_prg, vsOperator_prg, vs2_prg, "ks", bzb));
                                    else
                                        cs2.push(operate_gs(vs1_prg, vsOperator_prg, vs2_prg, "gr", bzb));
                                }
                                continue;
                        }
                        break;
                    }
                }
                else
                {
                    //7个较数函数end
                    if (vsChar_prg.IndexOf("\\SUMF") != -1)
                    {
                        // Each function appends the rest of the formula, takes the text between
                        // the first '(' and its ')' as arguments, and moves i1 past them; the +2
                        // covers the two parentheses.
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        if (st2 == "")
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_Sumf(st2, ks, kjq);
                        cs2.push(strLocalResult);
                        //执行带参数条件函数取其值
                    }
                    else if (vsChar_prg.IndexOf("\\AVERAGEF") != -1)
                    {
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        if (st2 == "")
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_Averagef(st2, ks, kjq);
                        cs2.push(strLocalResult);
                        //执行带参数条件函数取其值
                    }
                    else if (vsChar_prg.IndexOf("\\LOOKUPKV") != -1)
                    {
                        // \LOOKUPKV is tested before \LOOKUPK because IndexOf for the shorter name
                        // would also match it. It needs at least two ';'-separated arguments,
                        // while \LOOKUPK needs exactly three.
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        if (st2 == "" || st2.Split(';').GetLength(0) < 2)
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_LookUpKV(st2, ks, kjq);
                        cs2.push(strLocalResult);
                        //执行带参数条件函数取其值
                    }
                    else if (vsChar_prg.IndexOf("\\LOOKUPK") != -1)
                    {
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        if (st2 == "" || st2.Split(';').GetLength(0) != 3)
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_LookUpK(st2, ks, kjq);
                        cs2.push(strLocalResult);
                        //执行带参数条件函数取其值
                    }
                    else if (vsChar_prg.IndexOf("\\COUNTF") != -1)
                    {
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        if (st2 == "")
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_Countf(st2, ks, kjq);
                        cs2.push(strLocalResult);
                        //执行带参数条件函数取其值
                    }
                    else if (vsChar_prg.IndexOf("\\COUNTV") != -1)
                    {
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        if (st2 == "")
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_Countv(st2, ks, kjq);
                        cs2.push(strLocalResult);
                        //执行带参数条件函数取其值
                    }
                    else if (vsChar_prg.IndexOf("\\E") != -1)
                    {
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        if (st2 == "")
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_E(st2, ks, kjq);
                        cs2.push(strLocalResult);
                        //执行带参数条件函数取其值
                    }
                    else if (vsChar_prg.IndexOf("\\Q") != -1)
                    {
                        //优先准则计算是不参考责任中心及人员库，直接计算至结果
                        vsChar_prg = vsChar_prg + strTmpCacu.Substring(i1);
                        st2 = GetContent(vsChar_prg, "(", ")");
                        // \Q turns any ')' left in its argument into '=' and returns operate_Q's
                        // result directly, bypassing the stacks and the result table.
                        st2 = st2.Replace(")", "=");
                        if (st2 == "")
                            throw new System.ArgumentException("公式错误:" + vsChar_prg);

                        i1 += st2.Length + 2;
                        strLocalResult = operate_Q(st2, ks, kjq);
                        return strLocalResult;
                    }
                    else
                    {
                        //存储计算的结果
                        cs2.push(vsChar_prg);
                    }
                }
            }
            while (!(vsChar_prg == "!" && cs1.topStack() == "!"));

            //取计算结果，是过渡表时汇总保存至结果表
            vs1_prg = cs2.topStack();

            // A value without 'tb_' is a scalar and comes back followed by two spaces and the item
            // code. A table is summed into stb_jj, and stb_jj's name is returned.
            if (vs1_prg.IndexOf("tb_") == -1)
            {
                return vs1_prg + "  " + xmbm;
            }
            else
            {
                // Each INSERT must match the columns GetDataofDate built for the same mode: zrzx,
                // rygh, sj, tdatetime and zy for bzb; zrzx and sj for ks; zrzx, rygh and sj
                // otherwise.
                if (bzb)
                {
                    // The item code's single quotes are doubled so it stays a single SQL literal.
                    vs2_prg =
                          " insert into " + stb_jj + "  select '" + xmbm.Replace("'", "''") + "',zrzx,rygh,sum(sj),tdatetime,zy from " + vs1_prg +
                          " group by zrzx,rygh,tdatetime,zy";
                    Global.ExecuteSQL_noerr(vs2_prg);
                }
                else
                {
                    vs2_prg =
                          " insert into " + stb_jj + "  select '" + xmbm.Replace("'", "''") + "',zrzx,'',sum(sj) from " + vs1_prg +
                          " group by zrzx";
                    // Person mode adds rygh to the grouping, giving one row per person instead of
                    // one row per department with an empty rygh.
                    if (ks == false)
                    {
                        vs2_prg =
                              " insert into " + stb_jj + "  select '" + xmbm.Replace("'", "''") + "',zrzx,rygh,sum(sj) from " + vs1_prg +
                              " group by zrzx,rygh";
                    }
                    Global.ExecuteSQL_noerr(vs2_prg);
                }
                return stb_jj;
            }
        }
        #endregion
    }
}
