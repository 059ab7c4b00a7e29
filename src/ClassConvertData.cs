/*
 * Runs a scripted data conversion between a configured source database and a configured target
 * database. GetDBConfigure reads both sides' connection settings from the profile into static
 * fields. SetSQLParam then copies one side's settings, or a row from tbServers, into Global's
 * shared connection state, so each statement runs against whichever side was set last.
 * Exec_Formula walks a list of script lines. For each line it substitutes a loop parameter and
 * date tokens, then treats the line as a Set array definition, a foreach block that recurses over
 * an array kept in htArray, a COPY from one side to the other, or plain SQL with an optional
 * {server} prefix. A "$" in a statement switches it to the opposite side, and progress and errors
 * are reported through FormProgressNew.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Microsoft.Office.Interop.Owc11;

namespace VELRETRO
{
    public class ClassConvertData
    {
        /// <summary>
        /// Source ("from") settings filled by GetDBConfigure; SetSQLParam(true) copies them into
        /// Global.
        /// </summary>
        static public string m_strUsr_from;
        static public string m_strpass_from;
        static public string m_strServer_from;
        static public string m_strDb_from;
        static public int m_iDbType_from;
        /// <summary>
        /// Target ("to") settings; SetSQLParam(false) copies them into Global, and that call is
        /// also the default used before a tbServers lookup.
        /// </summary>
        static public string m_strUsr_to;
        static public string m_strpass_to;
        static public string m_strServer_to;
        static public string m_strDb_to;
        static public int m_iDbType_to;

        /// <summary>
        /// 返回数据库信息,全局数据
        /// </summary>
        /// <returns>-1目标数据库未配置;-2源数据库未配置</returns>
        static public int GetDBConfigure()
        {
            // Keys are the section name prefixed to a field label under the profile section
            // "数据库登录", e.g. "目标服务器地址". The defaults are server ".", user "sa", an empty password
            // and database, and type Global.SQLSVR.
            string strSection = "目标";
            m_strServer_to = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "服务器地址", "."));
            m_strUsr_to = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "数据库用户", "sa"));
            m_strpass_to = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "数据库密码", ""));
            m_strDb_to = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "数据库", ""));
            m_iDbType_to = Global.O2I(Global.GetProfileValue("数据库登录", strSection + "数据库类型", Global.SQLSVR));

            strSection = "源";
            m_strServer_from = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "服务器地址", "."));
            m_strUsr_from = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "数据库用户", "sa"));
            m_strpass_from = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "数据库密码", ""));
            m_strDb_from = Global.o2s(Global.GetProfileValue("数据库登录", strSection + "数据库", ""));
            m_iDbType_from = Global.O2I(Global.GetProfileValue("数据库登录", strSection + "数据库类型", Global.SQLSVR));

            // The target is checked before the source, so when both database names are empty the
            // result is -1, not -2. Only the database name is validated; an empty server or
            // password still yields 0.
            if (m_strDb_to == "")
                return -1;
            if (m_strDb_from == "")
                return -2;

            return 0;
        }
        /// <summary>
        /// 获取数据库连接串
        /// </summary>
        /// <param name="m_strType">"目标"或"源"</param>
        /// <returns>连接串</returns>
        static public string GetDBConnstr(string m_strType)
        {
            // Any argument other than "目标" selects the source settings. A type code matching none
            // of the three providers leaves conn as "", which is returned.
            string conn = "";
            if (m_strType == "目标")
            {
                // For SQL Server the server address and catalog are separate parts. For Oracle and
                // Sybase ASE the database name is used as Data Source and the server address is
                // not used at all.
                if (m_iDbType_to == Global.SQLSVR)
                {
                    conn = "Provider=SQLOLEDB;Data Source=" + m_strServer_to + ";Initial Catalog=" +
                                             m_strDb_to + ";User ID=" + m_strUsr_to + ";Password=" + m_strpass_to;
                }
                else if (m_iDbType_to == Global.ORACLE)
                {
                    conn = "Provider=OraOLEDB.Oracle.1;Data Source=" + m_strDb_to + ";Password=" +
                                m_strpass_to + ";User ID=" + m_strUsr_to;
                }
                else if (m_iDbType_to == Global.SYBASEASE)
                {
                    conn = "Provider=Sybase.ASEOLEDBProvider;Data Source=" + m_strDb_to +
                                "; Password=" + m_strpass_to + ";User ID=" + m_strUsr_to;
                }
            }
            else
            {
                if (m_iDbType_from == Global.SQLSVR)
                {
                    conn = "Provider=SQLOLEDB;Data Source=" + m_strServer_from + ";Initial Catalog=" +
                                            m_strDb_from + ";User ID=" + m_strUsr_from + ";Password=" + m_strpass_from;
                }
                else if (m_iDbType_from == Global.ORACLE)
                {
                    conn = "Provider=OraOLEDB.Oracle.1;Data Source=" + m_strDb_from + ";Password=" +
                                 m_strpass_from + ";User ID=" + m_strUsr_from;
                }
                else if (m_iDbType_from == Global.SYBASEASE)
                {
                    conn = "Provider=Sybase.ASEOLEDBProvider;Data Source=" + m_strDb_from +
                                 "; Password=" + m_strpass_from + ";User ID=" + m_strUsr_from;
                }
            }
            return conn;
        }
        /// <summary>
        /// 设置全局变量的数据库连接参数
        /// </summary>
        /// <param name="bfrom">连接源或者目标数据库</param>
        static public void SetSQLParam(bool bfrom)
        {
            // After the chosen side's fields are copied, Global.GetConnString is called so that
            // later statements executed through Global use the chosen side.
            if (bfrom)
            {
                Global.m_iDBType = m_iDbType_from;
                Global.m_strServer = m_strServer_from;
                // For Oracle and Sybase ASE the database name takes the place of the server,
                // matching how GetDBConnstr uses it as Data Source.
                if (Global.m_iDBType == Global.ORACLE || Global.m_iDBType == Global.SYBASEASE)
                    Global.m_strServer = m_strDb_from;
                Global.m_strUser = m_strUsr_from;
                Global.m_strPWD = m_strpass_from;
                Global.m_strDataBase = m_strDb_from;
                Global.GetConnString();
            }
            else
            {
                Global.m_iDBType = m_iDbType_to;
                Global.m_strServer = m_strServer_to;
                if (Global.m_iDBType == Global.ORACLE || Global.m_iDBType == Global.SYBASEASE)
                    Global.m_strServer = m_strDb_to;
                Global.m_strUser = m_strUsr_to;
                Global.m_strPWD = m_strpass_to;
                Global.m_strDataBase = m_strDb_to;
                Global.GetConnString();
            }
        }
        /// <summary>
        /// 转换服务器编号svrno为对应的参数设置全局变量
        /// </summary>
        static public bool SetSQLParam(string svrno)
        {
            // The target settings are applied first, so Global holds them when ConnectDB runs; if
            // no row matches, they stay in place and false is returned.
            SetSQLParam(false); //给一个缺省的值
            string sql =
                " select svrno,svrtype,address,svrname,usrname,usrpass,portno from tbServers where svrno = ?";
            System.Data.OleDb.OleDbConnection conn = Global.ConnectDB();
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(sql, conn);
            // The positional "?" parameter receives svrno, and a null svrno is sent as an empty
            // string.
            cmd.Parameters.AddWithValue("svrno", svrno ?? "");
            System.Data.OleDb.OleDbDataReader sqlread = cmd.ExecuteReader();
            bool b = false;
            try
            {
                if (sqlread.Read())
                {
                    // Column 1 (svrtype) is matched by exact text. An unrecognised type leaves
                    // m_iDBType at the target value set by the default call above.
                    string strtype = Global.GetRecorderString(sqlread, 1);
                    if (strtype == "MS SqlServer")
                        Global.m_iDBType = Global.SQLSVR;
                    else if (strtype == "Oracle")
                        Global.m_iDBType = Global.ORACLE;
                    else if (strtype == "Sybase ASE")
                        Global.m_iDBType = Global.SYBASEASE;
                    // Columns are used by index: address (2) is the server, svrname (3) replaces
                    // the server for Oracle/Sybase and is always the database name, usrname (4) is
                    // the user, and usrpass (5) is the password.
                    Global.m_strServer = Global.GetRecorderString(sqlread, 2);
                    if (Global.m_iDBType == Global.ORACLE || Global.m_iDBType == Global.SYBASEASE)
                        Global.m_strServer = Global.GetRecorderString(sqlread, 3);
                    Global.m_strDataBase = Global.GetRecorderString(sqlread, 3);
                    Global.m_strUser = Global.GetRecorderString(sqlread, 4);
                    Global.m_strPWD = Global.GetRecorderString(sqlread, 5);
                    Global.GetConnString();
                    b = true;
                }
            }
            catch { }
            // Reached whether or not reading threw, because the catch above swallows every
            // exception. In that case b stays false.
            sqlread.Close();
            conn.Close();
            return b;
        }
        /// <summary>
        /// A statement may begin with "{svrno}" to run on a server from tbServers. For example "{3}
        /// delete from t" gives svrno "3" and sql " delete from t". If the lookup fails, the bfrom
        /// side is used instead. The prefix is recognised only when "{" is the first character and
        /// a "}" follows.
        /// </summary>
        static public bool ExecuteSql_pro(string sql, bool bfrom)
        {
            sql = sql.Trim();
            //取服务器参数
            if (sql.IndexOf("{") == 0 && sql.IndexOf("}") > 0)
            {
                string svrno = sql.Substring(1, sql.IndexOf("}") - 1).Trim();
                sql = sql.Substring(sql.IndexOf("}") + 1);
                if (!SetSQLParam(svrno))
                    SetSQLParam(bfrom);
            }
            else
                SetSQLParam(bfrom);
            // Runs on whichever side Global was last set to by the branch above.
            return Global.ExecuteSQL_noerr(sql);
        }
        /// <summary>
        /// Same as ExecuteSql_pro but with no "{svrno}" prefix handling; it always runs on the
        /// bfrom side.
        /// </summary>
        static public bool ExecuteSQL_noerr(string sql, bool bfrom)
        {
            SetSQLParam(bfrom);
            return Global.ExecuteSQL_noerr(sql);
        }
        /// <summary>
        /// 替换日期变量
        /// </summary>
        static public string _TranslateSql_Date(string sql, string type, string date, string strzt)
        {
            //替换类型变量
            if (type.IndexOf("/D") != -1)
                sql = sql.Replace(type, "/D"); //日
            else if (type.IndexOf("/M") != -1)
                sql = sql.Replace(type, "/DM"); //月
            else if (type.IndexOf("/Y") != -1)
                sql = sql.Replace(type, "/DY"); //年

            // The token has already been normalised by its letter: one containing "/D" becomes
            // "/D", "/M" becomes "/DM", and "/Y" becomes "/DY", so "/MT" turns into "/DM". The
            // whole string then passes through both Global routines, with this call's date given
            // as both bounds to GetGSDate_Replace.
            sql = Global.ReplaceDataFomula(sql);	// 替换日期公式
            sql = Global.GetGSDate_Replace(sql, date, date);	// 替换季度日期
            return sql;
        }
        static public string TranslateSql_Date(string sql, string datefrom, string dateto, string datecur, string strzt)
        {
            // The nine calls run in a fixed order: from, to, then current, first for day tokens,
            // then month, then year. Each call runs Global's routines over the whole string, so
            // anything replaced on an earlier call is no longer there for later calls with other
            // dates.
            sql = _TranslateSql_Date(sql, "/DF", datefrom, strzt);
            sql = _TranslateSql_Date(sql, "/DT", dateto, strzt);
            sql = _TranslateSql_Date(sql, "/DD", datecur, strzt);

            sql = _TranslateSql_Date(sql, "/MF", datefrom, strzt);
            sql = _TranslateSql_Date(sql, "/MT", dateto, strzt);
            sql = _TranslateSql_Date(sql, "/MM", datecur, strzt);

            sql = _TranslateSql_Date(sql, "/YF", datefrom, strzt);
            sql = _TranslateSql_Date(sql, "/YT", dateto, strzt);
            sql = _TranslateSql_Date(sql, "/YY", datecur, strzt);
            // Applied only after all date processing, so "a^1@2" becomes "a+1-2" without these
            // characters passing through the date routines.
            sql = sql.Replace("^", "+");
            sql = sql.Replace("@", "-");
            return sql;
        }
        /// <summary>
        /// 静态变量
        /// </summary>
        static public Hashtable htArray = new Hashtable();
        /// <summary>
        /// 赋值
        /// </summary>
        static public bool TranslateSql_Set(string sql, FormProgressNew formProgress)
        {
            // Handles "Set(name;values)", which must start with "Set" exactly (case-sensitive).
            // For example "Set(A; x,y)" gives arrayname "A" and " x,y" for FillArrayList1, with
            // the result stored in htArray["A"]. Once the syntax is recognised it returns true
            // even if filling fails, so the caller does not run the line as SQL.
            sql = sql.Trim();
            if (sql.IndexOf("Set") == 0)
            {
                // 判断格式是否合法
                ArrayList tx = new ArrayList();
                // GetFormulaPart serves only as a format check here. When it finds no part, the
                // line is not a Set.
                Global.GetFormulaPart(sql, "Set", ")", tx);
                if (tx.Count <= 0)
                    return false;
                sql = sql.Substring(sql.IndexOf("Set") + "Set".Length).Trim();
                if (sql == "")
                    return false;
                // Only one leading "(" and one trailing ")" are stripped.
                if (sql[0] == '(')
                    sql = sql.Substring(1);
                if (sql[sql.Length - 1] == ')')
                    sql = sql.Substring(0, sql.Length - 1);
                if (sql == "")
                    return false;
                if (sql.IndexOf(";") == -1)
                    return false;
                // The name is the text before the first ";", and everything after it, including
                // further semicolons, is the value list.
                string arrayname = sql.Substring(0, sql.IndexOf(";")).Trim();
                sql = sql.Substring(sql.IndexOf(";") + 1);

                ArrayList tz = new ArrayList();
                // htArray is static and shared by every call and recursion level. A later Set with
                // the same name replaces the list, while a failed fill leaves any previous list in
                // place.
                if (!Global.FillArrayList1(tz, sql))
                {
                    formProgress.ShowText("★★★★错误：" + Global.m_strLastErr);
                }
                else
                    htArray[arrayname] = tz;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Parses exactly like the overload above, but the value text first has variables replaced
        /// by ClassKHCacu.RepalceVar_always using htVar.
        /// </summary>
        public static bool TranslateSql_Set(string sql, FormProgressNew formProgress, Hashtable htVar)
        {
            sql = sql.Trim();
            if (sql.IndexOf("Set") == 0)
            {
                // 判断格式是否合法
                ArrayList tx = new ArrayList();
                Global.GetFormulaPart(sql, "Set", ")", tx);
                if (tx.Count <= 0)
                    return false;
                sql = sql.Substring(sql.IndexOf("Set") + "Set".Length).Trim();
                if (sql == "")
                    return false;
                if (sql[0] == '(')
                    sql = sql.Substring(1);
                if (sql[sql.Length - 1] == ')')
                    sql = sql.Substring(0, sql.Length - 1);
                if (sql == "")
                    return false;
                if (sql.IndexOf(";") == -1)
                    return false;
                string arrayname = sql.Substring(0, sql.IndexOf(";")).Trim();
                sql = sql.Substring(sql.IndexOf(";") + 1);

                sql = VELRETRO.ClassKHCacu.RepalceVar_always(sql, htVar);
                ArrayList tz = new ArrayList();
                if (!Global.FillArrayList1(tz, sql))
                {
                    formProgress.ShowText("★★★★错误：" + Global.m_strLastErr);
                }
                else
                    htArray[arrayname] = tz;
                return true;
            }
            else
                return false;
        }
        static public bool TranslateSql_Foreach(string sql, ref string param,
            ref string sarray)
        {
            // Unlike Set, "foreach" may appear anywhere in the line. The first part returned by
            // GetFormulaPart is parsed with one leading "(" removed. For a part "(x in A", param
            // is "x" and sarray is "A".
            sql = sql.Trim();
            if (sql.IndexOf("foreach") != -1)
            {
                // 判断格式是否合法
                ArrayList tx = new ArrayList();
                Global.GetFormulaPart(sql, "foreach", ")", tx);
                if (tx.Count <= 0)
                    return false;
                sql = Global.o2s(tx[0]).Trim();
                if (sql == "")
                    return false;
                if (sql[0] == '(')
                    sql = sql.Substring(1);
                if (sql == "")
                    return false;
                // Only " in " and " IN " with single spaces are accepted; a mixed-case form such
                // as " In " makes the line not a foreach.
                sql = sql.Replace(" IN ", " in ");
                if (sql.IndexOf(" in ") == -1)
                    return false;
                param = sql.Substring(0, sql.IndexOf(" in ")).Trim();
                sarray = sql.Substring(sql.IndexOf(" in ") + " in ".Length);
                return true;
            }
            else
                return false;
        }
        static public string TranslateSql_ParamValue(string sql, string name, string val)
        {
            // Each occurrence of name becomes val unless it is immediately followed by an ASCII
            // letter or digit, so a longer identifier sharing the prefix is kept. Kept occurrences
            // are parked as "!!!!" so the loop does not find them again, then restored at the end.
            // For example, name "@p", val "5" and "@p+@p1" give "5+@p1".
            string temp = "!!!!";
            while (sql.IndexOf(name) != -1)
            {
                int i = sql.IndexOf(name);
                string x = sql.Substring(i + name.Length);
                if (x != "" && ((x[0] >= '0' && x[0] <= '9') || (x[0] >= 'a' && x[0] <= 'z') || (x[0] >= 'A' && x[0] <= 'Z')))
                    sql = sql.Substring(0, i) + temp + sql.Substring(i + name.Length);
                else
                    sql = sql.Substring(0, i) + val + sql.Substring(i + name.Length);
            }
            sql = sql.Replace(temp, name);
            return sql;
        }
        static public bool Exec_COPY(bool bfrom, string sql, FormProgressNew formProgress)
        {
            sql = sql.Trim();
            if (sql.IndexOf("COPY") != -1)
            {
                // Expects "COPY(source;destination)". "COPY" may appear anywhere, the character
                // after it (the "(") is dropped, and the rest is split at the first ";".
                sql = sql.Substring(sql.IndexOf("COPY") + "COPY".Length).Trim();
                sql = sql.Substring(1).Trim();
                int i = sql.IndexOf(";");
                if (i == -1)
                    return false;
                string from = sql.Substring(0, i).Trim();
                // When the source contains "[", only the text inside the brackets is used, as
                // "[select a from t]" gives "select a from t"; the destination gets the same
                // treatment.
                if (from.IndexOf("[") != -1)
                {
                    from = from.Substring(from.IndexOf("[") + 1);
                    if (from.IndexOf("]") != -1)
                        from = from.Substring(0, from.IndexOf("]"));
                }
                string to = sql.Substring(i + 1).Trim();
                // Drops the last character, the closing ")", before the bracket handling.
                to = to.Substring(0, to.Length - 1);

                if (to.IndexOf("[") != -1)
                {
                    to = to.Substring(to.IndexOf("[") + 1);
                    if (to.IndexOf("]") != -1)
                        to = to.Substring(0, to.IndexOf("]"));
                }
                // Each part defaults to the bfrom side. A "$" in a part switches that part to the
                // opposite side, and every "$" is removed from it.
                bool bFrom = bfrom;
                if (from.IndexOf("$") != -1)
                {
                    bFrom = !bfrom;
                    from = from.Replace("$", "");
                }
                bool bTo = bfrom;
                if (to.IndexOf("$") != -1)
                {
                    bTo = !bfrom;
                    to = to.Replace("$", "");
                }
                SetSQLParam(bFrom);
                System.Data.OleDb.OleDbConnection conn = null;
                System.Data.OleDb.OleDbDataReader rs = null;
                formProgress.ShowText("***" + from);
                try
                {
                    // The reader is opened with the source side's settings. Switching Global to
                    // the destination side afterwards sends each ExecuteSQL there, and Global is
                    // left on that side when the method returns.
                    Global.GetReaders(from, ref conn, ref rs);
                    SetSQLParam(bTo);

                    if (rs == null)
                    {
                        formProgress.ShowText("★★★★错误：" + Global.m_strLastErr);
                        // A missing reader is reported, yet true is returned, so Exec_Formula
                        // treats the line as handled and moves on.
                        return true;
                    }
                    while (rs.Read())
                    {
                        sql = to;
                        // Placeholder "?j" is replaced by column j with single quotes removed. The
                        // loop runs from the highest index down so that, with 11 columns, "?10" is
                        // substituted before "?1" could consume its prefix.
                        for (int j = rs.FieldCount - 1; j >= 0; j--)
                        {
                            string val = Global.o2s(rs.GetValue(j));
                            if (val.IndexOf("'") != -1)
                                val = val.Replace("'", "");
                            string par = "?" + j.ToString();
                            sql = sql.Replace(par, val);
                        }
                        // Copying stops at the first row whose statement returns -1, and false is
                        // returned. No transaction is used here, so earlier rows are not undone by
                        // this method.
                        if (-1 == Global.ExecuteSQL(sql))
                        {
                            formProgress.ShowText("★★★★错误：" + Global.m_strLastErr);
                            rs.Close();
                            conn.Close();
                            return false;
                        }
                    }
                    rs.Close();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    formProgress.ShowText("★★★★错误：" + ex.Message);
                    if (rs != null)
                        rs.Close();
                    if (conn != null)
                        conn.Close();
                    return false;
                }
                return true;
            }
            else
                return false;
        }
        static public void Exec_Formula(bool bfrom, ArrayList sasql, string datefrom, string dateto, string datecur,
            string strzt, string paramname, string paramvalue, FormProgressNew formProgress)
        {
            // Sets the default side once. Later steps may switch Global to another side, and
            // nothing here switches it back.
            SetSQLParam(bfrom);
            string sql;
            ArrayList tx = new ArrayList();
            // Inside a foreach body the loop parameter is substituted into every line before
            // anything else, and again after date translation. At top level each line is only
            // echoed with its translated form.
            if (paramname != null && paramname != "")
            {
                foreach (object obj in sasql)
                {
                    string str = (string)obj;
                    sql = ClassConvertData.TranslateSql_ParamValue(str, paramname, paramvalue);
                    tx.Add(sql);
                }
            }
            else
            {
                foreach (object obj in sasql)
                {
                    string str = (string)obj;
                    tx.Add(str);
                }
            }
            for (int i = 0; i < tx.Count; i++)
            {
                string str = Global.o2s(tx[i]);
                sql = ClassConvertData.TranslateSql_Date(str, datefrom, dateto, datecur, strzt);
                if (paramname != null && paramname != "")
                    sql = ClassConvertData.TranslateSql_ParamValue(sql, paramname, paramvalue);
                else
                    formProgress.ShowText("处理指令：" + str + "-->" + sql);
                // Each line is tried in a fixed order: as Set, then foreach, then COPY, then plain
                // SQL.
                if (ClassConvertData.TranslateSql_Set(sql, formProgress))
                {
                }
                else
                {
                    string param = null, sarray = null;
                    int ii;
                    if (ClassConvertData.TranslateSql_Foreach(sql, ref param, ref sarray))
                    {
                        // Collects the block that follows from "{" to its matching "}", with ii
                        // counting nesting; the outer braces are dropped and inner ones kept. For
                        // lines foreach, "{", a, "{", b, "}", "}", c, ty is [a, "{", b, "}"]. i
                        // stops on the last "}", so the outer loop continues with c.
                        i++;
                        ArrayList ty = new ArrayList();
                        for (ii = 0; i < tx.Count; i++)
                        {
                            if (Global.o2s(tx[i]).Trim() == "{")
                            {
                                ii++;
                                if (ii == 1)
                                {
                                    continue;
                                }
                            }
                            if (Global.o2s(tx[i]).Trim() == "}")
                            {
                                ii--;
                                if (ii == 0)
                                {
                                    break;
                                }
                            }
                            ty.Add(tx[i]);
                        }
                        // The array is found by name in the static htArray, and the body runs
                        // recursively once per element with param bound to it, using the same side
                        // and dates. An unknown name is reported and the body is skipped.
                        ArrayList tmp = (ArrayList)ClassConvertData.htArray[sarray];
                        if (tmp == null)
                            formProgress.ShowText(sarray + "找不到对象名");
                        else
                        {
                            foreach (string data2 in tmp)
                            {
                                ClassConvertData.Exec_Formula(bfrom, ty, datefrom, dateto, datecur, strzt, param, data2, formProgress);
                            }
                        }
                    }
                    else if (!ClassConvertData.Exec_COPY(bfrom, sql, formProgress))
                    {
                        // Plain SQL: a "$" anywhere switches the statement to the opposite side,
                        // and every "$" in it, including any inside literals, is removed.
                        bool b_curserver = bfrom;
                        if (sql.IndexOf("$") != -1)
                        {
                            b_curserver = !bfrom;
                            sql = sql.Replace("$", "");
                        }
                        if (!ClassConvertData.ExecuteSql_pro(sql, b_curserver))
                        {
                            // The first failing statement ends this list only. Exec_Formula
                            // returns nothing, so an enclosing foreach carries on with its next
                            // element.
                            formProgress.ShowText("★★★★错误：" + Global.m_strLastErr);
                            break;
                        }
                    }
                }
            }
        }
    }
}
