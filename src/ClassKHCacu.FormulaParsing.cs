/*
 * Evaluates pieces of assessment formulas with SQL. Each operator turns a formula argument into
 * either a number string or the name of a fresh temporary table with columns xmbm, zrzx, rygh and
 * sj, which CacuGS and the rest of the calculation consume. GetSqlWhere converts the /K, /R and /X
 * segments of a condition into WHERE text backed by temporary code tables, while read, Precede,
 * IsDigit and splitItem tokenize and rank formula operators. State is shared through statics:
 * m_random keeps temp table names distinct, g_bzb switches table layouts and disables the constant
 * fillers, and g_strBH, g_strType, g_strDate and g_formProgress steer the lookups.
 */
using System;
using System.Data.OleDb;

using System.Collections;


namespace VELRETRO
{
    public partial class ClassKHCacu
    {
        #region 考核公式计算
        /// <summary>
        /// Splits by into report source, item code and sub-formula, with leading /B and /X marks
        /// removed. For every center from GetCurZRZXinBH it finds the centers whose sj column names
        /// that center in the K or R data table, evaluates the sub-formula over them, and stores
        /// one '####' row per center in a new xm table, whose name is returned. A six-character
        /// g_strDate drops the date filter; any other length requires an exact datetime match.
        /// </summary>
        private static string operate_LookUpK(string by, bool bks, string kjq)
        {
            string tb = CreateTB_xm();
            string tbK = "tb" + Global.m_strZT + kjq + "_khsj_k";
            string tbR = "tb" + Global.m_strZT + kjq + "_khsj_r";

            string tbzrzx = GetCurZRZXinBH(kjq,g_strBH,g_strType);
            System.Collections.ArrayList alK = new System.Collections.ArrayList();
            string strSql = " select zrzx from " + tbzrzx;
            Global.FillArrayList1(alK, strSql);

            string[] astr = by.Split(';');
            string strngh = astr[0];
            if (strngh.IndexOf("/B") == 0) strngh = strngh.Substring(2);
            string strxmbm = astr[1];
            if (strxmbm.IndexOf("/X") == 0) strxmbm = strxmbm.Substring(2);
            string strgs = astr[2];

            string strsqlwhere;
            if (g_strDate.Length == 6)
                strsqlwhere = " 1=1 ";
            else
                strsqlwhere = " datetime='" + g_strDate + "'";


            for (int i = 0; i < alK.Count; i++)
            {
                string strzrzx = alK[i].ToString();
                if (g_formProgress != null)
                    g_formProgress.ShowText(strzrzx);

                if (bks)
                    strSql =  " select distinct zrzx from " + tbK + " where xmbm='" + strxmbm + "' and sj='" + strzrzx+"' and type='"+g_strType+"' and bgly='"+strngh+"' and "+ strsqlwhere ;
                else
                    strSql = " select distinct zrzx from " + tbR + " where xmbm='" + strxmbm + "' and sj='" + strzrzx +"'and type='"+g_strType+"' and bgly='"+strngh+"' and "+ strsqlwhere ;

                System.Collections.ArrayList alR = new System.Collections.ArrayList();
                Global.FillArrayList1(alR, strSql);
                // A center with no matching rows still gets a row with value 0, so every listed
                // center appears in the result.
                if (alR.Count <= 0)  //无数据，则给0
                {
                    strSql = " insert into " + tb + " values('####','" + strzrzx + "','',0)";
                    Global.ExecuteSQL(strSql);
                }
                else
                {
                    // [B] becomes a /K list of the found centers and [H] becomes the current
                    // center; found centers 01 and 02 give '/KVVVV,01,02'. The whole is then
                    // evaluated as item ####.
                    string strwzxs = "/KVVVV";
                    foreach (string strwzx in alR)
                        strwzxs += "," + strwzx;
                    string strgspart = strgs.Replace("[B]", strwzxs);
                    strgspart = strgspart.Replace("[H]", "/K" + strzrzx);
                    strgspart = "/X####=" + strgspart;

                    strgspart = CacuGS(strgspart, tb, kjq, bks, g_formProgress);
                    // Only a result without 'tb_' is converted by GetCodeFromText and stored;
                    // otherwise this center gets no row.
                    if (strgspart.IndexOf("tb_") == -1) //没出错
                    {
                        strSql = " insert into " + tb + " values('####','" + strzrzx +"','',"+ Global.GetCodeFromText (strgspart) +")";
                        Global.ExecuteSQL(strSql);
                    }
                }

            }  
      
                     
            return tb;
        }
        /// <summary>
        /// Works like operate_LookUpK but only records membership. Candidate centers are the _khdy
        /// codes, filtered by the optional third part through GetSqlWhere. A candidate nothing
        /// refers to gets value 0 under its own code; otherwise each referring center gets one zero
        /// row. No type or date filter is applied.
        /// </summary>
        private static string operate_LookUpKV(string by, bool bks, string kjq)
        {
            //格式 ngh;xmbm;hs

            string tb = CreateTB_xm();
            string tbK = "tb" + Global.m_strZT + kjq + "_khsj_k";
            string tbR = "tb" + Global.m_strZT + kjq + "_khsj_r";

            string[] astr = by.Split(';');
            string strngh = astr[0];
            if (strngh.IndexOf("/B") == 0) strngh = strngh.Substring(2);
            string strxmbm = astr[1];
            if (strxmbm.IndexOf("/X") == 0) strxmbm = strxmbm.Substring(2);
            string strgs;
            if (astr.GetLength (0)==3)
                strgs = GetSqlWhere(astr[2], kjq);
            else
                strgs ="1=1";

            System.Collections.ArrayList alK = new System.Collections.ArrayList();
            // The derived table exposes bm as zrzx, so the zrzx condition from GetSqlWhere applies
            // to it.
            strgs = " select zrzx from (select bm zrzx from tb" + Global.m_strZT + kjq + "_khdy) as a  where " + strgs;
            Global.FillArrayList1(alK, strgs);
            string strsqlwhere = " 1=1";
            for (int i = 0; i < alK.Count; i++)
            {
                string strzrzx = alK[i].ToString();
               
                if (g_formProgress != null)
                    g_formProgress.ShowText(strzrzx);

                if (bks)
                    strgs =  " select distinct zrzx from " + tbK + " where xmbm='" + strxmbm + "' and sj='" + strzrzx + "'   and bgly='" + strngh + "' and " +  strsqlwhere;
                else
                    strgs = " select distinct zrzx from " + tbR + " where xmbm='" + strxmbm + "' and sj='" + strzrzx + "'  and bgly='" + strngh + "' and " +  strsqlwhere;

                System.Collections.ArrayList alR = new System.Collections.ArrayList();
                Global.FillArrayList1(alR, strgs);
                if (alR.Count <= 0)  //无数据，则给0
                {
                    strgs = " insert into " + tb + " values('####','" + strzrzx + "','',0)";
                    Global.ExecuteSQL(strgs);
                }
                else
                {
                    // A referring center found for several listed centers is inserted once per
                    // listed center.
                    foreach (string strwzx in alR)
                    {
                        strgs = " insert into " + tb + " values('####','" + strwzx + "','',0)";
                        Global.ExecuteSQL(strgs);
                    }

                }

            }



            return tb;
        }




       
        //获得当前 bh方案从科室到班组（从高到低）-----中心表
        private static string GetCurZRZXinBH(string kjq, string strBH,string strType)
        {
            // string 类型格式 《责任中心科目ID》 《各层级包含编码》，如 质量服务类，XXXX类
            string str0 = " select hsfl,ywfl,byfl,zcfl from " + Global.str_t_bggl + " where  no='" + strBH + "' and type='"+strType+"'";
            // Of the values GetMultiValue puts into al, only al[0] (the attribute kind) and al[1]
            // (its comma-separated values) are read below.
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            Global.GetMultiValue(str0, al);

            string tbKHDY = Global.str_t_khdy;        //考核、责任中心对应表
            string tbKHRY = Global.str_t_khry;

            //建中心表
            string tbzrzx = Global.GetTempTableName() + "_zrzxin";
            string strSql = "";

            // With no kind or '全部', every leaf center goes into the new table, meaning every bm
            // that never appears as any sjbm.
            if (al[0].ToString() == "" || al[0].ToString()=="全部")
            {
                strSql = " select bm zrzx into " + tbzrzx + " from " + tbKHDY + " where bm not in ( select sjbm from " + tbKHDY + ")";

            }
            else
            {
                string sxname = Global.GetSXItem("责任中心", al[0].ToString());
                string[] strs = al[1].ToString().Split(',');
                // Otherwise, leaf centers are kept when the attribute column named by GetSXItem
                // matches a listed value. The leading '<>' literal lets each value be appended
                // after a comma: values A,B give in ('<>','A','B').
                strSql = " select bm zrzx into " + tbzrzx + " from " + tbKHDY + " where " + sxname + " in ('<>'";
                for (int i = 0; i < strs.GetLength(0); i++)
                    strSql += ",'" + strs[i] + "'";
                strSql += ")  and bm not in ( select sjbm from " + tbKHDY + ")";
            }

            // SELECT INTO creates the table itself, so the returned name must not exist yet.
            Global.ExecuteSQL(strSql);

            return tbzrzx;
        }

        //获取公式字符部分
        private static string read(ref int i, string vsFormula)
        {
            // Returns one operator character and steps i past it, or gathers the run of
            // non-operator characters starting at i and leaves i on the operator that ends it:
            // '12+x!' from i = 0 yields '12' with i = 2. The text must end in an operator, as
            // splitItem's appended '!' ensures; otherwise indexing reaches vsFormula.Length and
            // throws.
            string read = null;
            read = System.Convert.ToString(vsFormula[i]);
            if (vsFormula[i] == '+' || vsFormula[i] == '-' || vsFormula[i] == '*' || vsFormula[i] == '/' || vsFormula[i] == '(' || vsFormula[i] == ')' || vsFormula[i] == '$' || vsFormula[i] == '^'|| vsFormula[i] == '!')
            {
                i = i + 1;
                return read;
            }
            else
            {
                do
                {
                    i = i + 1;
                    if (vsFormula[i] == '+' || vsFormula[i] == '-' || vsFormula[i] == '*' || vsFormula[i] == '/' || vsFormula[i] == '(' || vsFormula[i] == ')' || vsFormula[i] == '$' || vsFormula[i] == '^'|| vsFormula[i] == '!')
                        return read;
                    read = read + vsFormula[i];
                }
                while (i < vsFormula.Length);
                return read;
            }
        }

        //运算符级别判断
        private static char Precede(string m_opStr, string m_foStr)
        {
            string oper = "$^+-*/()!";
            string[] c = {">>>>>><>>",
                                    "<>>>>><>>",
                                    "<<>><<<>>",
                                    "<<>><<<>>",
                                    "<<>>>><>>",
                                    "<<>>>><>>",
                                    "<<<<<<<= ",
                                    ">>>>>> >>",
                                    "<<<<<<< ="};
            // A character outside the nine operators gives index -1, and the array lookup throws.
            return c[oper.IndexOf(m_opStr[0])][oper.IndexOf(m_foStr[0])];


        }

        //判断是否数值
        private static bool IsDigit(string s)
        {
            string digit;
            bool b;
            digit = "0123456789";
            b = true;

            // Returns true when every character is a digit or '.', so '' and '1.2.3' also count as
            // numeric, while signs never do.
            for (int i = 0; i < s.Length; i++)
                if (digit.IndexOf(s[i]) == -1 && s[i] != '.')
                {
                    b = false;
                    break;
                }

            return b;
        }

        //获取带边界符的内容
        private static string GetContent(string sorg, string cb, string ce)
        {
            // Returns the text after the first cb up to its matching ce, skipping nested pairs;
            // returns '' when cb is absent or no match is found.
            int index = sorg.IndexOf(cb);
            if (index == -1)
            {
                return "";
            }
            else
            {
                sorg = sorg.Substring(index + cb.Length);
                while (true)
                {
                    index = sorg.IndexOf(cb);
                    int index1 = sorg.IndexOf(ce);
                    // The next ce comes before any further cb, so it closes the outer pair. The
                    // masks are turned back into cb and ce, including any '|' or '=' already in
                    // the text, and the content up to that ce is returned.
                    if ((index == -1 && index1 > 0) || index1 < index)
                    {
                        sorg = sorg.Replace("|", cb);
                        sorg = sorg.Replace("=", ce);

                        return sorg.Substring(0, index1);
                    }
                    else if (index1 > index)
                    {
                        // A nested cb comes first, so it and the ce after it are masked as '|' and
                        // '=' and the next pass looks past them. For 'f(a(b)c)d' with '(' and ')',
                        // 'a(b)c)d' becomes 'a|b=c)d'; the next pass finds ')' at 5 and returns
                        // 'a(b)c'.
                        string s1 = sorg.Substring(0, index + 1);
                        sorg = sorg.Substring(index + 1);
                        index1 = sorg.IndexOf(ce);
                        string s2 = sorg.Substring(0, index1 + 1);
                        string s3 = sorg.Substring(index1 + 1);
                        s1 = s1.Replace(cb, "|");
                        s2 = s2.Replace(ce, "=");
                        sorg = s1 + s2 + s3;


                    }
                    else
                    {


                        // Neither delimiter remains, so no closing ce exists and '' is returned.
                        break;
                    }
                }
                return "";

            }
        }
        //创建科室临时表
        private static string CreateTB_ks()
        {
            // m_random grows on every call and is appended to the temp name, giving each table its
            // own name.
            m_random++;
            string tb;
            string strsql;
            tb = Global.GetTempTableName() + m_random.ToString();

            strsql = " create table " + tb + "(zrzx varchar(50),sj float default 0) ";
           // In g_bzb mode the table also holds tdatetime and zy, and SetConstSJ and FillConstSJ
           // leave it empty.
           if (g_bzb) strsql = " create table " + tb + "(zrzx varchar(50),sj float default 0 ,tdatetime varchar(50),zy varchar(500))";

            Global.ExecuteSQL(strsql);


            return tb;
        }
        //创建人员临时表
        private static string CreateTB_gr()
        {
            m_random++;
            string tb;
            string strsql;
            tb = Global.GetTempTableName() + m_random.ToString();

            // Person tables carry both zrzx and rygh; FillConstSJ matches on the pair.
            strsql = " create table " + tb + "(zrzx varchar(50),rygh varchar(50),sj float default 0) ";

            if (g_bzb) strsql = " create table " + tb + "(zrzx varchar(50),rygh varchar(50),sj float default 0,tdatetime varchar(50),zy varchar(500)) ";

            Global.ExecuteSQL(strsql);


            return tb;
        }

        private static string CreateTB_xm()
        {
            m_random++;
            string tb;
            string strsql;
            tb = Global.GetTempTableName() + m_random.ToString();

            // The four columns match the positional inserts used by the operators, such as
            // values('####', center, '', value). sj has no default, so every insert must supply
            // it.
            strsql = " create table " + tb + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";

           
            Global.ExecuteSQL(strsql);

            return tb;
        }

        //分离 
        private static void splitItem(string org, System.Collections.ArrayList sa, string split)
        {
            // Collects, without duplicates, every operand token that begins with split, with the
            // prefix removed. '!' is appended so read always stops at an operator before the text
            // ends.
            string oper = "$^+-*/()!";

            int i = 0;
            while (i < org.Length)
            {
                string t = read(ref i, org + "!");
                if (t == "") return;
                // Operator tokens are skipped: org 'Ka+Kb+Ka' with split 'K' yields a and b once
                // each.
                if (oper.IndexOf(t) == -1)
                {
                    if (t.IndexOf(split) == 0)
                    {
                        string s = t.Substring(split.Length);
                        if (!sa.Contains(s)) sa.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// 填充科室与人员表，结果为/K 科室项目或/R《科室代码，人员》项目,因包含表达式所以单独处理。
        /// </summary>
        /// <param name="type">ks 或r </param>
        private static void SetConstSJ( string stb, string type, string sj)
        {
            // In g_bzb mode nothing is inserted.
            if (g_bzb) return;
            string sql;
            // sj goes into the SELECT as SQL text, so it may be a number or an expression. ks
            // gives one row per center of m_strKHDY; otherwise there is one row per zrzx and gh of
            // m_strKHRY.
            if (type == "ks")
                sql = " insert into " + stb + " (zrzx,sj ) select BM , "+sj+" from " + m_strKHDY;
            else
                sql = " insert into " + stb + " (zrzx,rygh,sj ) select  zrzx ,gh, "+sj+" from " + m_strKHRY;
            Global.ExecuteSQL(sql);


        }
        /// <summary>
        /// 补充科室与人员表，结果为/K 科室项目或/R《科室代码，人员》项目,因包含表达式所以单独处理。
        /// </summary>
        /// <param name="type">ks 或r </param>
        private static void FillConstSJ(string stb, string type, string sj)
        {
            if (g_bzb) return;
            string sql;
            // Only rows absent from stb are added, centers matched by bm and persons by center
            // code followed by person code, so existing values are kept.
            if (type == "ks")
                sql = " insert into " + stb + " (zrzx,sj) select BM , "+sj+" from " + m_strKHDY + " where   bm not in (select zrzx from " + stb + ")";
            else
                sql = " insert into " + stb + " (zrzx,rygh,sj ) select zrzx ,gh, "+sj+" from " + m_strKHRY + " where  zrzx+gh not in (select zrzx+rygh from " + stb + ")";
            Global.ExecuteSQL(sql);


        }
        //删除数据
        private static void DeleteSJ(string stb, string type)
        {
            string sql;
            // Both kinds empty the whole table; type does not change the statement.
            if (type == "ks")
                sql = " delete from " + stb;
            else
                sql = " delete from  " + stb;
            Global.ExecuteSQL(sql);
        }
        #endregion 考核公式计算


        #region 数据条件处理

        //公式条件
        public static string GetSqlWhere(string sf, string kjq)
        {
            // The side outputs are discarded; only the combined condition is returned.
            string sqlk = "";
            string sqlr = "";
            string sqlx = "";
            string tbxm = "";
            return GetSqlWhere(sf, kjq, ref sqlk, ref sqlx, ref sqlr, ref tbxm);
        }
        //公式条件
        public static string GetSqlWhere(string sf, string kjq, ref string sqlk, ref string sqlx, ref string sqlr, ref string tbxm)
        {
            // Builds one condition per segment kind and joins them with and; a kind with no
            // segment contributes 1=1. Each kind gathers its codes in its own temp table, and its
            // condition tests membership in that table. An /L part whose value is empty, or whose
            // GetSubSql clause is just '(1=1', ends the call with 1=2, which matches no row.
            string tbK = "tb" + Global.m_strZT + kjq + "_JXKHZB";
            string tbKHDY = "tb" + Global.m_strZT + kjq + "_khdy";
            string strsql;
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            Global.GetFormulaPart(sf, "/K", "/", al);
            if (al.Count <= 0) sqlk = " 1=1 ";
            else
            {
                string tbks = Global.GetTempTableName() + "_ks";
                strsql = " create table " + tbks + " ( zrzx varchar(50))";
                Global.ExecuteSQL(strsql);
                for (int i = 0; i < al.Count; i++)
                {
                    string scb = al[i].ToString().Trim();
                    // Backslash forms of /L and /V are accepted and turned into the slash forms.
                    scb = scb.Replace("\\L", "/L");
                    scb = scb.Replace("\\V", "/V");

                    bool b = false;
                    // A '^' anywhere flags the part, and its first character is dropped. Listed
                    // codes then count alone instead of being expanded through GetSubZRZX.
                    if (scb.IndexOf("^") != -1)
                    {
                        b = true;
                        scb = scb.Substring(1);
                    }

                    // An empty /K part resets the set to every center of _khdy.
                    if (scb == "")
                    {
                        strsql = " delete from " + tbks;
                        Global.ExecuteSQL(strsql);
                        strsql = " insert into " + tbks + " select bm from " + tbKHDY;
                        Global.ExecuteSQL(strsql);
                    }
                    else if (scb.IndexOf("/L") != -1)
                    {
                        string snodename = "", snodevalue = "";
                        Global.GetLV(scb, ref snodename, ref snodevalue);
                        if (snodevalue == "")
                        {
                            return "1=2";
                        }
                        else
                        {
                            string ss = Global.GetSubSql("责任中心", snodename, snodevalue, "");
                            if (ss.Trim() == "(1=1")
                            {
                                return "1=2";
                            }
                            else
                            {
                                ss = " select bm from " + tbKHDY + " where " + ss;
                                // Deleting before inserting keeps each center once when several
                                // parts name it.
                                strsql = " delete from " + tbks + " where zrzx in (" + ss + ") ";
                                Global.ExecuteSQL(strsql);
                                strsql = " insert into " + tbks + " " + ss + " ";
                                Global.ExecuteSQL(strsql);
                            }
                        }
                    }
                    else if (scb.IndexOf("tb_") != -1)
                    {
                        //临时表
                        tbks = scb;

                    }
                    else
                    {
                        string[] ass = scb.Split(',');
                        for (int k = 0; k < ass.GetLength(0); k++)
                        {
                            scb = ass[k].Trim();

                            if (scb == "")
                            {
                                continue;
                            }
                            else if (b)  //包含“^”则等同非，指定科室
                            {

                                // Each code may also carry its own leading '^', which is stripped.
                                if (scb [0]=='^')
                                scb = scb.Substring(1);

                                strsql = " delete from " + tbks + " where zrzx ='" + scb +"'";
                                Global.ExecuteSQL(strsql);

                                strsql = " insert into " + tbks + " values('" + scb + "')";
                                Global.ExecuteSQL(strsql);
                            }
                            else//包含自己及下属,父斜杠，责任中心
                            {
                                // Every zrzx of the table GetSubZRZX returns for this code is
                                // added to the set.
                                string tbsub = Global.GetSubZRZX(scb, tbKHDY);
                                System.Collections.ArrayList alR = new System.Collections.ArrayList();
                                Global.FillArrayList1(alR, " select zrzx from " + tbsub);
                                foreach (string strwzx in alR)
                                {
                                    strsql = " delete from " + tbks + " where zrzx ='" + strwzx + "'";
                                    Global.ExecuteSQL(strsql);

                                    strsql = " insert into " + tbks + " values('" + strwzx + "')";
                                    Global.ExecuteSQL(strsql);
                                }
                               
                            }
                        }
                    }
                }
                // sqlk tests the table last assigned to tbks. A part naming a 'tb_' table makes
                // that table the set, so it needs a zrzx column, and later parts write into it.
                sqlk = " zrzx in ( select zrzx from " + tbks + ") ";
            }

            //人员条件
            Global.GetFormulaPart(sf, "/R", "/", al);
            if (al.Count <= 0) sqlr = " 1=1 ";
            else
            {
                string tbry = Global.GetTempTableName() + "_ry";
                strsql = " create table " + tbry + " ( zrzx varchar(50),rygh varchar(50))";
                Global.ExecuteSQL(strsql);
                for (int i = 0; i < al.Count; i++)
                {
                    string scb = al[i].ToString().Trim();
                    // An empty /R part resets the set to every person row of Global.str_t_khry.
                    if (scb == "")
                    {
                        strsql = " delete from " + tbry;
                        Global.ExecuteSQL(strsql);
                        strsql = " insert into " + tbry + " select zrzx,gh from " + Global.str_t_khry;
                        Global.ExecuteSQL(strsql);
                    }
                    else if (scb.IndexOf("/L") != -1)
                    {
                        string snodename = "", snodevalue = "";
                        Global.GetLV(scb, ref snodename, ref snodevalue);
                        if (snodevalue == "")
                        {
                            return "1=2";
                        }
                        else
                        {
                            string ss = Global.GetSubSql("责任个人", snodename, snodevalue, "");
                            if (ss.Trim() == "(1=1")
                            {
                                return "1=2";
                            }
                            else
                            {
                                // Pairs are compared as zrzx + ' ' + rygh; the space keeps
                                // '1'+'23' apart from '12'+'3'.
                                strsql = " delete from " + tbry + " where zrzx+' '+rygh in (select zrzx+' '+gh from " + Global.str_t_khry + " where " + ss + " )";
                                Global.ExecuteSQL(strsql);
                                strsql = " insert into " + tbry + " select zrzx,gh from " + Global.str_t_khry + " where " + ss;
                                Global.ExecuteSQL(strsql);
                            }
                        }
                    }
                    else
                    {
                        string[] ass = scb.Split(',');
                        for (int k = 0; k < ass.GetLength(0); k++)
                        {
                            scb = ass[k].Trim();
                            if (scb == "")
                            {
                                continue;
                            }
                            else
                            {
                                // A bare person code brings in every center row of that code from
                                // Global.str_t_khry.
                                strsql = " delete from " + tbry + " where gh ='" + scb + "'";
                                Global.ExecuteSQL(strsql);
                                strsql = " insert into " + tbry + " select zrzx,gh from " + Global.str_t_khry + " where gh='" + scb + "'";
                                Global.ExecuteSQL(strsql);
                            }
                        }
                    }
                }
                sqlr = " zrzx+' '+rygh in ( select zrzx+' '+rygh from " + tbry + ") ";
            }


            //创建项目表，此时不注意先后循序，以便在公式注销中间结果保存后，再引用这些结果
            tbxm = Global.GetTempTableName() + "_xm";
         
            Global.GetFormulaPart(sf, "/X", "/", al);
            if (al.Count <= 0) sqlx = " 1=1 ";
            else
            {
                strsql = " create table " + tbxm + " ( xmbm varchar(50))";
                Global.ExecuteSQL(strsql);

                for (int i = 0; i < al.Count; i++)
                {
                    string scb = al[i].ToString().Trim();
                    if (scb.IndexOf("/L") != -1)
                    {
                        string snodename = "", snodevalue = "";
                        Global.GetLV(scb, ref snodename, ref snodevalue);
                        if (snodevalue == "")
                        {
                            return "1=2";
                        }
                        else
                        {
                            string ss = Global.GetSubSql("考核项目", snodename, snodevalue, "");
                            if (ss.Trim() == "(1=1")
                            {
                                return "1=2";
                            }
                            else
                            {
                                // /L item groups are resolved against the period's _JXKHZB table.
                                ss = " select bm from " + tbK + " where " + ss;
                                strsql = " delete from " + tbxm + " where xmbm in (" + ss + ") ";
                                Global.ExecuteSQL(strsql);
                                strsql = " insert into " + tbxm + " " + ss + " ";
                                Global.ExecuteSQL(strsql);
                            }
                        }
                    }
                    else
                    {
                        string[] ass = scb.Split(',');
                        for (int k = 0; k < ass.GetLength(0); k++)
                        {
                            scb = ass[k].Trim();
                            if (scb == "")
                            {
                                continue;
                            }
                            else
                            {
                                // Plain item codes are inserted as given, without checking them
                                // against any table.
                                strsql = " delete from " + tbxm + " where xmbm ='" + scb + "'";
                                Global.ExecuteSQL(strsql);
                                strsql = " insert into " + tbxm + " values('" + scb + "')";
                                Global.ExecuteSQL(strsql);
                            }
                        }
                    }
                }

                sqlx = " xmbm in ( select xmbm from " + tbxm + ") ";
            }
           

            // A condition with only /K parts gives ' zrzx in ( select zrzx from ks-table)  and
            // 1=1  and  1=1 '.
            return sqlk + " and " + sqlr + " and " + sqlx;


        }
        #endregion 公式条件

        #region /*均值*/
       //操作分离后的公式部分
        private static string operate_Averagef(string by, bool ks, string kjq)
        {
            //格式 by:中心;条件

            string strwhere;
            string strtbname;
            // by is either a table name alone or 'table;condition'. The condition goes through
            // GetSqlWhere, so the table needs the columns that condition mentions.
            if (by.IndexOf(";") == -1)
            {
                strwhere = "";
                strtbname = by; ;
            }
            else
            {
                strtbname = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strwhere = " where " + GetSqlWhere(by, kjq);
            }
            string strsql;
                strsql = " select avg(sj) from " + strtbname + " " + strwhere;
            // The average is returned as text, ready to be placed back into the formula.
            return Global.GetSingValueDouble(strsql).ToString();
        }
        #endregion  /*均值*/

        #region /*累计*/

        //操作分离后的公式部分
        private static string operate_Countf(string by, bool ks, string kjq)
        {
            //格式 by:中心;条件

            string strwhere;
            string strtbname;
            if (by.IndexOf(";") == -1)
            {
                strwhere = "";
                strtbname = by; ;
            }
            else
            {
                strtbname = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strwhere = " where " + GetSqlWhere(by, kjq);
            }
            string strsql;
                // Totals sj over the matching rows, using the same table;condition split as
                // operate_Averagef.
                strsql = " select sum(sj) from " + strtbname + " " + strwhere;
            return Global.GetSingValueDouble(strsql).ToString();
        }

        private static string operate_Countv(string by, bool ks, string kjq)
        {
            //格式 by:中心;条件,中心不作条件,写语法需要

            string tb = CreateTB_xm();
            string strwhere;
            string strtbname;
            if (by.IndexOf(";") == -1)
            {
                strwhere = "";
                strtbname = by; ;
            }
            else
            {
                strtbname = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strwhere = " where " + GetSqlWhere(by, kjq);
            }
            string strsql;
                // Fills a new xm table with the number of matching rows per zrzx of the given
                // table, stored under item 'count' with a single space as rygh.
                strsql = " insert into " + tb + " select  'count',zrzx, ' ',count(*) from " + strtbname + " " + strwhere + " group by zrzx ";
                Global.ExecuteSQL(strsql);

            return tb;
        }

        //操作分离后的公式部分
        private static string operate_Sumf(string by, bool ks, string kjq)
        {
            //格式 by:中心;条件

            string strwhere;
            string strtbname;
            if (by.IndexOf(";") == -1)
            {
                strwhere = "";
                strtbname = by; ;
            }
            else
            {
                strtbname = by.Substring(0, by.IndexOf(";"));
                by = by.Substring(1 + by.IndexOf(";"));
                strwhere = " where " + GetSqlWhere(by, kjq);
            }

            // Here the part before ';' is a formula, not a table. CacuGS evaluates it as item ####
            // into a fresh xm table, and that returned table is then totalled under the condition.
            strtbname = "/X####=" + strtbname;
            string tb = CreateTB_xm();
            tb = CacuGS(strtbname, tb, kjq, ks, null);

            string strsql;
            strsql = " select sum(sj) from " + tb + " " + strwhere;
            return Global.GetSingValueDouble(strsql).ToString();
        }

        #endregion 累计

        #region /*时间相关*/
        //操作分离后的公式部分
        private static string operate_E(string by, bool ks, string kjq)
        {
          

            //格式 /??[]=m1,m2;gscb
            string strsql;
            string sf;
            string cb = "";
            string sj = "";
            string t1 = "", t2 = "", t;

            // GetGSDate fills the period bounds t1 and t2 from by and g_strDate. Only t2 chooses
            // the monthly _khsj_Y table and the datetime prefix that rows must match.
            Global.GetGSDate(by, kjq, ref t1, ref t2, g_strDate);

            System.DateTime time1 = Global.s2t(t1);
            System.DateTime time2 = Global.s2t(t2);
            // A four-character t2 is read as that year's last day, so the December table is used,
            // while the LIKE prefix still matches the whole year.
            if (t2.Length == 4)
                time2 = Global.s2t(t2 + "1231");

            string stableKJQ = time2.ToString("yyyyMM");

                t = "tb" + Global.m_strZT + stableKJQ + "_khsj_Y";

            string[] astr = by.Split(';');
            // Fewer than two parts leave sj empty, so '' is returned.
            if (astr.GetLength(0) >= 2)  //带gscb,与公式参数相加
            {
                sf = astr[0];
                // The first part names the report source; /B is added when missing so
                // GetFormulaPart can extract it as ls.
                if (sf.IndexOf("/B") == -1)
                    sf = "/B" + sf;
                System.Collections.ArrayList al = new System.Collections.ArrayList();
                Global.GetFormulaPart(sf, "/B", "/", al);
                string ls = Global.o2s(al[0]);
                if (astr.GetLength(0) == 2)
                {
                    // With two parts, the second is the cell address whose value is returned.
                    cb = astr[1];
                        strsql = " select sj from " + t + " where bgly='" + ls + "' and datetime like '" + t2+ "%' and cell='" + cb + "'";
                    sj = Global.GetSingValue(strsql);

                }
                else if (astr.GetLength(0) == 3)
                {
                    // With three parts, the second is a comma list of 'prefix:value' tests. Each
                    // test finds cells starting with the prefix whose trimmed value equals value
                    // and strips the prefix to leave the rest of the address, and the results are
                    // intersected. For 'A:x,B:y', where A matches A3 and A7 and B matches B7, {7}
                    // remains. Items without exactly one ':' are ignored.
                    sf = Global.o2s(astr[1]);
                    System.Collections.ArrayList aal = new System.Collections.ArrayList();
                    bool bFirst = true;
                    string[] aas = sf.Split(',');
                    for (int j = 0; j < aas.GetLength(0); j++)
                    {
                        string ss = aas[j];
                        string[] aass = ss.Split(':');
                        if (aass.GetLength(0) == 2)
                        {
                            string c1 = aass[0].Trim();
                            string v1 = aass[1].Trim();
                                strsql = " select cell from " + t + " where bgly='" + ls + "' and datetime like '" + t2 + "%' and cell like '" + c1 + "%' and ltrim(rtrim(sj))='" + v1 + "' ";
                            System.Collections.ArrayList alCell = new System.Collections.ArrayList();
                            Global.FillArrayList1(alCell, strsql);
                            if (bFirst)
                            {
                                bFirst = false;
                                for (int i = 0; i < alCell.Count; i++)
                                {
                                    string ss0 = Global.o2s(alCell[i]);
                                    ss0 = ss0.Replace(c1, "");
                                    aal.Add(ss0);
                                }
                            }
                            else
                            {
                                System.Collections.ArrayList aal1 = new System.Collections.ArrayList();
                                for (int i = 0; i < alCell.Count; i++)
                                {
                                    string ss0 = Global.o2s(alCell[i]);
                                    ss0 = ss0.Replace(c1, "");
                                    if (aal.Contains(ss0))
                                        aal1.Add(ss0);
                                }
                                aal.Clear();
                                for (int i = 0; i < aal1.Count; i++)
                                    aal.Add(aal1[i]);
                            }

                        }
                    }
                    // If no address passes every test, '' is returned; otherwise the first
                    // remaining one is used as ls2.
                    if (aal.Count <= 0)
                        return "";
                    string ls2 = Global.o2s(aal[0]);
                    sf = Global.o2s(astr[2]);
                    string[] aas2 = sf.Split(':');
                    // The third part 'suffix:value' finds one cell ending with the suffix and
                    // holding value. GetANPart splits that cell into c and n, and c followed by
                    // ls2 names the cell read; if no cell is found, '' is returned.
                    if (aas2.GetLength(0) == 2)
                    {
                        string c2 = aas2[0].Trim();
                        string v2 = aas2[1].Trim();
                            strsql = " select cell from " + t + " where bgly='" + ls + "' and datetime like '" + t2+ "%' and cell like '%" + c2 + "' and ltrim(rtrim(sj))='" + v2 + "' ";
                        string cell2 = Global.GetSingValue(strsql);
                        if (cell2 == "")
                            return "";
                        string c = "";
                        string n = "";

                        Global.GetANPart(ref c,ref n, cell2);
                        cb = c + ls2;
                    }
                    strsql = " select sj from " + t + " where bgly='" + ls + "' and datetime like '" + t2 + "%' and cell='" + cb + "'";
                    sj = Global.GetSingValue(strsql);

                }

            }

            return sj;

        }
        #endregion 时间相关

     

    }


}
