/*
 * Builds and takes apart database connection strings for the application's main database and for a
 * separate HIS database, and holds the small string helpers used to parse rule formulas into SQL
 * conditions. For the main database, GetConnStringFromReg reads profile settings (or, for one
 * program name, a registry value) into the shared static server, database, user and password
 * fields and then sets m_iDBType and strConnString; GetConnString rebuilds strConnString from
 * those same fields. For HIS, GetHisConnStrFromReg and GetConnStrElement look first in the
 * tbyyjbxx_zt row for the current m_strZT, then in the registry, while one program name uses the
 * local profile settings gathered by GetLoginInfo instead. The formula helpers normalise
 * full-width symbols, cut out the text after tags such as /K, /R, /X and /L/V, and GetSubSql turns
 * a label and a comma-separated value list into a WHERE fragment.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Management;
using DevExpress.XtraGrid.Columns;
using Microsoft.Office.Interop;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Utils;

namespace VELRETRO
{
    /// <summary>
    /// 全局变量
    /// </summary>
    public partial class Global
    {
        /// <summary>
        /// 修改全角的符号将其改为半角的符号
        /// </summary>
        /// <param name="s"></param>
        public static void ReplaceQJ(ref string s)
        {
            // The string is replaced in place through ref, so the caller's variable ends up with
            // ASCII punctuation that the splitting helpers below search for.
            s = s.Replace("，", ",");
            s = s.Replace("；", ";");
            s = s.Replace("【", "[");
            s = s.Replace("】", "]");
            s = s.Replace("＝", "=");
            s = s.Replace("（", "(");
            s = s.Replace("）", ")");
            s = s.Replace("＋", "+");
            s = s.Replace("－", "-");
            // The multiplication and division signs become * and /, the operator characters that
            // GetFormulaPart stops at after a /V value.
            s = s.Replace("×", "*");
            s = s.Replace("÷", "/");
        }

        /// <summary>
        /// 将s以split里面的任一个符号拆分为两段
        /// </summary>
        /// <param name="s"></param>
        /// <param name="sa"></param>
        /// <param name="sb"></param>
        /// <param name="split"></param>
        public static void SplitTwoPart(string s, ref string sa, ref string sb, string split)
        {
            // Stops at the first character of s that occurs anywhere in split. sa gets the text
            // before it and sb the rest, starting with that separator; for example s "a+b" with
            // split "+-" gives sa "a" and sb "+b". When no separator occurs, sa and sb keep
            // whatever the caller passed in.
            for (int i = 0; i < s.Length; i++)
            {
                if (split.IndexOf(s[i])!=-1)
                {
                    sa = s.Substring(0, i);
                    sb = s.Substring(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Splits on split as a whole string rather than on its characters, trims each piece and
        /// drops empty ones, so " a ;; b " split on ";" gives "a" and "b". split must be non-empty,
        /// since an empty string is found at index 0 on every pass.
        /// </summary>
        public static ArrayList SplitString(string s, string split)
        {
            ArrayList al = new ArrayList();
            s=s.Trim();
            while (s.IndexOf(split) != -1)
            {
                string str = s.Substring(0, s.IndexOf(split)).Trim();
                if (str.Length > 0) al.Add(str);

                s = s.Substring(s.IndexOf(split) + split.Length);
                s = s.Trim();
            }
            if (s.Length > 0) al.Add(s);
            return al;
        }

        /// <summary>
        /// 取出/K,/R,/X,/Z后面跟着的公式部分
        /// </summary>
        public static void GetFormulaPart(string formula, string type, string split, ArrayList sa)
        {
            // sa is cleared first and then gets exactly one entry when type occurs in formula, or
            // stays empty when it does not.
            sa.Clear();
            if (formula.IndexOf(type) == -1) return;

            // Only the first occurrence of type is used, and everything after the tag is kept for
            // now.
            string s = formula.Substring(formula.IndexOf(type) + type.Length);
            // The whole split string is tried as a separator first. Otherwise each character of
            // split is tried in its own order, and the text is cut at the first of those
            // characters that occurs, which need not be the earliest position in the text.
            if (s.IndexOf(split) != -1)
                s = s.Substring(0, s.IndexOf(split));
            else
            {
                for (int i = 0; i < split.Length; i++)
                {
                    if (s.IndexOf(split[i]) != -1)
                    {
                        s = s.Substring(0, s.IndexOf(split[i]));
                        break;
                    }
                }
            }
            s = s.Trim();

            // With split containing "/", a tag followed directly by /L leaves an empty part, so
            // the /L.../V text is rebuilt here: formula "/K/La/V5+3" gives "/La/V" and then "5",
            // stopping at "+", so the result is "/La/V5".
            if (s == "" && (type == "/K" || type == "/R" || type == "/X"))
            {
                if (formula.IndexOf(type + "/L") != -1)
                {
                    string str = formula.Substring(formula.IndexOf(type) + type.Length);
                    // Without a /V after the tag the part stays empty.
                    if (str.IndexOf("/V") == -1) s = "";
                    else
                    {
                        s = str.Substring(0,str.IndexOf("/V")+2);
                        str = str.Substring(str.IndexOf("/V") + 2);
                        string split1="+-*/";
                        for (int i = 0; i < str.Length; i++)
                        {
                            if (split1.IndexOf(str[i]) != -1)
                            {
                                break;
                            }
                            s += str[i];
                        }
                    }
                }
            }             

            // An empty string is still added, so a caller sees one entry even when the tag has no
            // content.
            sa.Add(s);
        }

        /// <summary>
        /// Position of the "/H" item list tag in a rule, skipping the "/HL" source tag, or -1.
        /// </summary>
        public static int IndexOfHList(string rule)
        {
            // Each "/H" followed by 'L' is skipped and the search resumes two characters later;
            // for example "/HL1/H2" gives 4, and a rule with only "/HL" gives -1.
            int p = rule.IndexOf("/H");
            while (p != -1 && p + 2 < rule.Length && rule[p + 2] == 'L') p = rule.IndexOf("/H", p + 2);
            return p;
        }

        /// <summary>
        /// True when the rule's /X part (up to ";") is exactly code, so code "1" does not take the rules of "10".
        /// </summary>
        public static bool IsRuleFor(string rule, string code)
        {
            // With no /X in the rule, sa stays empty and the result is false. Because the part is
            // cut at the first ";", "/X10;" yields "10", which fails the exact comparison with
            // "1".
            ArrayList sa = new ArrayList();
            GetFormulaPart(rule, "/X", ";", sa);
            return sa.Count == 1 && sa[0].ToString().Trim() == code;
        }

         /// <summary>
        /// 取出类型s中的/L和/V后面的内容
        /// </summary>
        /// <param name="s"></param>
        /// <param name="l"></param>
        public static void GetLV(string s,ref string l,ref string v)
        {
            // l takes everything after the first "/L". When s also holds "/V", v gets the text
            // after that "/V" and l is cut just before it, so "/Labc/V12" gives l "abc" and v
            // "12". Without "/L", both keep their incoming values.
            if (s.IndexOf("/L") != -1)
            {
                l = s.Substring(s.IndexOf("/L") + 2);
                if (s.IndexOf("/V") == -1) return;
                v = l.Substring(l.IndexOf("/V") + 2);
                l = l.Substring(0, l.IndexOf("/V"));
             }
        }

        /// <summary>
        /// 得到某一属性的名称
        /// </summary>
        /// <returns></returns>
        public static string GetSXMC(string dxlx,string sxlx,string dm)
        {
            // The three key values go through EscapeSqlValue before being quoted, while the table
            // name from str_t_sxdy is joined in as is.
            string s = "select mc from "+str_t_sxdy+" where dxlx='" + EscapeSqlValue(dxlx) + "' and sxlx='" + EscapeSqlValue(sxlx) + "' and dm='" + EscapeSqlValue(dm) + "'";
            s = GetSingValue(s);
            if (s == "") s = dm;  //如果不存在，就用代码代替名称。以前是代码加名称，感觉最好只有名称的好。这样因为有一些set的动作造成了多代码和多名称的现状。
            return s;
        }

        /// <summary>
        /// 得到比较公式的sql子句
        /// </summary>
        /// <param name="l"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static string GetSubSql(string type,string l, string v,string not)
        {
            // This opening text is returned unchanged for any type and label that no branch below
            // handles.
            string s = "(1=1 ";  //增加一个验证正确的判据
            l = l.Trim();
            v=v.Trim();
            // Values are separated by commas and each one is trimmed where it is used. The not
            // argument is placed directly before "in", so the caller passes either the NOT keyword
            // or an empty string.
            string[] s2 = v.Split(',');
            string s3;
            switch(type)
            {
                case "责任中心":
                    if (l == "成本分配方式")
                    {
                        // Each recognised label maps to a code on jjcbzx and unknown labels add
                        // nothing. The leading '' keeps the IN list valid, so a value list with no
                        // recognised label gives "jjcbzx in ('')", which matches no real code.
                        s = "  jjcbzx "+not+" in (";
                        s3 = "''";
                        for (int i = 0; i < s2.GetLength(0); i++)
                        {
                            if (s2[i].Trim() == "直接效益中心") s3 += ",'0'";
                            else if (s2[i].Trim() == "间接效益中心") s3 += ",'2'";
                            else if (s2[i].Trim() == "间接成本中心") s3 += ",'1'";
                        }
                        s = s + s3 + ")";
                    }
                    // Same column and codes as the branch above, but chosen by a different set of
                    // labels. The checks are separate ifs, and since each compares l with a
                    // different label, at most one of them runs.
                    if (l == "收益模式")
                    {
                        s = "  jjcbzx "+not+" in (";
                        s3 = "''";
                        for (int i = 0; i < s2.GetLength(0); i++)
                        {
                            if (s2[i].Trim() == "收益中心") s3 += ",'0'";
                            else if (s2[i].Trim() == "半收益中心") s3 += ",'2'";
                            else if (s2[i].Trim() == "成本中心") s3 += ",'1'";
                        }
                        s = s + s3 + ")";
                    }
                    if (l == "业务分类")
                    {
                        // Here the values are used literally on mzsx rather than translated into
                        // codes.
                        s = "  mzsx "+not+" in (''";
                        for (int i = 0; i < s2.GetLength(0); i++)
                            s = s + ",'" + EscapeSqlValue(s2[i].Trim()) + "'";
                        s = s + ")";
                    }
                    if (l == "成本分类" || l == "会计分类" || l == "行政分类" || l=="医学分类")
                    {
                        // The column comes from GetSXItem. Each value adds both its name looked up
                        // by GetSXMC and the raw value, so rows storing either form match; a value
                        // "01" whose name is "A" adds ",'A','01'".
                        s = "  "+GetSXItem(type, l)+" "+not+" in (''";
                        for (int i = 0; i < s2.GetLength(0); i++)
                            s = s + ",'" + EscapeSqlValue(GetSXMC(type, l, s2[i].Trim())) + "','" + EscapeSqlValue(s2[i].Trim()) + "'";
                        s = s + ")";
                    }                                        
                    break;

                case "支出项目":
                    if (l == "费用要素" || l == "变动性态" || l == "分配方式" ||
                        l == "控制性态" || l == "统计分类" || l=="资本化属性" || l=="考核分类")
                    {
                        // This label is rewritten before the column and name lookups, so it uses
                        // the other label's column and names.
                        if (l == "费用要素") l = "统计分类";

                        s = "  " + GetSXItem(type, l) + " "+not+" in (''";
                        for (int i = 0; i < s2.GetLength(0); i++)
                            s = s + ",'" + EscapeSqlValue(GetSXMC(type, l, s2[i].Trim())) + "','" + EscapeSqlValue(s2[i].Trim()) + "'";
                        s = s + ")";
                    }
                    else if (l == "核算分类")
                    {
                        // The leading 1<>1 lets every term start with "or". An empty value list
                        // therefore matches nothing, and each term is a substring LIKE on hsfl.
                        // A negated condition puts its not before the whole group, as the IN
                        // lists above do, so it excludes every listed value.
                        s = " " + not + " ( 1<>1  ";

                        for (int i = 0; i < s2.GetLength(0); i++)
                            s = s + " or hsfl like '%" + EscapeSqlValue(s2[i].Trim()) + "%'";

                        s = s + ")";
                    }
                    break;

                case "收入项目":
                    // Same construction as the expense branch: column from GetSXItem, with each
                    // value adding its looked-up name and the raw value.
                    if (l == "管理分类" || l == "控制性态" || l == "统计分类" || l == "业务分类" || l=="医学分类")
                    {
                        s = "  " + GetSXItem(type, l) + " "+not+" in (''";
                        for (int i = 0; i < s2.GetLength(0); i++)
                            s = s + ",'" + EscapeSqlValue(GetSXMC(type, l, s2[i].Trim())) + "','" + EscapeSqlValue(s2[i].Trim()) + "'";
                        s = s + ")";
                    }
                    else if (l == "核算分类")
                    {
                        // Built the same way as the LIKE group in the expense branch, with the
                        // same empty-list and negation behaviour.
                        s = " " + not + " ( 1<>1  ";
                        for (int i = 0; i < s2.GetLength(0); i++)
                            s = s + " or hsfl like '%" + EscapeSqlValue(s2[i].Trim()) + "%'";
                        s = s + ")";
                    }
                    break;

            }

            // Callers receive a bare fragment, ready to be joined into a larger WHERE clause.
            return s;

        }

        /// <summary>
        /// 得到HIS连接字符串 
        /// </summary>
        /// <param name="sa"></param>
        private static void GetLoginInfo(ArrayList sa)
        {
            // Appends eleven entries in a fixed order: index 0 is the database type, indexes 1–5
            // are server, database, login mode, user and password for one database, and indexes
            // 6–10 are the same five for HIS. The list should be empty on entry, because readers
            // index it by these positions.
            int type = O2I(GetProfileValue("数据库登录_QS", "数据库类型", (object)0));
            sa.Add(type);
            sa.Add(GetProfileValue("数据库登录_QS", "服务器_CBHS", ""));
            sa.Add(GetProfileValue("数据库登录_QS", "数据库_CBHS", ""));
            sa.Add(GetProfileValue("数据库登录_QS", "登录方式_CBHS", "0"));
            sa.Add(GetProfileValue("数据库登录_QS", "用户名_CBHS", ""));
            sa.Add(GetProfileValue("数据库登录_QS", "口令_CBHS", ""));

            sa.Add(GetProfileValue("数据库登录_QS", "服务器_HIS", ""));
            sa.Add(GetProfileValue("数据库登录_QS", "数据库_HIS", ""));
            sa.Add(GetProfileValue("数据库登录_QS", "登录方式_HIS", "0"));
            sa.Add(GetProfileValue("数据库登录_QS", "用户名_HIS", ""));
            sa.Add(GetProfileValue("数据库登录_QS", "口令_HIS", ""));

         }

        
        //访问HIS本地的数据库，在数据采集模块中使用
        public static string GetHISConnStr_local()
        {
            // Only the type at index 0 and the HIS entries at indexes 6–10 are used here.
            ArrayList sa = new ArrayList();
            VELRETRO.Global.GetLoginInfo(sa);
            int type = O2I(sa[0]);

            string s="";
            // With no HIS server configured, the result is an empty string whatever the type.
            if (o2s(sa[6]).Trim() == "") return s;

            if (type == SQLSVR)
            {
                // Login mode "0" gives Windows integrated security. Any other mode uses the stored
                // user name and password.
                if (o2s(sa[8]) == "0")
                {
                    s = "Provider=SQLOLEDB.1;Data Source=" + o2s(sa[6]) + ";Initial Catalog=" + o2s(sa[7]) + ";Integrated Security=SSPI";
                }
                else
                {
                    s = "Provider=SQLOLEDB.1;Data Source=" + o2s(sa[6]) + ";Initial Catalog=" + o2s(sa[7]) +
                    ";User ID=" + o2s(sa[9]) + ";Password=" + o2s(sa[10]);
                }
            }
            else if (type == ORACLE)
            {
                // The Oracle form names no catalog, because the data source alone picks the
                // database. Any type other than the two handled here returns "".
                s = "Provider=OraOLEDB.Oracle.1;Data Source=" + o2s(sa[6]) + ";Password=" + o2s(sa[10]) +
                    ";User ID=" + o2s(sa[9]);
            }           
            return s;
        }


        /// <summary>
        /// 得到HIS连接字符串  
        /// 优先从tbyyjbxx_zt中选择his连接字符串，其次从注册表XGGetHisData 里取得
        /// </summary>
        public static string GetHisConnStrFromReg()
        {
            // One program name bypasses the account-set table and the registry and builds the
            // string from the local profile settings.
            if (m_strPrograme == "医院HIS数据采集")
            {
                return GetHISConnStr_local();
            }
            else
            {
                // The HIS string stored for the current account set m_strZT takes priority over
                // the registry value.
                String strHis = VELRETRO.Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + EscapeSqlValue(VELRETRO.Global.m_strZT) + "' and mc = 'HIS服务器'");
                if (strHis == "")
                {
                    // CreateSubKey opens the key and creates it when it is missing, so this read
                    // never fails because the path is absent; an absent value gives "".
                    Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Talretix\XGGetHisData\StoreConnectionString");
                    strHis = (string)hklm.GetValue("HisConnStr", "");
                    hklm.Close();
                }

                String strHisUp = strHis.ToUpper();
                // Only a value without a provider keyword is rewritten into an SQLOLEDB string. A
                // value that already names a provider, or no value, is returned unchanged.
                if (strHis != "" && strHisUp.IndexOf("PROVIDER") == -1)
                {
                    // The value is parsed by position and needs at least four ";" fields. The
                    // fixed prefixes of 7, 9, 4 and 4 characters are dropped, so
                    // "Server=h;Database=d;Uid=u;Pwd=p" becomes "Provider=SQLOLEDB.1;Data
                    // Source=h;Initial Catalog=d;User ID=u;Password=p".
                    string[] temp = strHis.Split(';');
                    string s = temp[0].Substring(7);
                    string db = temp[1].Substring(9);
                    string user = temp[2].Substring(4);
                    string pwd = temp[3].Substring(4);
                    strHis = "Provider=SQLOLEDB.1;Data Source=" + s + ";Initial Catalog=" + db + ";User ID=" + user + ";Password=" + pwd;
                }
                return strHis;
            }
        }

        //访问数据库（设计中使用） 
        public static string GetConnString_ODBC()
        {
            // The SQL Server ODBC form is the default for every type and is replaced only for
            // Oracle, whose form carries no database name.
            string s = "ODBC;Driver=SQL Server;Server=" + m_strServer + ";Uid=" + m_strUser + ";Pwd=" + m_strPWD + ";database=" + m_strDataBase;

            if (m_iDBType == ORACLE)
                s = "ODBC;Driver=Microsoft ODBC for Oracle; Server=" + m_strServer + ";Uid=" + m_strUser + ";Pwd=" + m_strPWD;

            return s;
        }

        /// <summary>
        /// 得到连接数据库字符串 
        /// </summary>
	public static void GetConnString()
        {
            // Reads the shared static fields and writes strConnString. Unlike
            // GetConnStringFromReg, it always uses user name and password, and for a type not
            // listed here strConnString keeps its previous value.
            if (m_iDBType == SQLSVR)
                            strConnString = "Provider=SQLOLEDB.1;Data Source=" + m_strServer + ";Initial Catalog=" + m_strDataBase + ";User ID=" + m_strUser + ";Password=" + m_strPWD;
            else if (m_iDBType == ORACLE)
                strConnString = "Provider=OraOLEDB.Oracle.1;Data Source=" + m_strServer + ";Password=" + m_strPWD + ";User ID=" + m_strUser;
            else if (m_iDBType == SYBASEASE)
                strConnString = "Provider=Sybase.ASEOLEDBProvider;Data Source=" + m_strServer + ";Password=" + m_strPWD + ";User ID=" + m_strUser;
        }

        /// <summary>
        /// The parameters share the static fields' names and hide them inside this method, so only
        /// the type still comes from m_iDBType. An unlisted type returns "".
        /// </summary>
        public static string GetConnString(string m_strServer, string m_strDataBase, string m_strUser, string m_strPWD)
        {
            string p_strConnString = "";
            if (m_iDBType == SQLSVR)
                p_strConnString = "Provider=SQLOLEDB.1;Data Source=" + m_strServer + ";Initial Catalog=" + m_strDataBase + ";User ID=" + m_strUser + ";Password=" + m_strPWD;
            else if (m_iDBType == ORACLE)
                p_strConnString = "Provider=OraOLEDB.Oracle.1;Data Source=" + m_strServer + ";Password=" + m_strPWD + ";User ID=" + m_strUser;
            else if (m_iDBType == SYBASEASE)
                p_strConnString = "Provider=Sybase.ASEOLEDBProvider;Data Source=" + m_strServer + ";Password=" + m_strPWD + ";User ID=" + m_strUser;
            return p_strConnString;
        }

        /// <summary>
        /// 得到连接数据库字符串 
        /// </summary>
	public static void GetConnStringFromReg()
        {
            string s = "";
            // A default of -1 marks that no database type is stored in the profile.
            int type = O2I(GetProfileValue("数据库登录", "数据库类型", (object)(-1)));

            // For this program name with no stored type, the connection comes from a registry
            // value parsed by position like the HIS value. type is set to 0 whether or not that
            // value exists, and when it is absent s stays "".
            if (type == -1 && m_strPrograme == "凯唱")
            {
                Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Ixrotor\StoreConnectionString");

                string p_strConnString = (string)hklm.GetValue("ConnectionString");
                if (p_strConnString != null)
                {
                    string[] temp = p_strConnString.Split(';');
                    m_strServer = temp[0].Substring(7);
                    m_strDataBase = temp[1].Substring(9);
                    m_strUser = temp[2].Substring(4);
                    m_strPWD = temp[3].Substring(4);

                    s = "Provider=SQLOLEDB.1;Data Source=" + m_strServer + ";Initial Catalog=" + m_strDataBase + ";User ID=" + m_strUser + ";Password=" + m_strPWD;
                }
                type = 0;
                hklm.Close();
            }
            else
            {
                // Each profile read falls back to the current static value, so a missing key
                // leaves that field unchanged while the field is still reassigned.
                string p_strConnString = o2s(GetProfileValue("数据库登录", "服务器", m_strServer));
                m_strServer = p_strConnString;

                p_strConnString = o2s(GetProfileValue("数据库登录", "数据库", m_strDataBase));
                m_strDataBase = p_strConnString;

                p_strConnString = o2s(GetProfileValue("数据库登录", "用户名", m_strUser));
                m_strUser = p_strConnString;

                p_strConnString = o2s(GetProfileValue("数据库登录", "口令", m_strPWD));
                m_strPWD = p_strConnString;

                if (type == SQLSVR)
                {
                    // The login mode defaults to m_strLogType. "0" means Windows integrated
                    // security, and the user name and password are then left out of the string.
                    p_strConnString = o2s(GetProfileValue("数据库登录", "登录方式", m_strLogType));
                    if (p_strConnString == "0")
                    {
                        s = "Provider=SQLOLEDB.1;Data Source=" + m_strServer + ";Initial Catalog=" + m_strDataBase + ";Integrated Security=SSPI";
                    }
                    else
                    {
                        s = "Provider=SQLOLEDB.1;Data Source=" + m_strServer + ";Initial Catalog=" + m_strDataBase + ";User ID=" + m_strUser + ";Password=" + m_strPWD;
                    }
                }
                else if (type == ORACLE)
                {
                    s = "Provider=OraOLEDB.Oracle.1;Data Source=" + m_strServer + ";Password=" + m_strPWD + ";User ID=" + m_strUser;
                }
            }

            // Both shared fields are always overwritten, so a type handled by neither branch
            // leaves strConnString empty.
            m_iDBType = type;
            strConnString = s;               
        }

            

            #region  获取连接字符串的指定字段    == ==  == ==  == ==  == ==  == ==  == ==  == ==  == ==  == ==  == ==  == ==  == ==  == ==    
            /// <summary>
            /// 获取连接字符串的指定字段的函数。
            /// </summary>
            /// <param name="s"></param>
            /// <param name="sp"></param>
            /// <returns></returns>
            private static String GetConnStrElement_GetSubString(String s, String sp)
            {
                // The key is matched without regard to case, but the value is cut from the
                // original string, so its case is kept. "Data Source=Srv;Initial Catalog=Db"
                // searched for "initial catalog" gives "Db".
                sp = sp.ToUpper();
                String sUp = s.ToUpper();
                int idx = sUp.IndexOf(sp);
                if (idx >= 0)
                {
                    s = s.Substring(idx + sp.Length);
                    // The value runs from the first "=" after the key to the next ";" or the end.
                    // A missing key, or no "=" after it, gives "".
                    if (s.IndexOf("=") != -1)
                    {
                        s = s.Substring(s.IndexOf("=") + 1);
                        if (s.IndexOf(";") != -1)
                            s = s.Substring(0, s.IndexOf(";"));
                    }
                    else
                        s = "";
                }
                else
                    s = "";
                return s;
            }


            public static String GetConnStrElement_(String s, String element)
            {
                // Fields are found by key name, so their order in the string does not matter. The
                // recognised codes are "ser", "db", "user" and "pwd"; any other code shows a
                // message box and returns null.
                switch(element)
                {
                    case "ser":
                        s = GetConnStrElement_GetSubString(s, "DATA SOURCE");
                        // A data source of "." is returned as this computer's name instead.
                        if(s=="." ) s = System.Windows.Forms.SystemInformation.ComputerName;  //当为本机时表示为“.”字符，应返回本机名
                        return s;
                    case "db":
                        return GetConnStrElement_GetSubString(s, "Initial Catalog");
                    case "user":
                        return GetConnStrElement_GetSubString(s, "User ID");
                    case "pwd":
                        return GetConnStrElement_GetSubString(s, "Password");
                    default:
                        System.Windows.Forms.MessageBox.Show("GetConnStrElement()函数形参不匹配");
                        return null;
                }
            }

            public static string GetConnStrElement(string type, string element)
            {
                // Unlike GetConnStrElement_, this path reads fields by position and not by key
                // name.
                string[] strConnStr = new string[4];

                String s;
                // "local" reads the ConnectionString registry value. Any other type follows the
                // HIS order used by GetHisConnStrFromReg: first the account-set table, then the
                // HisConnStr registry value.
                if (type == "local")
                {
                    Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Talretix\XGGetHisData\StoreConnectionString");
                    s = (string)hklm.GetValue("ConnectionString");
                    hklm.Close();

                    // The local form falls back to the current main connection string when the
                    // registry holds none. That string starts with its provider, so its fields are
                    // found by name.
                    if (s == null) return GetConnStrElement_(strConnString, element);
                }
                else
                {
                    s = VELRETRO.Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + EscapeSqlValue(VELRETRO.Global.m_strZT) + "' and mc = 'HIS服务器'");
                    if (s == "")
                    {
                        Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Talretix\XGGetHisData\StoreConnectionString");
                        s = (string)hklm.GetValue("HisConnStr");
                        hklm.Close();
                        // With no HIS setting at all, every field is empty.
                        if (s == null) return "";
                    }
                }

                // The first four ";" fields are taken as server, database, user and password in
                // that order, each value being the text after its first "=". The string must
                // therefore hold at least four fields, each containing "=".
                string[] temp = s.Split(';');
                strConnStr[0] = temp[0].Split('=')[1];
                strConnStr[1] = temp[1].Split('=')[1];
                strConnStr[2] = temp[2].Split('=')[1];
                strConnStr[3] = temp[3].Split('=')[1];

                // Takes the same element codes as GetConnStrElement_, and an unknown code likewise
                // shows a message and returns null.
                switch (element)
                {
                    case "ser":
                        return strConnStr[0]; 
                    case "db":
                        return strConnStr[1];
                    case "user":
                        return strConnStr[2];
                    case "pwd":
                        return strConnStr[3];
                    default:
                        System.Windows.Forms.MessageBox.Show("GetConnStrElement()函数形参不匹配");
                        return null;
                }
            }           
		#endregion == == == == == == == == == == == == == == == == == == == == == == == == == == == == == == == == == == ==            		
     }
}
