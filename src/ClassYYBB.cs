/*
 * Evaluates budget report formulas of the form "/X<code>=<expression>" and writes per-row results
 * into SQL Server tables. CacuGS is the entry point: it rewrites unary minus and lets ReplaceData
 * turn each dimension token such as "/X200/K01" into the name of a temp table, filled by CalcuGS_
 * and GetDataofDate. It then runs an operator-precedence parse over the rewritten text with read,
 * Precede and two CStack instances. Function calls such as SUMF, COUNTF and the LOOKUPK forms are
 * cut out with GetContent and passed to their operate methods, and operate_LookUpK calls CacuGS
 * again for each row it builds. GetDataofDate reads tbys_data_r_temp and tbys_data_k_temp, so
 * ChangeYSDate2Month must have built them first. Static fields such as g_strDate, g_bzb,
 * g_formProgress, m_random and saTemptableCreated carry state from one call to the next.
 */
using System;
using System.Net.Sockets;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections;
using System.Windows.Forms;
using System.Management;
using System.IO.Compression;
using DevExpress.XtraEditors;
using ICSharpCode.SharpZipLib.Zip;



namespace VELRETRO
{
    /// <summary>
    /// 预算报表类
    /// </summary>
    public partial class ClassYYBB
    {
       //考核对应
        static string m_strKHDY = "";
        //人员对应
        static string m_strKHRY = "";

        //临时表名称存储变量定义
        static string m_str_tbKD;
        static string m_str_tbHL;
        static string m_str_tbYJ;
        static string m_str_tbYP;
        static string m_str_tbZX;
        static string m_str_tbEX;
        static string m_str_tbKJ;
        static string m_str_tbQREX;
        static string m_str_tbQRKJ;
        static string m_str_tbYPEX;
        static string m_str_tbYPKJ;

        public static string m_str_tbResult;

        //当前用的的执行日期
        static DateTime m_DateTimeCur;
        //当前用的的执行日期的字符串
        static string m_strDateTimeCur;
        //公式中带过来的日期
        static string g_strDate;        
        //由科目查出来的会计区的考核科目编码
        static string g_xzbm;
        //由科目查出来的会计区
        static string g_kjq;

        #region 公式计算关联的函数
      
        /// <summary>
        /// 替换函数
        /// </summary>
        /// <param name="gs"></param>
        /// <param name="kjq"></param>
        /// <param name="ks"></param>
        public static void ReplaceData(ref string gs,string kjq,bool ks, FormProgressNew formProgress, bool bzb, string zrzx)
        {

            // Global.ReplaceDataFomula runs over the whole text first, so every slash rule below
            // sees its output rather than the raw formula.
            gs = Global.ReplaceDataFomula(gs);
            //处理位置不固定的字符串 /【  /】
            if (gs.IndexOf("/LOOKUPK") != -1)
            {
                gs = gs.Replace("/LOOKUPK", "\\LOOKUPK");
                gs = gs.Substring(gs.IndexOf("=") + 1);
            }
            else
            {
                // These characters end a dimension token in the second loop; '/' is not among
                // them, so "/X200/K01" stays one token.
                string startChar = "+-*()\\";

                // These prefixes mark a dimension reference. A slash that starts one of them stays
                // a slash, and every other slash becomes a backslash.
                ArrayList alItems = new ArrayList();
                alItems.Add("/B"); alItems.Add("/D"); alItems.Add("/X"); alItems.Add("/K");
                alItems.Add("/G"); alItems.Add("/R"); alItems.Add("/L"); alItems.Add("/V");
                alItems.Add("/?K"); alItems.Add("/?G");

                // alDictKeys and alDictValues are parallel lists: index i of one pairs with index
                // i of the other, and both swap loops rely on that pairing.
                ArrayList alDictKeys = new ArrayList();
                alDictKeys.Add("/SUMF"); alDictKeys.Add("/COUNTF"); alDictKeys.Add("/COUNTV");
                alDictKeys.Add("/LOOKUPF"); alDictKeys.Add("/AVERAGEF");

                ArrayList alDictValues = new ArrayList();
                alDictValues.Add("\\SUMF"); alDictValues.Add("\\COUNTF"); alDictValues.Add("\\COUNTV");
                alDictValues.Add("\\LOOKUPF"); alDictValues.Add("\\AVERAGEF");

                // A slash directly before "(" divides by a bracketed term, so it is marked as a
                // backslash before the two-character scan runs.
                gs = gs.Replace("/(", "\\(");

                //替换 公式中的不是以ABDXGKRLV字母开头的 '/'为'\'
                for (int i = 0; i < gs.Length; i++)
                {
                    // Any pair that starts with "/?" also counts as reserved. For example "a/2"
                    // becomes "a\2", while "/K01" is kept.
                    if (gs[i] == '/' && i + 1 <= gs.Length)
                    {
                        //得到当前字符串
                        string strDim = gs.Substring(i, 2);
                        bool blnItem = false;
                        //判断是否存在于保留关键而中
                        for (int j = 0; j < alItems.Count; j++)
                        {
                            if (strDim == alItems[j].ToString() || strDim == "/?")
                            {
                                blnItem = true;
                                break;
                            }
                        }
                        //如果在存在就返回
                        if (blnItem) continue;
                        // Removing and then inserting at the same index keeps the length
                        // unchanged, so i stays valid for the rest of the scan.
                        gs = gs.Remove(i, 1);//先删除原内容
                        gs = gs.Insert(i, "\\");//后插入替换的内容
                    }
                }

                // The scan above turned "/SUMF" and the other function names into their backslash
                // form; this loop puts the slash form back before the /X part is read.
                for (int i = 0; i < alDictKeys.Count; i++)
                    gs = gs.Replace(alDictValues[i].ToString(), alDictKeys[i].ToString());

                // The text between "/X" and "=" is the item code. When there is none the method
                // returns, and gs keeps its left side and the slash changes made so far.
                ArrayList alXMBM = new ArrayList();
                //保存项目编码
                Global.GetFormulaPart(gs, "/X", "=", alXMBM);
                if (alXMBM.Count <= 0) return;
                string strXMBM = alXMBM[0].ToString();

                // From here on only the right side of the first "=" is processed.
                gs = gs.Substring(gs.IndexOf("=") + 1);
                // Each pass handles the first slash still in the text. It either turns that slash
                // into a backslash or replaces the whole token that starts there with a table
                // name.
                while (gs.IndexOf("/") != -1)
                {
                    //查出'/'的位置
                    int iFistFlag = gs.IndexOf("/");

                    bool blnItem = false;
                    //判断是否存在于保留关键而中
                    for (int j = 0; j < alItems.Count; j++)
                    {
                        // A slash counts as reserved only when it sits where the first occurrence
                        // of some listed prefix begins, because IndexOf returns the earliest
                        // match.
                        if (iFistFlag == gs.IndexOf(alItems[j].ToString()))
                        {
                            blnItem = true;
                            break;
                        }
                    }

                    //把不是关键字的转换成 "\"
                    if (!blnItem)
                    {
                        gs = gs.Remove(iFistFlag, 1);//先删除原内容
                        gs = gs.Insert(iFistFlag, "\\");//后插入替换的内容

                        continue;
                    }

                    //得到'/'后面的字符串
                    string strDim = "";
                    // The token runs from the slash to the next character in startChar. For
                    // "/X200/K01*2\(3+1)" it is "/X200/K01"; CalcuGS_ turns that into a table
                    // name, and every occurrence of the token is replaced by it.
                    for (int i = iFistFlag; i < gs.Length; i++)
                    {
                        if (startChar.IndexOf(gs[i]) != -1)
                            break;

                        strDim += gs[i];
                    }

                    if (strDim == "")
                        continue;

                    //求值
                    string strData = CalcuGS_(strXMBM, strDim, kjq, ks, formProgress, bzb, zrzx);

                    //计算出值来再替换掉原来的公式
                    gs = gs.Replace(strDim, strData);
                }

                // Backslashes become slashes again, so divisions marked earlier reach CacuGS as
                // "/" operators; for example "T*2\(3+1)" becomes "T*2/(3+1)".
                gs = gs.Replace("\\", "/");

                // Function names go back to their backslash form, such as "\SUMF", which is what
                // the operand branches of CacuGS test for.
                for (int i = 0; i < alDictKeys.Count; i++)
                    gs = gs.Replace(alDictKeys[i].ToString(), alDictValues[i].ToString());
            }

          

           
        }

        /// <summary>
        /// 替换参数
        /// </summary>
        /// <param name="gs"></param>
        /// <param name="ht"></param>
        /// <returns></returns>
        public static string RepalceVar(string gs, Hashtable ht)
        {
            // Each key's text is replaced by its value in Hashtable enumeration order. That order
            // is not defined, so when one key contains another the result can depend on it.
            foreach (DictionaryEntry de in ht)
                gs = gs.Replace(Global.o2s(de.Key), Global.o2s(de.Value));

            return gs;
        }

        /// <summary>
        ///把预算数据转换成固定月的数据  
        /// </summary>
        public static void ChangeYSDate2Month()
        {
            // Source rows come from the tables named by Global.str_ys_data_r and
            // Global.str_ys_data_k; only the r table carries the rygh column.
            string strZCtable = Global.str_ys_data_r;
            string strKJtable = Global.str_ys_data_k;

            string strTBRtable = "tbys_data_r_temp";
            string strTBKtable = "tbys_data_k_temp";
            // Both target tables are dropped first because SELECT INTO creates its target and
            // cannot write into an existing table.
            string strSql = " drop table " + strTBRtable;
            Global.ExecuteSQL(strSql);
            strSql = "drop table " + strTBKtable ;
            Global.ExecuteSQL(strSql);

            //生成一个完整的年度数据来
            strSql = " select * into " + strTBRtable + " from " + strZCtable + " where len(datetime)>=6";
            Global.ExecuteSQL(strSql);
            strSql = " select * into " + strTBKtable + " from " + strKJtable + " where len(datetime)>=6";
            Global.ExecuteSQL(strSql);

            bool blnFail = false;
            ArrayList alJD = new ArrayList();
            // Period codes of four or five characters are expanded by Global.GetJD into the months
            // they cover.
            strSql = " select distinct datetime from " + strZCtable + " where len(datetime)=5 or len(datetime)=4";

            Global.FillArrayList1(alJD, strSql);
            foreach (string strJD in alJD)
            {
                string strDate = strJD;
                //判断当前的问期区间内一共有几个月
                ArrayList alMonth = new ArrayList();
                Global.GetJD(strDate, alMonth);
                string strCount = alMonth.Count.ToString();
                foreach (string strMonth in alMonth)
                {
                    // One row is inserted per month, with SJ divided by the month count. A value
                    // of 1200 over a 12-month code gives 12 rows of 100.
                    strSql = " insert into " + strTBRtable +
                        " ([XMBM], [TYPE], [ZRZX], rygh,[DATETIME], [BGLY], [SJSX], [SJ]) select [XMBM], [TYPE], [ZRZX],rygh, '" + strMonth + "', [BGLY], [SJSX], [SJ]/" + strCount;
                    strSql += " from " +
                        strZCtable + " where datetime='" + strDate + "'";
                    Global.ExecuteSQL(strSql);
                  
                }
            }

            blnFail = false;
            alJD = new ArrayList();
            strSql = " select distinct datetime from " + strKJtable +
                " where len(datetime)=5 or len(datetime)=4";

            Global.FillArrayList1(alJD, strSql);
            foreach (string strJD in alJD)
            {
                string strDate = strJD;
                //判断当前的问期区间内一共有几个月
                ArrayList alMonth = new ArrayList();
                Global.GetJD(strDate, (ArrayList)alMonth);
                string strCount = alMonth.Count.ToString();
                foreach (string strMonth in alMonth)
                {
                    // This is the same expansion for the k table, without the rygh column.
                    strSql = " insert into " + strTBKtable +
                        " ([XMBM], [TYPE], [ZRZX], [DATETIME], [BGLY], [SJSX], [SJ]) select [XMBM], [TYPE], [ZRZX], '" + strMonth + "', [BGLY], [SJSX], [SJ]/" + strCount;
                    strSql += " from " +
                        strKJtable + " where datetime='" + strDate + "'";
                    Global.ExecuteSQL(strSql);

                }
            }

        }

        /// <summary>
        /// 往指定的临时表里面放数据
        /// </summary>
        /// <param name="gs"></param>
        /// <returns></returns>
        private static bool GetDataofDate(string gs, string kjqfrom, string kjqto, bool ks, FormProgressNew formProgress, bool bzb,string zrzx,bool bRS,string tbr)
        {
            //取数规则
            string strZZLYGZ = Global.GetSingValue
                (" select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='预算经营数据来源'");

            string strZRZX = Global.str_ys_zrzx;
            // Both source tables are the month-level copies built by ChangeYSDate2Month.
            string strZCtable = "tbys_data_r_temp";
            string strKJtable = "tbys_data_k_temp";

            string strZrzxXM = "";
            string strRYXM="";
            string strZY = "";
            string strXMBM="";
            

            // If the table named by Global.str_ys_zrzx does not exist, the method returns false
            // before creating or filling tbr.
            if (!Global.IsTableExist(strZRZX)) return false;

            //关于编股与挑战性目标的处理
            //主要对/B部分的参数对进行处理

            //处理可以取TZ、TZJE两项的选项
            bool blTZ = false;
            bool blTZJE = false;

            //编股函数内部参数为空时
            string strTmpGS = " 1=1 ";
            string strSql;
            // Without a /B part the bgly condition stays " 1=1 " and matches every row. With one,
            // the condition is driven by a fresh temp table holding the listed codes.
            if (gs.IndexOf("/B") != -1)
            {
                string strBG = Global.GetTempTableName() + "_bg";
                strSql = " create table " + strBG + " (bh varchar(50))";
                Global.ExecuteSQL(strSql);
                ArrayList al = new ArrayList();
                //得到B的参数部分
                Global.GetFormulaPart(gs, "/B", "/", al);
                // Codes are read only when there is exactly one /B part. Otherwise the table stays
                // empty and the bgly condition set below matches no rows.
                if (al.Count == 1)
                {
                    string strBGLY = al[0].ToString();
                    string[] strBGLYS = strBGLY.Split(',');
                    for (int j = 0; j < strBGLYS.GetLength(0); j++)
                    {
                        //得到报告联议的编号
                        strBGLY = strBGLYS[j].Trim();

                        if (strBGLY == "") continue;
                        // TZ and TZJE set flags instead of being stored as codes.
                        if (strBGLY == "TZ")//取挑战目标
                        {
                            blTZ = true;
                            continue;
                        }
                        if (strBGLY == "TZJE")//取挑战目标额
                        {
                            blTZJE = true;
                            continue;
                        }
                        // Each code is deleted before it is inserted, so a list such as "01,01"
                        // stores one row.
                        strSql = " delete from " + strBG + " where bh ='" + strBGLY.Replace("'", "''") + "'";
                        Global.ExecuteSQL(strSql);

                        strSql = " insert into " + strBG + " values('" + strBGLY.Replace("'", "''") + "')";
                        Global.ExecuteSQL(strSql);
                    }
                }
                //改变报告联议的组成
                strTmpGS = " bgly in ( select bh from " + strBG + ") ";

            }

            // GetSqlWhere fills the where fragments through its ref arguments. strZrzxXM and
            // strRYXM become the zrzx and person conditions of every query below.
            GetSqlWhere(gs, kjqfrom, ref strZrzxXM, ref strRYXM, ref strZY, ref strXMBM);

            string strTmpZrzxXM = strZrzxXM.Trim();

                //得到内部责任中心
                if (strZrzxXM != " 1=1 " )
                    strTmpZrzxXM = " substring(zrzx,1,patindex('% %',zrzx)) " + strTmpZrzxXM.Substring(strTmpZrzxXM.IndexOf(" "));
                else
                    strTmpZrzxXM = strZrzxXM;

            // The loop walks month by month from kjqfrom to kjqto inclusive. A four-character
            // kjqto is widened with "1231" so the whole year is covered. When the start is after
            // the end, no month runs and tbr is never created.
            DateTime dTemp1 = Global.s2t(kjqfrom);
            DateTime dTemp2 = Global.s2t(kjqto);
            if (kjqto.Length == 4) dTemp2 = Global.s2t(kjqto + "1231");
            for (; dTemp1 <=  dTemp2  ; dTemp1 = dTemp1.AddMonths(1))
            {
                // Each month is matched exactly as its yyyyMM text in the datetime column.
                string strDateCur = dTemp1.ToString("yyyyMM");
                string sqlWhereTime = " datetime ='" + strDateCur + "'" ;

                if (ks)//得到预算数
                {
                    // saTemptableCreated records tables that already exist. The first month
                    // creates tbr with SELECT INTO and later months append to it.
                    if (!saTemptableCreated.Contains(tbr))
                    {
                        strSql = " select zrzx,cast(sj as float) sj into " + tbr + 
                            " from " + strZCtable  + " where "
                            + strZrzxXM + " and " + strRYXM + " and "
                            + strTmpGS + " and " + sqlWhereTime;
                    }
                    else
                    {
                        strSql = "insert  into " + tbr +
                            "  select zrzx,cast(sj as float) sj from " + strZCtable + " where "
                            + strZrzxXM + " and " + strRYXM + " and "
                            + strTmpGS + " and " + sqlWhereTime;
                    }
                    Global.ExecuteSQL(strSql);

                    // With ks, the k table rows for the month are appended after the r rows, so
                    // tbr holds both sources with columns zrzx and sj.
                    strSql = " insert into  " + tbr +
                       "  select zrzx, cast(sj as float) from " + strKJtable + " where "
                       + strZrzxXM + " and " + strRYXM + " and "
                       + strTmpGS + "  and " + sqlWhereTime;
                    Global.ExecuteSQL(strSql);
                }
                else //得到人员数
                {
                    // Without ks, tbr also carries rygh and is filled from the r table only;
                    // CacuGS later groups these rows by zrzx and rygh.
                    if (!saTemptableCreated.Contains(tbr))
                    {
                        strSql = " select zrzx,rygh,cast(sj as float) sj into "
                            + tbr + " from " + strZCtable 
                            + " where "  + strZrzxXM + " and " + strRYXM + " and " + strTmpGS 
                            + "  and " + sqlWhereTime;
                    }
                    else
                    {
                        strSql = " insert into   " + tbr +
                            " select zrzx,rygh,cast(sj as float) sj from "
                            + strZCtable + " where "  
                            + strZrzxXM + " and " + strRYXM + " and " + strTmpGS
                            + " and " + sqlWhereTime;
                    }
                    Global.ExecuteSQL(strSql);
                }
                //判断是否重复了
                if (!saTemptableCreated.Contains(tbr))
                    saTemptableCreated.Add(tbr);

            }
           
            return true;
        }


        /// <summary>
        /// 计算计算公式的资料
        /// </summary>
        /// <param name="gs"></param>
        /// <param name="kjq"></param>
        /// <param name="ks"></param>
        /// <returns></returns>
        private static string CalcuGS_(string xmbm,string gs, string kjq, bool ks,FormProgressNew formProgress, bool bzb, string zrzx)
        {
            //加上后缀
            string strEXT = "";
             // Everything from the first ";" on is kept as a suffix and appended to the returned
             // table name. Its slashes become backslashes, which ReplaceData turns back into
             // slashes at its end.
             if(gs.IndexOf(";" )!=-1)
             {
                 strEXT = gs.Substring(gs.IndexOf(";" ));
                 gs = gs.Substring(0, gs.IndexOf(";"));
                 strEXT = strEXT.Replace("/", "\\");
             }

             //临时表的内容必须要加上关键字有没有关键字都要加上
             gs = gs.Replace("/L", "\\L");
             gs = gs.Replace("/V", "\\V");

             ArrayList alXMBM = new ArrayList();
             Global.GetFormulaPart(gs, "/X", "/", alXMBM);

             //定义读取ry表的责任中心字段内容还是责任中心字段
             bool blRyFlag = false;
             // With no /X part, an /R part is renamed "/XRYDY" and sets blRyFlag. Otherwise the
             // item code from the formula's left side is appended, so "/K01" with xmbm "100"
             // becomes "/K01/X100".
             if (alXMBM.Count <= 0 )
             {
                 
                 if (gs.IndexOf("/R")!=-1)
                 {
                     gs = gs.Replace("/R", "/XRYDY");
                     blRyFlag = true;
                 }
                 else
                     gs = gs + "/X" + xmbm;
             }

             // A non-empty zrzx is added as a /K part only when the token has no /K of its own.
             if (gs.IndexOf("/K") == -1 && zrzx.Length >0) 
                 gs = gs + "/K" + zrzx;

             string strKJQFrom = "";
             string strKJQTo = "";
             // Global.GetGSDate turns the token, kjq and g_strDate into the month range that
             // GetDataofDate walks.
             Global.GetGSDate(gs, kjq, ref strKJQFrom, ref strKJQTo,g_strDate);

             //产生一个临时表
             m_random++;
             // m_random is advanced before every name, so each token in one formula gets its own
             // table.
             string strTempForTable = Global.GetTempTableName() + m_random.ToString();
             //按照公式的年度从预算表导数据到临时表
             GetDataofDate(gs, strKJQFrom, strKJQTo, ks,
                 formProgress, bzb,zrzx,blRyFlag,strTempForTable);

             // ReplaceData puts this name in place of the token, so the expression CacuGS parses
             // has table names as operands.
             return strTempForTable+strEXT;
        }


        /// <summary>
        /// Evaluates only the right side of a formula and returns "left=value" text. The left side
        /// is swapped for "/X####" so CacuGS has an item code; for example "A=/X200*2" is computed
        /// as "/X####=/X200*2".
        /// </summary>
        public static string CacuBL(string vsFormula, string stb_jj, string kjq, bool ks, FormProgressNew formProgress)
        {
            // A formula without "=" makes IndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException.
            string strbeforeright = vsFormula.Substring(0, vsFormula.IndexOf("="));
            string strafterright = vsFormula.Substring(vsFormula.IndexOf("="));
            vsFormula = "/X####" + strafterright;
            strafterright = CacuGS(vsFormula, stb_jj, kjq, ks, formProgress);

            // CacuGS reports a table result by returning a name containing "tb_", and that table
            // is read back as one value. A scalar result arrives as "value  code" text and goes
            // through Global.GetCodeFromText.
            if (strafterright.IndexOf("tb_") >= 0)
            {
                string sqlHSL = " select cast (sj as varchar(50)) from " + strafterright;
                strafterright = Global.GetSingValue(sqlHSL);
            }
            else
                strafterright = Global.GetCodeFromText(strafterright);

            return strbeforeright + "=" + strafterright;
        }
        /// <summary>
        /// 根据传进来的公式和会计区判断公式是从哪儿取数 
        /// </summary>
        /// <returns></returns>
        public static string CacuGS(string vsFormula, string stb_jj, string kjq, bool ks,FormProgressNew formProgress)
        {
            // This overload passes no bzb columns and no default zrzx.
            return CacuGS(vsFormula, stb_jj, kjq, ks, formProgress, false, "");
        }

        public static string CacuGS(string vsFormula, string stb_jj, string kjq, bool ks, FormProgressNew formProgress
            , bool bzb,string zrzx)
        {
            // Every call overwrites g_bzb. A nested call through the shorter overload therefore
            // leaves it false for the rest of the outer evaluation.
            g_bzb = bzb;

            // m_strKHDY and m_strKHRY are set again on every call.
            m_strKHDY = Global.str_ys_zrzx;
            m_strKHRY = "tbys_khrydy";
           
            CStack working_stack = new CStack();
            CStack op_stack = new CStack();


            // g_formProgress is taken from the first call that passes a progress form, and later
            // calls do not replace it.
            if (g_formProgress == null)
                g_formProgress = formProgress;

            string stmp = null;
            int i = 0;
            string p_get = null;
            string opte = null;
            string gt = null;
            string st1 = null;
            string lstrprocess;

            stmp = null;
            for (i = 0; i < vsFormula.Length; i++)
            {
                // A 0 is inserted after every "(" that is followed by "-", so "(-5)" becomes
                // "(0-5)" and the minus is parsed as a binary operator.
                if ( i < vsFormula.Length - 1 && vsFormula[i] == '(' && vsFormula[i + 1] == '-')
                {
                    stmp +=vsFormula[i];
                    stmp += "0";
                }
                else
                    stmp += vsFormula[i];
            }
            vsFormula = stmp;
            stmp = null;

            ArrayList alXMBM = new ArrayList();
            Global.GetFormulaPart(vsFormula, "/X", "=", alXMBM);
            // alXMBM[0] throws when the formula has no /X part before "="; the code found there
            // labels every result row.
            string strXMBM = alXMBM[0].ToString();

            //进行各种替换=======================
            ReplaceData(ref vsFormula, kjq, ks, formProgress, bzb, zrzx);

            // The "!" sentinel ends the expression and meets the "!" pushed on op_stack. A leading
            // "-" gets a 0 in front for the same reason as inside brackets.
            string pstr = vsFormula + "!";
            if (pstr[0] == '-')
                pstr = "0" + pstr;
            vsFormula = pstr;

            i = 0;
            op_stack.SetNull();
            op_stack.push("!");
            working_stack.SetNull();

            do
            {
                p_get = read(ref i, pstr);
                // Precede compares the top of op_stack with the incoming operator. '<' pushes it,
                // '=' pops "(" when ")" arrives, and '>' pops one operator and two operands,
                // pushes operate_gs's result and compares again with the same token. A blank table
                // cell throws.
                if (("$^+-*/()!").IndexOf(p_get) != -1)//运算符
                {
                    bool blnReduce = true;
                    while (blnReduce)
                    {
                        blnReduce = false;
                        switch (Precede(op_stack.topStack(), p_get))
                        {
                            case '<':
                                op_stack.push(p_get);
                                break;
                            case '=':
                                if (p_get == ")")
                                    op_stack.pop();
                                break;
                            case '>':
                                opte = op_stack.pop();
                                // The first pop is the right operand and the second the left, so
                                // "8-3" reaches operate_gs as gt "8", opte "-" and st1 "3".
                                st1 = working_stack.pop();
                                gt = working_stack.pop();
                                {
                                    // "ks" or "gr" tells operate_gs which mode the operands belong
                                    // to.
                                    if (ks)
                                        working_stack.push(operate_gs(gt, opte, st1, "ks",bzb));
                                    else
                                        working_stack.push(operate_gs(gt, opte, st1, "gr",bzb));
                                }
                                blnReduce = true;
                                break;
                            case ' ':
                                throw new System.ArgumentException("括号书写错误");
                        }
                    }

                }
                else//数字
                {
                    // read stopped at "(", so the rest of the text is appended and GetContent
                    // takes the balanced content. For "\SUMF(a(b))+1!" t_get is "a(b)", and i
                    // moves past it plus its two brackets.
                    if (p_get.IndexOf("\\SUMF") != -1)
                    {
                        p_get += pstr.Substring(i);
                        string t_get = GetContent(p_get, "(", ")");
                        // GetContent returns an empty string for "()" or unbalanced brackets, and
                        // that is reported as a formula error.
                        if (t_get == "")
                            throw new System.ArgumentException("公式错误:" + p_get);

                        i += t_get.Length + 2;
                        string r_ret = null;
                        r_ret = operate_Sumf(t_get, ks,kjq);
                        working_stack.push(r_ret);
                    }
                    else  if (p_get.IndexOf("\\AVERAGEF") != -1)
                    {
                        p_get += pstr.Substring(i);
                        string t_get = GetContent(p_get, "(", ")");
                        if (t_get == "")
                            throw new System.ArgumentException("公式错误:" + p_get);

                        i += t_get.Length + 2;
                        string r_ret = null;
                        r_ret = operate_Averagef(t_get, ks, kjq);
                        working_stack.push(r_ret);
                    }
                    else if (p_get.IndexOf("\\LOOKUPKV") != -1)
                    {
                        // "\LOOKUPKV" has to be tested before "\LOOKUPK" because the shorter name
                        // is a prefix of the longer one. LOOKUPKV needs at least two ";" parts,
                        // and LOOKUPK exactly three.
                        p_get += pstr.Substring(i);
                        string t_get = GetContent(p_get, "(", ")");
                        if (t_get == "" || t_get.Split(';').GetLength(0) < 2)
                            throw new System.ArgumentException("公式错误:" + p_get);

                        i += t_get.Length + 2;
                        string r_ret = null;
                        r_ret = operate_LookUpKV(t_get, ks ,kjq);
                        working_stack.push(r_ret);
                    }
                    else if (p_get.IndexOf("\\LOOKUPK") != -1)
                    {
                        p_get += pstr.Substring(i);
                        string t_get = GetContent(p_get, "(", ")");
                        if (t_get == "" || t_get.Split(';').GetLength(0) != 3)
                            throw new System.ArgumentException("公式错误:" + p_get);

                        i += t_get.Length + 2;

                        string r_ret = null;
                        r_ret = operate_LookUpK(t_get, ks, kjq);
                        working_stack.push(r_ret);
                    }
                    else if (p_get.IndexOf("\\COUNTF") != -1)
                    {
                        p_get += pstr.Substring(i);
                        string t_get = GetContent(p_get, "(", ")");
                        if (t_get == "")
                            throw new System.ArgumentException("公式错误:" + p_get);

                        i += t_get.Length + 2;

                        string r_ret = null;
                        r_ret = operate_Countf(t_get, ks ,kjq);
                        working_stack.push(r_ret);
                    }
                    else if (p_get.IndexOf("\\COUNTV") != -1)
                    {
                        p_get += pstr.Substring(i);
                        string t_get = GetContent(p_get, "(", ")");
                        if (t_get == "")
                            throw new System.ArgumentException("公式错误:" + p_get);

                        i += t_get.Length + 2;

                        string r_ret = null;
                        r_ret = operate_Countv(t_get, ks,kjq);
                        working_stack.push(r_ret);
                    }
                    else
                        working_stack.push(p_get);



                }

               
                
            } while (!(p_get == "!" && op_stack.topStack() == "!"));
            
            // The loop ends when "!" meets "!" on op_stack. The remaining top of working_stack is
            // the value of the whole expression.
            gt = working_stack.topStack();

            // A result without "tb_" is a scalar. It is returned as the value, two spaces and the
            // item code, and nothing is written to stb_jj.
            if (gt.IndexOf("tb_") == -1)
                return gt + "  " + strXMBM;


            //放公式的计算结果
            if(bzb)
            {
                // With bzb, rows keep rygh, tdatetime and zy, so the table named by gt must carry
                // those columns.
                lstrprocess = " insert into " + stb_jj + "  select '" + strXMBM.Replace("'", "''") + "',zrzx,rygh,"
                    + "sum(sj),tdatetime,zy from " + gt + " group by zrzx,rygh,tdatetime,zy";
                Global.ExecuteSQL_noerr(lstrprocess);

            }
            else
            {

                // Without bzb, ks results get an empty rygh and are summed per zrzx, while other
                // results are summed per zrzx and rygh. Either way stb_jj receives four values per
                // row.
                lstrprocess = " insert into " + stb_jj + "  select '" + strXMBM.Replace("'", "''") + "',zrzx,'',"
                     + "sum(sj) from " + gt + " group by zrzx";
                if (!ks)
                {
                    lstrprocess = " insert into " + stb_jj + "  select '" + strXMBM.Replace("'", "''") + "',zrzx,rygh,"
                        + "sum(sj) from " + gt + " group by zrzx,rygh";
                }
                // The insert goes through Global.ExecuteSQL_noerr rather than ExecuteSQL, and
                // stb_jj is returned either way.
                Global.ExecuteSQL_noerr(lstrprocess);
            }
            return stb_jj;
        }

        /// <summary>
        /// 替代函数的算法
        /// </summary>
        /// <param name="by"></param>
        /// <param name="bks"></param>
        /// <returns></returns>
        private static string operate_LookUpK(string by, bool bks, string kjq)
        {

            // Each insert below writes four values: '####', a zrzx code, an empty rygh and a
            // number. This matches the four-value rows CacuGS adds to the same table.
            string tbxmResult = CreateTB_xm();

            string tbkstable = Global.str_ys_data_k;
            string tbrstable = Global.str_ys_data_r;
            // The loop runs over the leaf zrzx codes chosen for report g_strBH and type g_strType.
            string str_zrzx = GetCurZRZXinBH(kjq, g_strBH, g_strType);
            ArrayList alZRZX = new ArrayList();
            string sqlZRZXTemp = " select zrzx from " + str_zrzx;
            Global.FillArrayList1(alZRZX, sqlZRZXTemp);

            //by这儿的公式是类似年度/5的环比部分

            string[] alvalues = by.Split(';');
            // The argument has three ";" parts: a bgly code with an optional "/B", an item code
            // with an optional "/X", and a template formula.
            string strBGLYNO = alvalues[0];//代表xmbm优先于no
            if (strBGLYNO.IndexOf("/B") == 0) strBGLYNO = strBGLYNO.Substring(2);

            string strProjectNO = alvalues[1];
            if (strProjectNO.IndexOf("/X") == 0) strProjectNO = strProjectNO.Substring(2);

            string strContinue = alvalues[2];

            string whereTime = " 1=1 ";
            // A g_strDate that is neither empty nor six characters filters datetime by that exact
            // value; otherwise no date filter applies.
            if (g_strDate.Length != 6 && g_strDate.Length > 0)
                whereTime = " datetime='" + g_strDate.Replace("'", "''") + "'";
            
            for (int i = 0; i < alZRZX.Count; i++)
            {
                
                string str_dim = alZRZX[i].ToString();
                if (g_formProgress != null)
               		g_formProgress.ShowText(str_dim);

                string strZrzx = "";

                // The query finds distinct zrzx rows whose sj equals the current code, for the
                // given item, type and bgly. It uses the k table when bks is set and the r table
                // otherwise.
                if (bks)//执行层面
                {
                    string str_sql = " select distinct zrzx from " + tbkstable +
                        " where xmbm='" + strProjectNO.Replace("'", "''") + "' and sj='" + str_dim.Replace("'", "''") + "' and type='" + g_strType.Replace("'", "''") + "' and bgly='" + strBGLYNO.Replace("'", "''") + "' and " + whereTime;
                    strZrzx = str_sql;
                }
                else
                {
                    string str_sql = " select distinct zrzx from " + tbrstable +
                       " where xmbm='" + strProjectNO.Replace("'", "''") + "' and sj='" + str_dim.Replace("'", "''") + "'and type='" + g_strType.Replace("'", "''") + "' and bgly='" + strBGLYNO.Replace("'", "''") + "' and " + whereTime;
                    strZrzx = str_sql;
                }

                ArrayList al = new ArrayList();
                Global.FillArrayList1(al, strZrzx);

                // A code with no match still gets a row with 0, so every leaf zrzx appears in the
                // result.
                if (al.Count <= 0)
                {
                    string strsqlz = " insert into " + tbxmResult + " values('####','" + str_dim.Replace("'", "''") + "','',0)";
                    Global.ExecuteSQL(strsqlz);
                    continue;
                }

                {
                    // "[B]" becomes "/KVVVV" followed by the matches, and "[H]" becomes "/K" plus
                    // the current code. With matches "01" and "02" and template "[B]/X200", the
                    // formula evaluated is "/X####=/KVVVV,01,02/X200".
                    string zrzxstr = "/KVVVV";

                    foreach (string str in al)
                        zrzxstr += "," + str;

                    string strAllGS = strContinue.Replace("[B]", zrzxstr);

                    strAllGS = strAllGS.Replace("[H]", "/K" + str_dim);
                    strAllGS = "/X####=" + strAllGS;

                    // The recursive CacuGS writes a table result straight into tbxmResult, so only
                    // a scalar result needs the insert below. It goes through the shorter
                    // overload, which resets g_bzb to false.
                    strAllGS = CacuGS(strAllGS, tbxmResult, kjq, bks, g_formProgress);
                    //g环比处理方式
                    if (strAllGS.IndexOf("tb_") == -1)
                    {
                        string strsqlz = " insert into " + tbxmResult + " values('####','" + str_dim.Replace("'", "''") + "','',"
                            + Global.GetCodeFromText(strAllGS) + ")";
                        Global.ExecuteSQL(strsqlz);
                    }
                }
            }

            return tbxmResult;
        }

        /// <summary>
        /// 替代函数的算法
        /// </summary>
        /// <param name="by"></param>
        /// <param name="bks"></param>
        /// <returns></returns>
        private static string operate_LookUpKV(string by, bool bks, string kjq)
        {

            string tbxmResult = CreateTB_xm();

            // The source tables here are named from Global.m_strZT and kjq, not taken from the
            // budget table settings.
            string tbkstable = "tb" + Global.m_strZT + kjq + "_khsj_k";
            string tbrstable = "tb" + Global.m_strZT + kjq + "_khsj_r";

            string[] alvalues = by.Split(';');
            string strBGLYNO = alvalues[0];//代表xmbm优先于no
            if (strBGLYNO.IndexOf("/B") == 0) strBGLYNO = strBGLYNO.Substring(2);

            string strProjectNO = alvalues[1];
            if (strProjectNO.IndexOf("/X") == 0) strProjectNO = strProjectNO.Substring(2);

            string str_where = "";
            // A third part becomes a where clause through the two-argument GetSqlWhere; without
            // one, every code is taken.
            if(alvalues.GetLength(0) == 3) 
                str_where = GetSqlWhere(alvalues[2],kjq);
            else str_where = "1=1" ;

            //取出 现在 zrzx表 的责任中心
            ArrayList alZRZX = new ArrayList();
            // bm is exposed as zrzx in a derived table so the where clause can refer to zrzx.
            str_where = " select zrzx from (select bm zrzx from " + Global.str_ys_zrzx +
                ") as a "                
                + " where " + str_where;
            Global.FillArrayList1(alZRZX, str_where);

            string str_zy = " 1=1";
          
            for (int i = 0; i < alZRZX.Count; i++)
            {

                string str_dim = alZRZX[i].ToString();
                if (g_formProgress != null)
                    g_formProgress.ShowText(str_dim);

                string strZrzx = "";

                if (bks)//执行层面
                {
                    string str_sql = " select distinct zrzx from " + tbkstable +
                        " where xmbm='" + strProjectNO.Replace("'", "''") + "' and sj='" + str_dim.Replace("'", "''") + "'   and bgly='" + strBGLYNO.Replace("'", "''") + "' and " + str_zy ;
                    strZrzx = str_sql;
                }
                else
                {
                    string str_sql = " select distinct zrzx from " + tbrstable +
                       " where xmbm='" + strProjectNO.Replace("'", "''") + "' and sj='" + str_dim.Replace("'", "''") + "'  and bgly='" + strBGLYNO.Replace("'", "''") + "' and " + str_zy;
                    strZrzx = str_sql;
                }

                ArrayList al = new ArrayList();
                Global.FillArrayList1(al, strZrzx);

                // Unmatched codes get a row under their own code, and matched codes get one row
                // per match. Every row written here carries 0 as its value.
                if (al.Count <= 0)
                {
                    string strsqlz = " insert into " + tbxmResult + " values('####','" + str_dim.Replace("'", "''") + "','',0)";
                    Global.ExecuteSQL(strsqlz);
                    continue;
                }

                foreach(string str in al)
                   {
                    string strsqlz = " insert into " + tbxmResult + " values('####','" + str.Replace("'", "''") + "','',0)";
                    Global.ExecuteSQL(strsqlz);
                }
            }

            return tbxmResult;
        }

        /// <summary>
        /// 得到当前报告中的末级责任中心,放到临时表中
        /// </summary>
        /// <param name="kjq"></param>
        /// <param name="strBH"></param>
        /// <param name="strType"></param>
        /// <returns>临时表名称</returns>
        private static string GetCurZRZXinBH(string kjq, string strBH, string strType)
        {
            // Reads the classification settings of report strBH of type strType. The first value
            // names a classification and the second holds a comma list of values.
            string strSql = " select hsfl,ywfl,byfl,zcfl from " + Global.str_ys_bggl
                + " where  no='" + strBH + "' and type='" + strType + "'";
            ArrayList alValues = new ArrayList();
            Global.GetMultiValue(strSql, alValues);

            string strZRZX = Global.str_ys_zrzx;
            string strTempTable = Global.GetTempTableName() + "_zrzxin";
            string strSqlInto = "";
            // An empty first value or the literal "全部" selects every bm that never appears as a
            // sjbm, which gives all leaf codes.
            if (alValues[0].ToString() == "" || alValues[0].ToString() == "全部")
            {
                strSqlInto = " select bm zrzx into " + strTempTable + " from " + strZRZX
                    + " where bm not in ( select sjbm from " + strZRZX + ")";
            }
            else
            {
                // Otherwise Global.GetSXItem supplies the column to filter on, and rows are
                // limited to the listed values, still leaf codes only.
                string strField = Global.GetSXItem("责任中心", alValues[0].ToString());
                string[] strItems = alValues[1].ToString().Split(',');
                strSqlInto = " select bm zrzx into " + strTempTable + " from " + strZRZX
                    + " where " + strField + " in ('<>'";
                for (int i = 0; i < strItems.GetLength(0); i++)
                    strSqlInto = strSqlInto + ",'" + strItems[i].Replace("'", "''") + "'";
                strSqlInto = strSqlInto + ")  and bm not in ( select sjbm from " + strZRZX + ")";
            }
            Global.ExecuteSQL(strSqlInto);
            // Only the table name is returned; callers select its zrzx column.
            return strTempTable;
        }

        /// <summary>
        /// 从公式中读出下一个运算符或操作数
        /// </summary>
        /// <param name="i"></param>
        /// <param name="vsFormula"></param>
        /// <returns></returns>
        private static string read(ref int i, string vsFormula)
        {
            // One operator character forms a token on its own, and an operand runs until the next
            // operator. For "12+3!" at i 0 the result is "12" with i at 2, then "+" with i at 3.
            string strOperators = "+-*/()$^!";
            string strWord = Convert.ToString(vsFormula[i]);
            if (strOperators.IndexOf(vsFormula[i]) != -1)
            {
                i = i + 1;
                return strWord;
            }

            // The loop reads vsFormula[i] after advancing without a bounds check, so the text must
            // end with an operator; CacuGS appends "!" for that.
            do
            {
                i = i + 1;
                if (strOperators.IndexOf(vsFormula[i]) != -1)
                    return strWord;
                strWord += vsFormula[i];
            } while (i < vsFormula.Length);

            return strWord;
        }

        /// <summary>
        /// 比较运算符的优先级
        /// </summary>
        /// <param name="m_opStr"></param>
        /// <param name="m_foStr"></param>
        /// <returns></returns>
        private static char Precede(string m_opStr, string m_foStr)
        {
            // Rows are indexed by the operator on top of the stack and columns by the incoming
            // one, both in strOperators order. Top "+" with incoming "*" gives '<' (push), top "*"
            // with incoming "+" gives '>' (reduce), and equal operators reduce left to right.
            string strOperators = "$^+-*/()!";
            // '=' pairs "(" with ")" and "!" with "!". The blank cells, for "(" meeting "!" and
            // ")" meeting "(", make CacuGS throw. "$" outranks "^", and both outrank the four
            // arithmetic operators.
            string[] strTable = new string[]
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
            // Only the first character of each argument is looked up.
            int iRow = strOperators.IndexOf(m_opStr[0]);
            int iCol = strOperators.IndexOf(m_foStr[0]);
            return strTable[iRow][iCol];
        }

        /// <summary>
        /// 判断是否为数字
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private static bool IsDigit(string s)
        {
            // Any mix of digits and '.' is accepted, so "1.2.3" and the empty string both return
            // true.
            string strDigits = "0123456789";
            bool blnDigit = true;
            for (int i = 0; i < s.Length; i++)
            {
                if (strDigits.IndexOf(s[i]) == -1 && s[i] != '.')
                {
                    blnDigit = false;
                    break;
                }
            }
            return blnDigit;
        }

        /// <summary>
        /// 取出成对括号中的内容
        /// </summary>
        /// <param name="sorg"></param>
        /// <param name="cb"></param>
        /// <param name="ce"></param>
        /// <returns></returns>
        private static string GetContent(string sorg, string cb, string ce)
        {
            // Returns the text inside the first cb and its matching ce. It returns an empty string
            // when there is no cb, the brackets do not close, or the pair is empty.
            int iBegin = sorg.IndexOf(cb);
            if (iBegin == -1) return "";

            sorg = sorg.Substring(iBegin + cb.Length);
            while (true)
            {
                iBegin = sorg.IndexOf(cb);
                int iEnd = sorg.IndexOf(ce);
                if (iBegin == -1 && iEnd > 0 || iEnd < iBegin)
                {
                    // The masks are turned back into brackets. Any "|" or "=" already in the text
                    // also becomes a bracket.
                    sorg = sorg.Replace("|", cb);
                    sorg = sorg.Replace("=", ce);
                    return sorg.Substring(0, iEnd);
                }
                if (iEnd <= iBegin)
                    break;

                // Each pass masks one nested pair: its cb becomes "|" and its matching ce becomes
                // "=", so the next pass sees the next unmasked brackets. "F(a(b)c)+1" becomes
                // "a|b=c)+1" and returns "a(b)c".
                string strHead = sorg.Substring(0, iBegin + 1);
                sorg = sorg.Substring(iBegin + 1);
                iEnd = sorg.IndexOf(ce);
                string strMiddle = sorg.Substring(0, iEnd + 1);
                string strTail = sorg.Substring(iEnd + 1);
                strHead = strHead.Replace(cb, "|");
                strMiddle = strMiddle.Replace(ce, "=");
                sorg = strHead + strMiddle + strTail;
            }
            return "";
        }

        /// <summary>
        /// 建立存放计算结果的临时表
        /// </summary>
        /// <returns></returns>
        private static string CreateTB_ks()
        {
            // m_random is the same counter CalcuGS_ advances, so each table gets a fresh numeric
            // suffix.
            m_random++;
            string strTable = Global.GetTempTableName() + m_random.ToString();
            string strSql = " create table " + strTable + "(zrzx varchar(50),sj float default 0) ";
            // With g_bzb the table also gets tdatetime and zy, the columns CacuGS groups by when
            // bzb is set.
            if (g_bzb)
                strSql = " create table " + strTable + "(zrzx varchar(50),sj float default 0 ,tdatetime varchar(50),zy varchar(500))";
            Global.ExecuteSQL(strSql);
            return strTable;
        }

        #endregion
    }



}
