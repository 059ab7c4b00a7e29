/*
 * Evaluates budget indicator formulas of the form /Xcode=expression against SQL Server data and
 * writes the results into a table the caller names. CacuGS drives the work: it rewrites unary
 * minus, then calls ReplaceData, which swaps each slash-prefixed data term for a temp table that
 * CalcuGS_ and GetDataofDate fill month by month. It then evaluates the expression with two stacks
 * and operator precedence, using read, Precede and the function helpers such as operate_LookUpK.
 * Each operand is either scalar text or a temp table name, so a final result containing "tb_" is
 * aggregated into the target table, while any other result comes back as text. The methods share
 * static state (m_random, g_bzb, g_formProgress, g_strDate, saTemptableCreated), and the *_temp
 * tables built by ChangeYSDate2Month must exist before any formula is evaluated.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient ;

using DevExpress.XtraEditors;
using ICSharpCode.SharpZipLib.Zip;
using DevExpress.XtraBars;
using System.Globalization;   //字符格式化要用到
using System.Management;  //添加要用到的命名空间



namespace VELRETRO
{
    //	/// <summary>
    //	/// 计算函数
    //	/// </summary>
    public partial class ClassYSCacu
    {
        /// <summary>
        /// Both are set again on every CacuGS call: the responsibility-centre table comes from
        /// Global.str_ys_zrzx and the person table is the fixed tbys_khrydy.
        /// </summary>
        static string m_strKHDY = "";   //对应客户
        static string m_strKHRY = ""; //对应人员

        static string m_str_tbKD = "";
        static string m_str_tbHL = "";
        static string m_str_tbYJ = "";
        static string m_str_tbYP = "";
        static string m_str_tbZX = "";
        static string m_str_tbEX = "";
        static string m_str_tbKJ = "";

        static string m_str_tbQREX = "";
        static string m_str_tbQRKJ = "";

        static string m_str_tbYPEX = "";
        static string m_str_tbYPKJ = "";

        public static string m_str_tbResult = "";
        static DateTime m_DateTimeCur;
        static string m_strDateTimeCur;


        /// <summary>
        /// Reference period passed to Global.GetGSDate for each data term; operate_LookUpK applies
        /// no datetime filter when this value is six characters long, and otherwise filters rows to
        /// exactly this value.
        /// </summary>
        static string g_strDate = "";   //上月日期
        static string g_xzbm = "";   //性质
        static string g_kjq = "";

        #region 用于GS选择界面

        /// <summary>
        /// Rewrites the right-hand side so each data term is replaced by the temp table name
        /// CalcuGS_ fills for it. A data term starts with /B, /D, /X, /K, /G, /R, /L, /V or /? and
        /// ends at + - * ( ) or a backslash. Plain division slashes are parked as backslashes
        /// during the scan so they are not taken for terms, then turned back into slashes. Function
        /// names end in backslash form (\SUMF, \LOOKUPF ...), so read keeps each one as a single
        /// operand. Without a leading /Xcode= part no data is fetched and divisions stay as
        /// backslashes.
        /// </summary>
        public static void ReplaceData(ref string gs, string kjq, bool ks, FormProgressNew formProgress, bool bzb, string zrzx)
        {
            gs = Global.ReplaceDataFomula(gs);
            // LOOKUPK formulas, LOOKUPKV included, skip substitution: only the marker is put into
            // the backslash form that CacuGS dispatches on, and the text after "=" is kept, since
            // the lookup helpers fetch their own data.
            if (gs.IndexOf("/LOOKUPK") != -1)
            {
                gs = gs.Replace("/LOOKUPK", "\\LOOKUPK");
                gs = gs.Substring(gs.IndexOf("=") + 1);
                return;
            }

            // Characters that end a data term; the backslash stands for a division that has
            // already been rewritten.
            string scddddddddcoz = "+-*()\\";
            ArrayList arraddry = new ArrayList();
            // Two-character prefixes that begin a data term. /?K and /?G serve the later IndexOf
            // test, while the first scan accepts any /? pair.
            arraddry.Add("/B");
            arraddry.Add("/D");
            arraddry.Add("/X");
            arraddry.Add("/K");
            arraddry.Add("/G");
            arraddry.Add("/R");
            arraddry.Add("/L");
            arraddry.Add("/V");
            arraddry.Add("/?K");
            arraddry.Add("/?G");

            ArrayList arraddry1 = new ArrayList();
            // Function names in slash form; arraddry2 holds the same names in backslash form at
            // the same index, and the lists are swapped by position, so their order must match.
            arraddry1.Add("/SUMF");
            arraddry1.Add("/COUNTF");
            arraddry1.Add("/COUNTV");
            arraddry1.Add("/LOOKUPF");
            arraddry1.Add("/AVERAGEF");

            ArrayList arraddry2 = new ArrayList();
            arraddry2.Add("\\SUMF");
            arraddry2.Add("\\COUNTF");
            arraddry2.Add("\\COUNTV");
            arraddry2.Add("\\LOOKUPF");
            arraddry2.Add("\\AVERAGEF");
            // A slash directly before "(" is always a division by a group, so it is converted
            // before the scan below.
            gs = gs.Replace("/(", "\\(");
            // Every slash that does not start a data prefix becomes a backslash. Example:
            // /X1=/DT01/3 becomes /X1=/DT01\3. Function names such as /SUMF are converted too,
            // because /S is not a prefix.
            for (int i = 0; i < gs.Length; i++)
            {
                if (gs[i] == '/' && i + 1 <= gs.Length)
                {
                    string s = gs.Substring(i, 2);
                    bool bfind = false;
                    for (int j = 0; j < arraddry.Count; j++)
                    {
                        if (s == arraddry[j].ToString() || s == "/?")
                        {
                            bfind = true;
                            break;
                        }
                    }
                    if (bfind) continue;
                    gs = gs.Remove(i, 1);
                    gs = gs.Insert(i, "\\");
                }
            }

            // Function names go back into slash form here, so the substitution loop below meets
            // them as ordinary slashes and parks them again.
            for (int i = 0; i < arraddry1.Count; i++)
                gs = gs.Replace(arraddry2[i].ToString(), arraddry1[i].ToString());

            ArrayList araddrygs = new ArrayList();
            // Collects the item code between /X and "="; CalcuGS_ uses it as the default item for
            // terms that name none.
            Global.GetFormulaPart(gs, "/X", "=", araddrygs);
            if (araddrygs.Count > 0)
            {
                string strxmbm = araddrygs[0].ToString();
                gs = gs.Substring(gs.IndexOf("=") + 1);
                // Each pass handles the first remaining slash. A slash that is not a prefix is
                // parked as a backslash; a data term is replaced by the table name returned for
                // it.
                while (true)
                {
                    if (gs.IndexOf("/") == -1) break;
                    int index = gs.IndexOf("/");
                    bool bfind = false;
                    for (int i = 0; i < arraddry.Count; i++)
                    {
                        // A slash counts as a data term only where the first occurrence of some
                        // prefix sits at this exact position.
                        if (index == gs.IndexOf(arraddry[i].ToString()))
                        {
                            bfind = true;
                            break;
                        }
                    }
                    if (!bfind)
                    {
                        gs = gs.Remove(index, 1);
                        gs = gs.Insert(index, "\\");
                        continue;
                    }
                    string strsub = "";
                    // The term runs up to the next terminator, so ';'-joined parts stay together.
                    // Example: in /B;/DT02;/K[ZRZX]*2 the term is /B;/DT02;/K[ZRZX].
                    for (int i = index; i < gs.Length; i++)
                    {
                        if (scddddddddcoz.IndexOf(gs[i]) != -1)
                        {
                            break;
                        }
                        strsub += gs[i];
                    }
                    if (strsub == "") continue;
                    // The returned table name, plus any ';' suffix of the term, is spliced in
                    // where the term stood.
                    string strcalc = CalcuGS_(strxmbm, strsub, kjq, ks, formProgress, bzb, zrzx);
                    gs = gs.Substring(0, index) + strcalc + gs.Substring(index + strsub.Length);
                }

                // Restores division slashes and the slashes of kept suffixes, then puts function
                // names back into the backslash form CacuGS expects.
                gs = gs.Replace("\\", "/");
                for (int i = 0; i < arraddry1.Count; i++)
                {
                    gs = gs.Replace(arraddry1[i].ToString(), arraddry2[i].ToString());
                }
            }
        }


        /// <summary>
        /// Replaces each key's text with its value, both converted by Global.o2s. Hashtable
        /// enumeration order is not defined, so when one key is contained in another, the result
        /// can depend on which key is replaced first.
        /// </summary>
        public static string RepalceVar(string gs, System.Collections.Hashtable ht)
        {
            foreach (System.Collections.DictionaryEntry var in ht)
                gs = gs.Replace(Global.o2s(var.Key), Global.o2s(var.Value));
            return gs;
        }


        /// <summary>
        /// Builds tbys_data_r_temp and tbys_data_k_temp, the tables GetDataofDate reads, from the r
        /// and k budget tables. Rows whose datetime has six or more characters are copied
        /// unchanged. Each 4- or 5-character period is expanded by Global.GetJD into a list of
        /// sub-periods, and its SJ is split evenly among them. Example: a row with SJ 300 whose
        /// period expands to three entries gives three rows of 100. The r copy also carries rygh;
        /// the k copy does not.
        /// </summary>
        public static void ChangeYSDate2Month()
        {
            string strysdatar = Global.str_ys_data_r;
            string strysdatak = Global.str_ys_data_k;

            string strtyysdatar = "tbys_data_r_temp";
            string strtyysdatak = "tbys_data_k_temp";

            // The temp tables are dropped first, because SELECT INTO fails when the target table
            // already exists.
            string strdel = " drop table " + strtyysdatar;
            Global.ExecuteSQL(strdel);
            strdel = "drop table " + strtyysdatak;
            Global.ExecuteSQL(strdel);

            string strsql = " select * into " + strtyysdatar +
                " from " + strysdatar + " where len(datetime)>=6";
            Global.ExecuteSQL(strsql);

            strsql = " select * into " + strtyysdatak +
                " from " + strysdatak + " where len(datetime)>=6";
            Global.ExecuteSQL(strsql);


            ArrayList araddry = new ArrayList();
            strsql = " select distinct datetime from " + strysdatar + " where len(datetime)=5 or len(datetime)=4";
            Global.FillArrayList1(araddry, strsql);
            foreach (string strdatetime in araddry)
            {
                ArrayList arrayjd = new ArrayList();
                Global.GetJD(strdatetime, arrayjd);
                int nc = arrayjd.Count;
                foreach (string strjd in arrayjd)
                {
                    // nc is the divisor, so each sub-period gets an equal share; the division runs
                    // in SQL and follows the type of the SJ column.
                    strsql = " insert into " + strtyysdatar + " ([XMBM], [TYPE], [ZRZX], rygh,[DATETIME], [BGLY], [SJSX], [SJ])"
                        + " select [XMBM], [TYPE], [ZRZX],rygh, '" + SqlText(strjd) + "'"
                        + ", [BGLY], [SJSX], [SJ]/" + nc.ToString()
                        + " from " + strysdatar + " where datetime='" + SqlText(strdatetime) + "'";
                    Global.ExecuteSQL(strsql);
                }

            }

            araddry = new ArrayList();
            strsql = " select distinct datetime from " + strysdatak + " where len(datetime)=5 or len(datetime)=4";
            Global.FillArrayList1(araddry, strsql);
            foreach (string strdatetime in araddry)
            {
                ArrayList arrayjd = new ArrayList();
                Global.GetJD(strdatetime, arrayjd);
                int nc = arrayjd.Count;
                foreach (string strjd in arrayjd)
                {

                    strsql = " insert into " + strtyysdatak + " ([XMBM], [TYPE], [ZRZX], [DATETIME], [BGLY], [SJSX], [SJ])"
                            + " select [XMBM], [TYPE], [ZRZX], '" + SqlText(strjd) + "'"
                            + ", [BGLY], [SJSX], [SJ]/" + nc.ToString()
                            + " from " + strysdatak + " where datetime='" + SqlText(strdatetime) + "'";
                    Global.ExecuteSQL(strsql);
                }

            }


        }

        //指标设置，按月取数
        static bool GetDataofDate(string gs, string kjqfrom, string kjqto, bool ks,
            FormProgressNew formProgress, bool bzb, string zrzx, bool bRS, string tbr)
        {
            // Fills temp table tbr, for every month from kjqfrom to kjqto, with rows from the
            // month-level *_temp tables that match the term's centre, type and report-domain
            // filters. With ks, both the r and k tables are read into (zrzx, sj); without it, only
            // the r table is read and rygh is kept. Returns false, leaving tbr untouched, only
            // when the responsibility-centre table is missing.
            string bmsjll = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and mc='预算经营数据来源'");
            string str_tbZRZX = Global.str_ys_zrzx;


            string strtyysdatar = "tbys_data_r_temp";
            string strtyysdatak = "tbys_data_k_temp";

            string zrzx1 = "";
            string type1 = "";
            string alias1 = "";
            string xmbm1 = "";
            string strsql;
            if (!Global.IsTableExist(str_tbZRZX)) return false;
            bool btz = false;
            bool btzje = false;

            // No report-domain filter applies unless the term has a /B part.
            string strbg = " 1=1 ";

            if (gs.IndexOf("/B") != -1)
            {
                //建报告域临时有
                string strtemp = Global.GetTempTableName() + "_bg";
                // Holds the report-domain codes listed after /B; the bgly filter built below is a
                // subquery on this table.
                strsql = " create table " + strtemp + " (bh varchar(50))";
                Global.ExecuteSQL(strsql);

                ArrayList arrayxm = new ArrayList();
                Global.GetFormulaPart(gs, "/B", "/", arrayxm);
                // Only a single /B list is read; with none or with several, the table stays empty
                // and the bgly filter matches no row.
                if (arrayxm.Count == 1)
                {
                    xmbm1 = arrayxm[0].ToString();
                    string[] strarrayxm = xmbm1.Split(',');
                    // The list is comma-separated; TZ and TZJE are flags rather than codes, and
                    // blanks are ignored. Example: /BA1,TZ,A2 stores A1 and A2 and sets btz.
                    for (int i = 0; i < strarrayxm.GetLength(0); i++)
                    {
                        xmbm1 = strarrayxm[i].Trim();
                        if (xmbm1 == "")
                        {
                        }
                        else if (xmbm1 == "TZ")
                        {
                            btz = true;
                        }
                        else if (xmbm1 == "TZJE")
                        {
                            btzje = true;
                        }
                        else
                        {
                            // Deleting before inserting keeps each code in the table once, even
                            // when it is listed twice.
                            strsql = " delete from " + strtemp + " where bh ='" + SqlText(xmbm1) + "'";
                            Global.ExecuteSQL(strsql);
                            strsql = " insert into " + strtemp + " values('" + SqlText(xmbm1) + "')";
                            Global.ExecuteSQL(strsql);
                        }
                    }
                }
                strbg = " bgly in ( select bh from " + strtemp + ") ";
            }


            // GetSqlWhere turns the term's parts into SQL conditions; zrzx1 and type1 are inserted
            // verbatim into every query below.
            GetSqlWhere(gs, kjqfrom, ref zrzx1, ref type1, ref alias1, ref xmbm1);
            string strTmp = zrzx1.Trim();
            if (zrzx1 != " 1=1 ")
                strTmp = " substring(zrzx,1,patindex('% %',zrzx)) " + strTmp.Substring(strTmp.IndexOf(" "));
            else
                strTmp = zrzx1;

            // A four-character kjqto is a year, so it is widened to its 1231 date and the loop
            // covers the whole year. Example: 2019 gives 20191231, and a January start then runs
            // the loop for 201901 through 201912.
            DateTime date1 = Global.s2t(kjqfrom);
            DateTime date2 = Global.s2t(kjqto);
            if (kjqto.Length == 4) date2 = Global.s2t(kjqto + "1231");

            //根据日月的开始结束月份；分别拼多个查询

            for (DateTime date = date1; date <= date2; date = date.AddMonths(1))
            {
                // Each month is matched exactly by its yyyyMM text, which is why
                // ChangeYSDate2Month must already have split longer periods.
                string strdate = date.ToString("yyyyMM");
                string strWhere = " datetime ='" + strdate + "'";
                if (ks)
                {
                    // The first month creates tbr with SELECT INTO; later months and the k rows
                    // are appended. saTemptableCreated decides between creating and inserting,
                    // across calls as well.
                    if (!saTemptableCreated.Contains(tbr))
                        strsql = " select zrzx,cast(sj as float) sj into " + tbr + " from " + strtyysdatar + " where " +
                           zrzx1 + " and " + type1 + " and " + strbg + " and " + strWhere;
                    else
                        strsql = "insert  into " + tbr + "  select zrzx,cast(sj as float) sj from " + strtyysdatar + " where " +
                           zrzx1 + " and " + type1 + " and " + strbg + " and " + strWhere;

                    Global.ExecuteSQL(strsql);
                    // Appends the k rows after the r rows; this relies on tbr having been created
                    // just above, in the same iteration.
                    strsql = " insert into  " + tbr + "  select zrzx, cast(sj as float) from " + strtyysdatak + " where " +
                        zrzx1 + " and " + type1 + " and " + strbg + "  and " + strWhere;
                    Global.ExecuteSQL(strsql);
                }
                else
                {
                    if (!saTemptableCreated.Contains(tbr))
                        strsql = " select zrzx,rygh,cast(sj as float) sj into " + tbr + " from " + strtyysdatar + " where " +
                           zrzx1 + " and " + type1 + " and " + strbg + "  and " + strWhere;
                    else
                        strsql = " insert into   " + tbr + " select zrzx,rygh,cast(sj as float) sj from " + strtyysdatar + " where " +
                           zrzx1 + " and " + type1 + " and " + strbg + " and " + strWhere;
                    Global.ExecuteSQL(strsql);
                }

                //把日月添加到 saTemptableCreated
                if (!saTemptableCreated.Contains(tbr)) saTemptableCreated.Add(tbr);

            }

            // Returns true even when the month range was empty and no table was created.
            return true;
        }




        //VTO01=/B;/DT02;/K[ZRZX];*((/B;/DT01+/B;/DT02+/B;/DT03)/3)/(/B;/DT01/3)
        //vsFormula一个一个公式来计算，返回一个临时表	 
        //传入临时表名
        static string CalcuGS_(string xmbm, string gs, string kjq, bool ks,
            FormProgressNew formProgress, bool bzb, string zrzx)
        {
            // Fetches one data term into a fresh temp table and returns that table's name.
            // Everything from the first ';' on is cut off, its slashes are turned into backslashes
            // so ReplaceData's scan skips them, and it is appended to the returned name. Only the
            // text before ';' drives the query.
            string m_strkeep = "";
            if (gs.IndexOf(";") != -1)
            {
                m_strkeep = gs.Substring(gs.IndexOf(";"));
                gs = gs.Substring(0, gs.IndexOf(";"));
                m_strkeep = m_strkeep.Replace("/", "\\");
            }
            // /L and /V are hidden as backslash forms, so the slash-delimited parsing below does
            // not take them as parts.
            gs = gs.Replace("/L", "\\L");
            gs = gs.Replace("/V", "\\V");

            //判断是否存在给定的科目 abc /XXXXXX 或 aa=/XXXXX
            ArrayList arrayxm = new ArrayList();
            // Looks for an explicit item code after /X, read up to the next slash.
            Global.GetFormulaPart(gs, "/X", "/", arrayxm);
            bool bRY = false;
            if (!(arrayxm.Count > 0))
            {
                // A /R term without /X is rewritten to item RYDY and flagged as a person term; any
                // other term without /X falls back to the formula's own item. Example: /DT01 with
                // xmbm A01 becomes /DT01/XA01.
                if (gs.IndexOf("/R") != -1)
                {
                    gs = gs.Replace("/R", "/XRYDY");
                    bRY = true;
                }
                else
                    gs = gs + "/X" + xmbm;
            }
            // The caller's centre is appended only when the term names none.
            if (gs.IndexOf("/K") == -1 && zrzx.Length > 0) gs = gs + "/K" + zrzx;

            string strdate1 = "";
            string strdate2 = "";
            // Derives the term's from and to periods from its own date part, from kjq and from
            // g_strDate.
            Global.GetGSDate(gs, kjq, ref strdate1, ref strdate2, g_strDate);
            // m_random keeps the table name unique within the run, since GetDataofDate appends to
            // any table of that name it has already created.
            m_random++;
            string strtbr = Global.GetTempTableName() + m_random.ToString();

            // The bool result is not checked; the name is returned whether or not any rows were
            // written.
            GetDataofDate(gs, strdate1, strdate2, ks, formProgress, bzb, zrzx, bRY, strtbr);

            return strtbr + m_strkeep;
        }
        #endregion
        #region 当前保存的是如下指标量(简单公式计算)
        //比率
        public static string CacuBL(string vsFormula, string stb_jj, string kjq, bool ks, FormProgressNew formProgress)
        {
            // Evaluates a ratio formula code=expression to a single value. The left part is kept
            // as the label, the right side runs through CacuGS under the placeholder item ####,
            // and the answer is returned as code=value.
            string bmbh = vsFormula.Substring(0, vsFormula.IndexOf("="));
            string strgs = vsFormula.Substring(vsFormula.IndexOf("="));

            vsFormula = "/X####" + strgs;

            strgs = CacuGS(vsFormula, stb_jj, kjq, ks, formProgress);
            // A result naming a table means CacuGS aggregated into stb_jj, so its sj is read back
            // as text; otherwise the scalar text is converted by Global.GetCodeFromText.
            if (strgs.IndexOf("tb_") >= 0)
            {
                //取结果
                string strsql = " select cast (sj as varchar(50)) from " + strgs;
                strgs = Global.GetSingValue(strsql);
            }
            else
                strgs = Global.GetCodeFromText(strgs);
            return bmbh + "=" + strgs;
        }


        //变动函数不用变////////////////////////////////
        public static string CacuGS(string vsFormula, string stb_jj, string kjq, bool ks, FormProgressNew formProgress)
        {
            // Defaults to no detail columns and no forced responsibility centre.
            return CacuGS(vsFormula, stb_jj, kjq, ks, formProgress, false, "");
        }
        public static string CacuGS(string vsFormula, string stb_jj, string kjq, bool ks,
            FormProgressNew formProgress, bool bzb, string zrzx)
        {
            // CreateTB_ks reads g_bzb, so it must be set before any table is created for this
            // formula; nested calls made through the short overload reset it to false.
            g_bzb = bzb;
            m_strKHDY = Global.str_ys_zrzx;
            m_strKHRY = "tbys_khrydy";

            // objstackLR holds operators and objstackCalc holds operands (numbers or temp table
            // names) for the precedence evaluation below.
            CStack objstackLR = new CStack();
            CStack objstackCalc = new CStack();

            #region 用于GS选择界面
            // Only the first progress form passed in is kept; later calls reuse it.
            if (g_formProgress == null) g_formProgress = formProgress;
            string vsFormulatemp = null;
            int i = 0;
            string m_opStr = null;
            string m_foStr = null;
            string m_Char2 = null;
            string m_Char3 = null;
            vsFormulatemp = null;
            i = 0;

            for (; i < vsFormula.Length; i++)
            {
                // Turns a unary minus after "(" into subtraction from zero. Example: 2*(-3)
                // becomes 2*(0-3).
                if (i < vsFormula.Length - 1 && vsFormula[i] == '(' && vsFormula[i + 1] == '-')
                {

                    vsFormulatemp = vsFormulatemp + vsFormula[i] + "0";

                }
                else
                    vsFormulatemp = vsFormulatemp + vsFormula[i];
            }

            vsFormula = vsFormulatemp;
            vsFormulatemp = null;
            #endregion
            //算经营数据
            string strxm;
            // The item code between /X and "=" is required: without it aryyxy is empty and
            // indexing it throws.
            ArrayList aryyxy = new ArrayList();
            Global.GetFormulaPart(vsFormula, "/X", "=", aryyxy);
            strxm = aryyxy[0].ToString();

            #region 取出变量，以实际数代替

            // After this call the formula is only the right-hand side, with data terms replaced by
            // table names.
            ReplaceData(ref vsFormula, kjq, ks, formProgress, bzb, zrzx);

            #endregion

            string vsFormula1 = vsFormula;
            int index = 0;
            string m_fooStr = "$^+-*/()!";
            vsFormula = vsFormula.ToLower();

            // "!" is the end sentinel. read needs it to close the last operand, and it pairs with
            // the "!" pushed at the bottom of the operator stack to end the loop.
            vsFormula1 += "!";
            // A leading minus becomes 0-, just as in the bracket case above.
            if (vsFormula1[0] == '-') vsFormula1 = "0" + vsFormula1;
            vsFormula = vsFormula1;
            index = 0;
            objstackLR.SetNull();
            objstackLR.push("!");
            objstackCalc.SetNull();

            string strReturn = null;
            string xxx1;
            string yyy2;

            //取出一项，比如/L[ZZ]*SJSX]
            do
            {
                m_foStr = read(ref index, vsFormula1);
                //一个字母一个字母取，直到取到运算符。是一个非运算符就执行LOOP
                if (m_fooStr.IndexOf(m_foStr) != -1)
                {
                    //是运算符的话，执行如下 直到condition is true

                    while (true)
                    {
                        // Precede compares the top operator with the incoming one. "<" pushes, "="
                        // matches "(" with ")", ">" reduces and then compares again with the new
                        // top, and a blank means the pair cannot occur in a valid expression.
                        switch (Precede(objstackLR.topStack(), m_foStr))
                        {
                            case ' ':
                                //运算错误时弹出
                                throw new System.ArgumentException("括号书写错误");

                            case '<':
                                {
                                    objstackLR.push(m_foStr);
                                    break;
                                }
                            case '=':
                                {
                                    if (m_foStr == ")") objstackLR.pop();
                                    break;
                                }
                            case '>':
                                {
                                    // The right operand is popped before the left one, so m_Char2
                                    // op m_Char3 keeps the written order; the mode ks or gr is
                                    // passed on to operate_gs.
                                    m_opStr = objstackLR.pop();
                                    m_Char3 = objstackCalc.pop();
                                    m_Char2 = objstackCalc.pop();
                                    if (ks)
                                        objstackCalc.push(operate_gs(m_Char2, m_opStr, m_Char3, "ks", bzb));
                                    else
                                        objstackCalc.push(operate_gs(m_Char2, m_opStr, m_Char3, "gr", bzb));

                                    continue;
                                }
                        }
                        break;
                    }

                }
                else
                {
                    // Function tokens stop at "(", so the rest of the text is joined on, the
                    // balanced argument is extracted, and index moves past it and both brackets.
                    // Example: \SUMF(a(b))+1 gives a(b) and skips six characters.
                    if (m_foStr.IndexOf("\\SUMF") != -1)
                    {
                        m_foStr = m_foStr + vsFormula1.Substring(index);
                        xxx1 = GetContent(m_foStr, "(", ")");
                        if (xxx1 == "") throw new System.ArgumentException("公式错误:" + m_foStr);
                        index = index + xxx1.Length + 2;
                        yyy2 = operate_Sumf(xxx1, ks, kjq);
                        objstackCalc.push(yyy2);
                    }
                    else if (m_foStr.IndexOf("\\AVERAGEF") != -1)
                    {
                        m_foStr = m_foStr + vsFormula1.Substring(index);
                        xxx1 = GetContent(m_foStr, "(", ")");
                        if (xxx1 == "") throw new System.ArgumentException("公式错误:" + m_foStr);
                        index = index + xxx1.Length + 2;
                        yyy2 = operate_Averagef(xxx1, ks, kjq);
                        objstackCalc.push(yyy2);
                    }
                    else if (m_foStr.IndexOf("\\LOOKUPKV") != -1)
                    {
                        // LOOKUPKV is tested before LOOKUPK because its name contains LOOKUPK.
                        // LOOKUPKV needs at least two ';' parts; LOOKUPK needs exactly three.
                        m_foStr = m_foStr + vsFormula1.Substring(index);
                        xxx1 = GetContent(m_foStr, "(", ")");
                        if (xxx1 == "" || xxx1.Split(';').GetLength(0) < 2) throw new System.ArgumentException("公式错误:" + m_foStr);
                        index = index + xxx1.Length + 2;
                        yyy2 = operate_LookUpKV(xxx1, ks, kjq);
                        objstackCalc.push(yyy2);

                    }
                    else if (m_foStr.IndexOf("\\LOOKUPK") != -1)
                    {
                        m_foStr = m_foStr + vsFormula1.Substring(index);
                        xxx1 = GetContent(m_foStr, "(", ")");
                        if (xxx1 == "" || xxx1.Split(';').GetLength(0) != 3) throw new System.ArgumentException("公式错误:" + m_foStr);
                        index = index + xxx1.Length + 2;
                        yyy2 = operate_LookUpK(xxx1, ks, kjq);
                        objstackCalc.push(yyy2);
                    }
                    else if (m_foStr.IndexOf("\\COUNTF") != -1)
                    {
                        m_foStr = m_foStr + vsFormula1.Substring(index);
                        xxx1 = GetContent(m_foStr, "(", ")");
                        if (xxx1 == "") throw new System.ArgumentException("公式错误:" + m_foStr);
                        index = index + xxx1.Length + 2;
                        yyy2 = operate_Countf(xxx1, ks, kjq);
                        objstackCalc.push(yyy2);
                    }
                    else if (m_foStr.IndexOf("\\COUNTV") != -1)
                    {
                        m_foStr = m_foStr + vsFormula1.Substring(index);
                        xxx1 = GetContent(m_foStr, "(", ")");
                        if (xxx1 == "") throw new System.ArgumentException("公式错误:" + m_foStr);
                        index = index + xxx1.Length + 2;
                        yyy2 = operate_Countv(xxx1, ks, kjq);
                        objstackCalc.push(yyy2);
                    }
                    else
                        objstackCalc.push(m_foStr);
                }
            } while (m_foStr != "!" || objstackLR.topStack() != "!");

            //取出最终结果
            strReturn = objstackCalc.topStack();
            // Any result containing tb_ is taken as a table name. Any other text is a scalar,
            // returned with two spaces and the item code.
            if (strReturn.IndexOf("tb_") == -1)
            {
                return strReturn + "  " + strxm;
            }
            else
            {
                string strsql;

                // With bzb, the tdatetime and zy columns that CreateTB_ks adds are kept in the
                // grouping.
                if (bzb)
                {
                    strsql = " insert into " + stb_jj
                        + "  select '" + SqlText(strxm) + "',zrzx,rygh,sum(sj),tdatetime,zy from " + strReturn +
                        " group by zrzx,rygh,tdatetime,zy";
                    Global.ExecuteSQL_noerr(strsql);
                }
                else
                {
                    // Group-level result: one row per centre with an empty rygh when ks is set,
                    // otherwise one row per centre and person.
                    strsql = " insert into " + stb_jj
                        + "  select '" + SqlText(strxm) + "',zrzx,'',sum(sj) from " + strReturn +
                        " group by zrzx";
                    if (!ks)
                    {
                        strsql = " insert into " + stb_jj
                            + "  select '" + SqlText(strxm) + "',zrzx,rygh,sum(sj) from " + strReturn +
                             " group by zrzx,rygh";
                    }
                    Global.ExecuteSQL_noerr(strsql);
                }
                return stb_jj;
            }
        }


        static string operate_LookUpK(string by, bool bks, string kjq)
        {
            // For each leaf centre in the current report's scope, finds the centres whose data
            // rows carry that centre's code in sj for the given item, domain and type. It then
            // evaluates template fgs[2], with [B] replaced by those centres and [H] by the centre
            // itself, and writes one row per centre into tbjj; centres with no match get a 0 row.
            string tbjj = CreateTB_xm();	//建临时科目表

            string colk = Global.str_ys_data_k;
            string colr = Global.str_ys_data_r;

            // g_strBH and g_strType select the report whose scope limits the centres.
            string zrzx = GetCurZRZXinBH(kjq, g_strBH, g_strType);
            ArrayList arrbm = new ArrayList();
            string strSql = " select zrzx from " + zrzx;
            Global.FillArrayList1(arrbm, strSql);

            string[] fgs = by.Split(';');
            string strbgly = fgs[0];
            if (strbgly.IndexOf("/B") == 0) strbgly = strbgly.Substring(2);
            string strxmbm = fgs[1];
            if (strxmbm.IndexOf("/X") == 0) strxmbm = strxmbm.Substring(2);
            string strFormula = fgs[2];

            string strwhere;
            // A six-character g_strDate applies no date filter; any other value filters datetime
            // to exactly that value.
            if (g_strDate.Length == 6) strwhere = " 1=1 ";
            else
                strwhere = " datetime='" + SqlText(g_strDate) + "'";

            for (int nn = 0; nn < arrbm.Count; nn++)
            {
                string strsj = arrbm[nn].ToString();
                if (g_formProgress != null)
                    g_formProgress.ShowText(strsj);
                if (bks)
                    strSql = " select distinct zrzx from " + colk + " where xmbm='" + SqlText(strxmbm)
                        + "' and sj='" + SqlText(strsj) + "' and type='" + SqlText(g_strType) + "' and bgly='" + SqlText(strbgly) + "' and " + strwhere;
                else
                    strSql = " select distinct zrzx from " + colr + " where xmbm='" + SqlText(strxmbm)
                        + "' and sj='" + SqlText(strsj) + "'and type='" + SqlText(g_strType) + "' and bgly='" + SqlText(strbgly) + "' and " + strwhere;

                ArrayList arrzrzx = new ArrayList();
                Global.FillArrayList1(arrzrzx, strSql);
                if (!(arrzrzx.Count > 0))
                {
                    strSql = " insert into " + tbjj +
                        " values('####','" + SqlText(strsj) + "','',0)";
                    Global.ExecuteSQL(strSql);
                    continue;
                }
                // Example: matches C1 and C2 give /KVVVV,C1,C2.
                string strkv = "/KVVVV";
                foreach (string strzrzx in arrzrzx)
                    strkv = strkv + "," + strzrzx;
                string strcalcFormula = strFormula.Replace("[B]", strkv);
                strcalcFormula = strcalcFormula.Replace("[H]", "/K" + strsj);
                strcalcFormula = "/X####=" + strcalcFormula;
                // Recursive evaluation into tbjj under item ####. A table result is inserted by
                // that call and a scalar result is inserted just below; this call also resets
                // g_bzb to false.
                strcalcFormula = CacuGS(strcalcFormula, tbjj, kjq, bks, g_formProgress);
                if (strcalcFormula.IndexOf("tb_") == -1)
                {
                    strSql = " insert into " + tbjj +
                        " values('####','" + SqlText(strsj) + "','',"
                        + Global.GetCodeFromText(strcalcFormula) + ")";
                    Global.ExecuteSQL(strSql);
                }

            }
            return tbjj;
        }

        static string operate_LookUpKV(string by, bool bks, string kjq)
        {
            // For each responsibility centre that passes the optional third-part filter, lists the
            // centres with rows in this period's khsj tables whose sj equals that centre's code,
            // for the given item and domain. Every row written has sj 0; where nothing matches,
            // the centre itself is written.
            string tbjj = CreateTB_xm();	//建临时科目表

            // Table names are built from the account set Global.m_strZT and the period kjq.
            string colk = "tb" + Global.m_strZT + kjq + "_khsj_k";
            string colr = "tb" + Global.m_strZT + kjq + "_khsj_r";


            string[] fgs = by.Split(';');
            string strbgly = fgs[0];
            if (strbgly.IndexOf("/B") == 0) strbgly = strbgly.Substring(2);
            string strxmbm = fgs[1];
            if (strxmbm.IndexOf("/X") == 0) strxmbm = strxmbm.Substring(2);

            string strzrzxwhere;
            if (fgs.GetLength(0) == 3) strzrzxwhere = GetSqlWhere(fgs[2], kjq);
            else strzrzxwhere = "1=1";
            ArrayList arrbm = new ArrayList();

            // The centre list aliases bm as zrzx, so the filter from GetSqlWhere can refer to
            // zrzx.
            strzrzxwhere = " select zrzx from (select bm zrzx from " + Global.str_ys_zrzx + ") as a " +
                " where " + strzrzxwhere;

            Global.FillArrayList1(arrbm, strzrzxwhere);

            string zzz = " 1=1";

            string strSql;
            for (int nn = 0; nn < arrbm.Count; nn++)
            {
                string strsj = arrbm[nn].ToString();
                if (g_formProgress != null)
                    g_formProgress.ShowText(strsj);
                if (bks)
                    strSql = " select distinct zrzx from " + colk + " where xmbm='" + SqlText(strxmbm)
                        + "' and sj='" + SqlText(strsj) + "'   and bgly='" + SqlText(strbgly) + "' and " + zzz;
                else
                    strSql = " select distinct zrzx from " + colr + " where xmbm='" + SqlText(strxmbm)
                        + "' and sj='" + SqlText(strsj) + "'  and bgly='" + SqlText(strbgly) + "' and " + zzz;

                ArrayList arrzrzx = new ArrayList();
                Global.FillArrayList1(arrzrzx, strSql);
                if (!(arrzrzx.Count > 0))
                {
                    strSql = " insert into " + tbjj +
                        " values('####','" + SqlText(strsj) + "','',0)";
                    Global.ExecuteSQL(strSql);
                }
                else
                {
                    foreach (string strzrzx in arrzrzx)
                    {
                        strSql = " insert into " + tbjj +
                            " values('####','" + SqlText(strzrzx) + "','',0)";
                        Global.ExecuteSQL(strSql);
                    }

                }
            }
            return tbjj;
        }

        //取签字文件范围:考核对应单元,科目范围,人员对应信息
        static string GetCurZRZXinBH(string kjq, string strBH, string strType)
        {
            // Builds a temp table of leaf centres (those never used as another centre's sjbm)
            // within the report's scope, and returns its name. Only the first two returned columns
            // are used: the first chooses the attribute, and the second gives its comma-separated
            // allowed values.
            string strsql = " select hsfl,ywfl,byfl,zcfl from " + Global.str_ys_bggl +
                " where  no='" + SqlText(strBH) + "' and type='" + SqlText(strType) + "'";
            ArrayList arrayreturn = new ArrayList();
            Global.GetMultiValue(strsql, arrayreturn);

            string strzrzx = Global.str_ys_zrzx;
            string strrydy = "tbys_rydy";
            string strnumever = Global.GetTempTableName() + "_zrzxin";
            string strzys = "";


            // An empty first value, or 全部, means no attribute filter.
            if (arrayreturn[0].ToString() == "" || arrayreturn[0].ToString() == "全部")
            {
                // Under SQL rules, a NULL anywhere in sjbm makes NOT IN match no rows.
                strzys = " select bm zrzx into " + strnumever +
                    " from " + strzrzx + " where bm not in ( select sjbm from " + strzrzx + ")";
            }
            else
            {

                // The attribute column for the 责任中心 category comes from Global.GetSXItem.
                string strbmlb = Global.GetSXItem("责任中心", arrayreturn[0].ToString());
                string[] strbm = arrayreturn[1].ToString().Split(',');
                // The leading '<>' literal lets each real value be added with a leading comma.
                // Example: values A,B give in ('<>','A','B').
                strzys = " select bm zrzx into " + strnumever +
                    " from " + strzrzx + " where "
                    + strbmlb + " in ('<>'";
                for (int i = 0; i < strbm.GetLength(0); i++)
                    strzys = strzys + ",'" + SqlText(strbm[i]) + "'";
                strzys = strzys + ")  and bm not in ( select sjbm from " + strzrzx + ")";
            }
            Global.ExecuteSQL(strzys);

            return strnumever;
        }


        //读取一个数赋予字母
        static string read(ref int i, string vsFormula)
        {
            // Returns the next token and leaves i on the first character after it: an operator is
            // one character, and an operand runs up to the next operator. Example: in 12+3!
            // starting at 0, it returns 12 with i at 2. The trailing ! that CacuGS appends stops
            // the scan before the end of the string.
            string m_foStr = null;
            m_foStr = System.Convert.ToString(vsFormula[i]);
            //是运算符则返回m_foStr
            if (vsFormula[i] == '+' || vsFormula[i] == '-' || vsFormula[i] == '*' ||
                vsFormula[i] == '/' || vsFormula[i] == '(' || vsFormula[i] == ')'
                || vsFormula[i] == '$' || vsFormula[i] == '^' || vsFormula[i] == '!')
            {
                i = i + 1;
                return m_foStr;
            }
            else
            {
                //不是运算符
                do
                {
                    i = i + 1;
                    if (vsFormula[i] == '+' || vsFormula[i] == '-' || vsFormula[i] == '*'
                        || vsFormula[i] == '/' || vsFormula[i] == '(' || vsFormula[i] == ')'
                        || vsFormula[i] == '$' || vsFormula[i] == '^' || vsFormula[i] == '!')
                        return m_foStr;
                    m_foStr = m_foStr + vsFormula[i];
                } while (i < vsFormula.Length);
            }
            return m_foStr;
        }



        //判断运算优先级
        private static char Precede(string m_opStr, string m_foStr)
        {
            //优先级列表
            string oprateList = "$^+-*/()!";

            // '这个arrPrecede数列表顺序很重要,只能按上面的oprateList列表顺序来定义；

            string[] arrPrecede = new string[9]
            {
                ">>>>>><>>",
                "<>>>>><>>",
                "<<>><<<>>",
                "<<>><<<>>",
                "<<>>>><>>",
                "<<>>>><>>",
                "<<<<<<<= ",
                ">>>>>> >>",
                "<<<<<<< ="
            };

            //m_opStr为current运算符
            int m_opIdx = oprateList.IndexOf(m_opStr[0]);
            // Rows are the stack-top operator and columns the incoming one, both in oprateList
            // order. Example: top + with incoming * gives <, so * is pushed; top * with incoming +
            // gives >, so * is applied first. A character outside the list gives index -1 and
            // throws.
            int m_foIdx = oprateList.IndexOf(m_foStr[0]);
            return arrPrecede[m_opIdx][m_foIdx];
        }


        //判断数字
        private static bool IsDigit(string s)
        {
            // True when every character is a digit or a dot, so an empty string and text such as
            // 1.2.3 both count as numbers.
            string s_legalstr = "0123456789";
            bool flag = true;
            for (int i = 0; i < s.Length; i++)
            {
                if (s_legalstr.IndexOf(s[i]) == -1 && s[i] != '.')
                {
                    flag = false;
                    break;
                }
            }
            return flag;
        }

        //取出开头与结尾之间的
        private static string GetContent(string sorg, string cb, string ce)
        {
            // Returns the text between the first cb and its matching ce. Inner pairs are masked as
            // | and =, one at a time, until the first remaining ce is the match; the text is then
            // unmasked. Example: (a(b)c)+1 becomes a|b=c)+1 and yields a(b)c. Because | and = are
            // the masks, any such characters already in the text come back as brackets.
            int idx = sorg.IndexOf(cb);
            // No opening bracket yields an empty string, which the callers treat as a formula
            // error.
            if (idx == -1) return "";
            sorg = sorg.Substring(idx + cb.Length);
            while (true)
            {
                idx = sorg.IndexOf(cb);
                int ide = sorg.IndexOf(ce);
                if ((idx == -1 && ide > 0) || (ide < idx))
                {
                    sorg = sorg.Replace("|", cb);
                    sorg = sorg.Replace("=", ce);
                    return sorg.Substring(0, ide);
                }
                if (ide > idx)
                {
                    string sorg1 = sorg.Substring(0, idx + 1);
                    sorg = sorg.Substring(idx + 1);
                    ide = sorg.IndexOf(ce);
                    string sorg2 = sorg.Substring(0, ide + 1);
                    string sorg3 = sorg.Substring(ide + 1);
                    sorg1 = sorg1.Replace(cb, "|");
                    sorg2 = sorg2.Replace(ce, "=");
                    sorg = sorg1 + sorg2 + sorg3;
                    continue;
                }
                else return "";
            }
        }

        //在中间库中建临时表
        private static string CreateTB_ks()
        {
            // Creates an empty result table whose name m_random keeps unique; when g_bzb is set,
            // it also gets the tdatetime and zy columns that CacuGS groups on.
            m_random++;
            string tbjj = Global.GetTempTableName() + m_random.ToString();

            string strsql = " create table " + tbjj + "(zrzx varchar(50),sj float default 0) ";
            if (g_bzb)
                strsql = " create table " + tbjj + "(zrzx varchar(50),sj float default 0 ,tdatetime varchar(50),zy varchar(500))";

            Global.ExecuteSQL(strsql);

            return tbjj;
        }
        #endregion

    }

}
