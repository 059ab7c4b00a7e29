using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Office.Interop.Owc11;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.Data.OleDb;

namespace VELRETRO
{

    public partial class Global
    {
       
        public static void CalcuDataTotal(string type, string strDate, string zt, FormProgressNew progress)
        {
            progress.LoadData("正在计算数据....");
            progress.ShowText("计算" + type + "数据....");
            string strXMTable;
            if (type == "收入")
                strXMTable = " select dm from " + str_t_sr_xm + " where hsfl like '%会计核算收入%'";
            else
                strXMTable = " select dm from " + str_t_zc_xm +" where hsfl like '%会计核算支出%'";
            string str;
            double dSum;
            double dSum1;
            double dSum2;

            str = " select sum(sj) from tb" + zt + strDate + "_hisdata_k where type='" + type
                + "' and datetime like '" + strDate + "%' and xmbm in ("+strXMTable+")";
            dSum = GetSingValueDouble(str);

            str = " select sum(sj) from tb" + zt + strDate + "_hisdata_r where type='" + type
                + "' and datetime like '" + strDate + "%' and xmbm in (" + strXMTable + ")";
            dSum1 = GetSingValueDouble(str) + dSum;
            
            string tablename="tb" + zt + strDate + "_lxsr";
            if (type == "支出")
                tablename = "tb" + zt + strDate + "_lxzc";
            str = " select sum(cast(je as float)) from " + tablename + " where substring(xm,1,patindex('% %',xm)) in (" + strXMTable + ")";
            dSum2 = GetSingValueDouble(str) + dSum1;

            progress.ShowText(type + "总数:" + dSum2.ToString("F2"));
            
            if (type == "收入")
            {
                str = " select * from tb" + zt + strDate + "_LXSR_FB where  ready='1'";
                str = " select sum(cast(b.je as float)) from (" + str + ") as a left outer join "
                    + tablename + " b on a.line = b.line and a.ywbh=b.ywbh ";
                dSum = GetSingValueDouble(str);
                progress.ShowText("零星收入协同收入:" + dSum.ToString("F2"));
                progress.ShowText("------------------------------------------");
                progress.ShowText("总收入:" + (dSum2 + dSum).ToString("F2"));
            }
        }

#if DOBJPH // DoBJPH_ (the per-organisation step) is missing and nothing shows what it does; see README
        public static void DoBJPH(ArrayList sano, string zt,string datefrom,string dateto, bool bcleardate, FormProgressNew progress)
        {
            string orgcode;
            foreach (string sa in sano)
            {
                progress.ShowText("正在处理：" + sa);
                orgcode = Global.GetCodeFromText(sa);
                if (orgcode == "") continue;
                DoBJPH_(orgcode, zt, datefrom, dateto, bcleardate, progress);
            }
            progress.ShowText("处理完毕：");
        }
#endif

        public static string Version()
        {
            return "3.2";
        }

        public static double O2D(object value)
        {
            double result = 0d;
            try
            {
                result = Convert.ToDouble(value);
            }
            catch
            {
            }
            return result;
        }

        public static int O2I(object value)
        {
            int result = 0;
            try
            {
                result = Convert.ToInt32(value);
            }
            catch
            {
            }
            return result;
        }

        public static int O2I(string value)
        {
            int result = 0;
            try
            {
                result = Convert.ToInt32(value);
            }
            catch
            {
            }
            return result;
        }

        public static bool o2b(object value)
        {
            if (value == null)
                return false;
            string text = value.ToString().ToUpper();
            return text == "TRUE";
        }

        public static string n2b(string value)
        {
            string result = "";
            switch (value)
            {
                case "True":
                    result = "1";
                    break;
                case "False":
                    result = "0";
                    break;
                case "1":
                    result = "True";
                    break;
                case "0":
                case "":
                    result = "False";
                    break;
            }
            return result;
        }

        public static DateTime s2t(string s)
        {
            DateTime date;
            if (s.Length == 4)
                date = new DateTime(Convert.ToInt32(s.Substring(0, 4)), 1, 1, 1, 1, 1);
            else if (s.Length == 6)
                date = new DateTime(Convert.ToInt32(s.Substring(0, 4)), Convert.ToInt32(s.Substring(4, 2)), 1, 1, 1, 1);
            else
                date = new DateTime(Convert.ToInt32(s.Substring(0, 4)), Convert.ToInt32(s.Substring(4, 2)), Convert.ToInt32(s.Substring(6, 2)), 1, 1, 1);
            return date;
        }

        public static void GetCurDateRange(ref string datefrom, ref string dateto)
        {
            datefrom = m_strDate.Substring(0, 6) + "01";
            dateto = m_strDate.Substring(0, 6) + "31";
        }

        public static bool InCurDateRange(string date)
        {
            string datefrom = "";
            string dateto = "";
            GetCurDateRange(ref datefrom, ref dateto);
            if (date.Length == 8)
            {
                return Convert.ToInt32(date) >= Convert.ToInt32(datefrom) && Convert.ToInt32(date) <= Convert.ToInt32(dateto);
            }
            if (date.Length == 6)
            {
                return date == datefrom.Substring(0, 6) || date == dateto.Substring(0, 6);
            }
            return false;
        }

        public static void SelectItem(ComboBox box, string s)
        {
            for (int i = 0; i < box.Items.Count; i++)
            {
                if (o2s(box.Items[i]).IndexOf(s) == 0)
                {
                    box.SelectedIndex = i;
                    return;
                }
            }
        }

        public static bool IsMyDefMenuItem(string str)
        {
            for (int i = 0; i < m_myMenu.Length; i++)
            {
                object[] items = (object[])m_myMenu[i];
                if (items.Length > 1)
                {
                    for (int j = 0; j < items.Length; j++)
                        if (str == items[j].ToString()) return true;
                }
            }
            return false;
        }

        public static object GetProfileValue(string key, string item, object defValue)
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(m_strPrograme + "\\" + key, true);
            if (regKey == null)
                return defValue;
            return regKey.GetValue(item, defValue);
        }

        public static object SetProfileValue(string key, string item, object Value)
        {
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(m_strPrograme + "\\" + key);
            if (regKey == null)
                return false;
            regKey.SetValue(item, Value);
            return true;
        }

        public static void NAR(object o)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
            }
            catch
            {
            }
            finally
            {
                o = null;
            }
        }

        public static string CacuCellfromNum(string sCol, long iCol, long sRow, long iRow)
        {
            sCol = sCol.ToUpper();
            string cell = "";
            iCol--;
            long index = 0;
            long weight = 1;
            for (int i = 0; i < sCol.Length; i++)
            {
                index += (sCol[i] - 'A') * weight;
                weight *= 25;
            }
            index += iCol;
            if (index / 25 > 25)
            {
                MessageBox.Show("数字太大");
                return "";
            }
            long high = index / 26;
            long low = index % 26;
            if (high > 0)
                cell += (char)(high + 'A' - 1);
            cell += (char)(low + 'A');
            cell += Convert.ToString(sRow + iRow);
            return cell;
        }

        public static string GetSXItem(string dxlx, string sxlx)
        {
            string item = "";
            if (dxlx == "责任中心")
            {
                switch (sxlx)
                {
                    case "成本分类": item = "CBFL"; break;
                    case "会计分类": item = "kjfl"; break;
                    case "行政分类": item = "xzfl"; break;
                    case "医学分类": item = "yxfl"; break;
                    case "业务分类": item = "mzsx"; break;
                }
            }
            if (dxlx == "责任个人")
            {
                switch (sxlx)
                {
                    case "成本分类": item = "CBFL"; break;
                    case "会计分类": item = "kjfl"; break;
                    case "行政分类": item = "xzfl"; break;
                    case "人事分类": item = "rsfl"; break;
                    case "职业分类": item = "zyfl"; break;
                    case "技术职级": item = "jszjfl"; break;
                }
            }
            if (dxlx == "收入项目")
            {
                switch (sxlx)
                {
                    case "管理分类": item = "byFL"; break;
                    case "核算分类": item = "hsfl"; break;
                    case "控制性态": item = "kzxt"; break;
                    case "统计分类": item = "tjfl"; break;
                    case "业务分类": item = "ywfl"; break;
                    case "医学分类": item = "yxfl"; break;
                }
            }
            if (dxlx == "支出项目")
            {
                switch (sxlx)
                {
                    case "变动性态": item = "bdxt"; break;
                    case "分配方式": item = "fpfs"; break;
                    case "核算分类": item = "hsfl"; break;
                    case "控制性态": item = "kzxt"; break;
                    case "统计分类": item = "tjfl"; break;
                    case "费用要素": item = "tjfl"; break;
                    case "资本化属性": item = "zbhsx"; break;
                    case "考核分类": item = "khfl"; break;
                }
            }
            return item;
        }

        public static string GetSXItem_reverse(string dxlx, string sxlx)
        {
            string item = "";
            sxlx = sxlx.ToLower();
            if (dxlx == "责任中心")
            {
                switch (sxlx)
                {
                    case "cbfl": item = "成本分类"; break;
                    case "kjfl": item = "会计分类"; break;
                    case "xzfl": item = "行政分类"; break;
                    case "yxfl": item = "医学分类"; break;
                }
            }
            if (dxlx == "责任个人")
            {
                switch (sxlx)
                {
                    case "cbfl": item = "成本分类"; break;
                    case "kjfl": item = "会计分类"; break;
                    case "xzfl": item = "行政分类"; break;
                    case "rsfl": item = "人事分类"; break;
                    case "zyfl": item = "职业分类"; break;
                    case "jszjfl": item = "技术职级"; break;
                }
            }
            if (dxlx == "收入项目")
            {
                switch (sxlx)
                {
                    case "byfl": item = "管理分类"; break;
                    case "hsfl": item = "核算分类"; break;
                    case "kzxt": item = "控制性态"; break;
                    case "tjfl": item = "统计分类"; break;
                    case "ywfl": item = "业务分类"; break;
                    case "yxfl": item = "医学分类"; break;
                }
            }
            if (dxlx == "支出项目")
            {
                switch (sxlx)
                {
                    case "bdxt": item = "变动性态"; break;
                    case "fpfs": item = "分配方式"; break;
                    case "hsfl": item = "核算分类"; break;
                    case "kzxt": item = "控制性态"; break;
                    case "tjfl": item = "统计分类"; break;
                    case "zbhsx": item = "资本化属性"; break;
                }
            }
            return item;
        }

        public static bool Ignore(string sItem)
        {
            if (sItem == null) return true;
            if (sItem.Trim() == "") return true;
            if (sItem == "合计") return true;
            return false;
        }

        public static double CacuSumRange(Range r)
        {
            double sum = 0d;
            object value = r.get_Value(XlRangeValueType.xlRangeValueDefault);
            long rows = r.Rows.Count;
            long cols = r.Columns.Count;
            for (long row = 1; row <= rows; row++)
            {
                for (long col = 1; col <= cols; col++)
                {
                    string cell = CacuCellfromNum("A", col, 0, row);
                    try
                    {
                        sum += Convert.ToDouble(r.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault));
                    }
                    catch
                    {
                    }
                }
            }
            return sum;
        }

        public static void GetListValue(Range r, string sql, ArrayList list)
        {
            list.Clear();
            long rows = r.Rows.Count;
            long cols = r.Columns.Count;
            for (long row = 1; row <= rows; row++)
            {
                for (long col = 1; col <= cols; col++)
                {
                    string cell = CacuCellfromNum("A", col, 0, row);
                    string text = Convert.ToString(r.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault));
                    if (Ignore(text))
                    {
                        list.Add(" ");
                        continue;
                    }
                    string value = GetSingValue(sql + "'" + text.Replace("'", "''") + "'");
                    if (value == "")
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            text = "0" + text;
                            value = GetSingValue(sql + "'" + text.Replace("'", "''") + "'");
                            if (value != "")
                            {
                                r.get_Range(cell, cell).set_Value(XlRangeValueType.xlRangeValueDefault, "'" + text);
                                break;
                            }
                        }
                    }
                    if (value == "")
                        value = Convert.ToString(r.get_Range(cell, cell).get_Value(XlRangeValueType.xlRangeValueDefault));
                    list.Add(value);
                }
            }
        }

        public static string GetCodeFromText(string sText)
        {
            if (sText.IndexOf("  ") == -1)
                return "";
            return sText.Substring(0, sText.IndexOf("  "));
        }

        public static string GetCodeFromTextMid(string sText)
        {
            if (sText.IndexOf("__") == -1)
                return "";
            string rest = sText.Substring(sText.IndexOf("__") + 2);
            if (rest.IndexOf("__") == -1)
                return "";
            return rest.Substring(0, rest.IndexOf("__"));
        }

        public static string GetNameFromTextMid(string sText)
        {
            if (sText.IndexOf("__") == -1)
                return "";
            string rest = sText.Substring(sText.IndexOf("__") + 2);
            if (rest.IndexOf("__") == -1)
                return "";
            return rest.Substring(rest.IndexOf("__") + 2);
        }

        public static string GetNameFromText(string sText)
        {
            if (sText.IndexOf("  ") == -1)
                return sText;
            return sText.Substring(sText.IndexOf("  ") + 2);
        }

        public static string GetCodeFromTextTruncat(ref string sText)
        {
            if (sText.IndexOf("  ") == -1)
                return "";
            string code = sText.Substring(0, sText.IndexOf("  "));
            sText = sText.Substring(sText.IndexOf("  ") + 2);
            return code;
        }

        public static string GetCodeFromTextTruncat(ref string sText, string sSplit)
        {
            string code = sText;
            if (code.IndexOf(sSplit) == -1)
            {
                sText = "";
                return code;
            }
            code = code.Substring(0, code.IndexOf(sSplit));
            sText = sText.Substring(sText.IndexOf(sSplit) + sSplit.Length);
            return code;
        }

        public static string GetPathFromStr(string strFileName)
        {
            int pos = strFileName.LastIndexOf("\\");
            if (pos != -1)
                strFileName = strFileName.Substring(0, pos + 1);
            return strFileName;
        }

        public static string GetFileNameFromStr(string strFileName)
        {
            int pos = strFileName.LastIndexOf("\\");
            if (pos != -1)
                strFileName = strFileName.Substring(pos + 1);
            return strFileName;
        }

        public static string GetSQLFromCondition(string strCondition, string strItem)
        {
            string sql = " 1=2 ";
            bool inRange = false;
            strCondition = strCondition.Replace("，", ",");
            strCondition += ",";
            while (strCondition.Length > 0)
            {
                for (int i = 0; i < strCondition.Length; i++)
                {
                    string item;
                    if (strCondition[i] == ',')
                    {
                        if (i == 0)
                        {
                            if (inRange) return null;
                            strCondition = strCondition.Substring(i + 1);
                            break;
                        }
                        item = strCondition.Substring(0, i).Replace("'", "''");
                        strCondition = strCondition.Substring(i + 1);
                        if (!inRange)
                            sql = sql + " or " + strItem + " = '" + item + "' ";
                        else
                            sql = sql + " and " + strItem + " <='" + item + "' ) ";
                        inRange = false;
                        break;
                    }
                    if (strCondition[i] == '|')
                    {
                        if (inRange) return null;
                        if (i == 0)
                        {
                            strCondition = strCondition.Substring(i + 1);
                            break;
                        }
                        item = strCondition.Substring(0, i).Replace("'", "''");
                        strCondition = strCondition.Substring(i + 1);
                        sql = sql + " or (" + strItem + " >= '" + item + "' ";
                        inRange = true;
                        break;
                    }
                }
            }
            return sql;
        }

        public static string GetSQLFromConditionLike(string strCondition, string strItem)
        {
            string sql = " 1=2 ";
            strCondition = strCondition.Replace("，", ",");
            strCondition += ",";
            while (strCondition.Length > 0)
            {
                for (int i = 0; i < strCondition.Length; i++)
                {
                    if (strCondition[i] == ',' || strCondition[i] == '|')
                    {
                        if (i == 0)
                        {
                            strCondition = strCondition.Substring(i + 1);
                            break;
                        }
                        string item = strCondition.Substring(0, i).Replace("'", "''");
                        strCondition = strCondition.Substring(i + 1);
                        sql = sql + " or " + strItem + " like  '" + item + "%%' ";
                        break;
                    }
                }
            }
            return sql;
        }

        /// <summary>
        /// database.cfg 中各部分的表结构：表名后缀（大写）→ "(列定义…, primary key (…))"
        /// </summary>
        public static Hashtable m_dateTable_baseinfo_db = new Hashtable(), m_dateTable_baseinfo_rw = new Hashtable(),
            m_dateTable_baseinfo_n = new Hashtable(), m_dateTable_baseinfo = new Hashtable(), m_dateTable_data = new Hashtable();
        public static string m_strVer_datebasecf;

        public static bool GetDateTable()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            string fileName = path + "\\database.cfg";
            if (m_iDBType == ORACLE)
                fileName = path + "\\database_oracle.cfg";
            if (!File.Exists(fileName))
            {
                MessageBox.Show("缺少系统配置文件：" + fileName);
                return false;
            }

            string section = null;
            string[] sections = new string[]
            {
                "数据库版本号",
                "数据库基本信息",
                "任务基本信息",
                "任务当年信息",
                "任务当月基本信息",
                "任务当月数据",
                "核算体系",
                "分配政策"
            };
            Hashtable tables = new Hashtable();
            tables["数据库基本信息"] = m_dateTable_baseinfo_db;
            tables["任务基本信息"] = m_dateTable_baseinfo_rw;
            tables["任务当年信息"] = m_dateTable_baseinfo_n;
            tables["任务当月基本信息"] = m_dateTable_baseinfo;
            tables["任务当月数据"] = m_dateTable_data;
            Hashtable table = null;

            StreamReader reader = File.OpenText(fileName);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "")
                    continue;
                if (line[0] == '!')
                    continue;
                for (int i = 0; i < sections.Length; i++)
                {
                    if (line == sections[i])
                    {
                        section = sections[i];
                        line = "";
                        table = (Hashtable)tables[section];
                        break;
                    }
                }
                if (line == "")
                    continue;
                if (section == "数据库版本号")
                {
                    m_strVer_datebasecf = line;
                    continue;
                }
                line = line.ToUpper();
                line = line.Replace("\t", " ");
                string[] parts = line.Split(';');
                if (parts.Length < 2)
                    continue;
                string key = parts[0].Trim();
                string value = parts[1].Trim();
                if (parts.Length >= 3)
                {
                    string primaryKey = parts[2].Trim();
                    if (primaryKey != "")
                        value = value.Substring(0, value.Length - 1) + ", primary key " + primaryKey + ")";
                }
                if (table != null)
                    table[key] = value;
            }
            reader.Close();
            return true;
        }

        public static string str_t_sr_xm, str_t_hssj_R, str_t_hssj_K, str_t_hssj_Y, str_t_fpbl, str_t_fpyjbl, str_t_fpyj, str_t_ftzc,
            str_t_xtksdy, str_t_xtfpdy, str_t_sr_R, str_t_sr_K, str_t_zc_K, str_t_fpxs_K, str_t_fpxs_R, str_t_zrzxall, str_t_sxdy,
            str_t_rydy, str_t_cyry_zc, str_t_cyry_fz, str_t_cyry_jjxy, str_t_knzy, str_t_bggl, str_t_pzdg, str_t_kmdz, str_t_kmdz_add,
            str_t_kmdm, str_t_jzfs, str_t_srxm_his, str_t_zcxm_his, str_t_dfkm, str_rt_bgsx, str_rt_bgxx, str_t_bbqx, str_t_fzjjbl,
            str_t_cfybl, str_t_kjzy_sr, str_t_log, str_t_GJBBSJ, str_t_JXKH, str_t_JXKH_K, str_t_JXKHZB, str_t_YPCSTZ, str_t_JJ_ZRZX,
            str_t_JJ_ZRGR, str_t_GRFPXS, str_t_FPZC_GR2KS, str_t_hisdata_r, str_t_hisdata_k, str_t_jxkh_tz, str_t_kskhcs,
            str_t_xmcb_gs, str_t_jxkhzb_gs, str_t_khdy, str_t_khry, str_t_BGPageSet;

        public static void GetTableName()
        {
            if (m_strDate == null) return;
            if (m_strPrograme == "凯唱直报报表")
            {
                str_t_sr_xm = " tb" + m_strZT + "_SRXM ";
                str_t_zc_xm = " tb" + m_strZT + "_zcxm ";
                str_t_zrzxall = " tb" + m_strZT + "_zrzxall ";
                str_t_sxdy = " tb" + m_strZT + "_SXDY ";
            }
            else
            {
                str_t_sr_xm = " tb" + m_strZT + m_strDate + "_SRXM ";
                str_t_zc_xm = " tb" + m_strZT + m_strDate + "_zcxm ";
                str_t_hssj_R = " tb" + m_strZT + m_strDate + "_HSSJ_R ";
                str_t_hssj_K = " tb" + m_strZT + m_strDate + "_HSSJ_K ";
                str_t_hssj_Y = " tb" + m_strZT + m_strDate + "_HSSJ_Y ";
                str_t_fpbl = " tb" + m_strZT + m_strDate + "_FPBL ";
                str_t_fpyjbl = " tb" + m_strZT + m_strDate + "_FPYJBL ";
                str_t_fpyj = " tb" + m_strZT + m_strDate + "_FTYJ ";
                str_t_ftzc = " tb" + m_strZT + m_strDate + "_FTZC ";
                str_t_xtksdy = " tb" + m_strZT + m_strDate + "_XTKSDY ";
                str_t_xtfpdy = " tb" + m_strZT + m_strDate + "_XTFPDY ";
                str_t_sr_R = " tb" + m_strZT + m_strDate + "_sr_R ";
                str_t_sr_K = " tb" + m_strZT + m_strDate + "_sr_K ";
                str_t_zc_R = " tb" + m_strZT + m_strDate + "_zc_R ";
                str_t_zc_K = " tb" + m_strZT + m_strDate + "_zc_K ";
                str_t_fpxs_K = " tb" + m_strZT + m_strDate + "_fpxs_K ";
                str_t_fpxs_R = " tb" + m_strZT + m_strDate + "_fpxs_R ";
                str_t_zrzx = " tb" + m_strZT + m_strDate + "_zrzx ";
                str_t_zrzxall = " tb" + m_strZT + m_strDate + "_zrzxall ";
                str_t_sxdy = " tb" + m_strZT + m_strDate + "_SXDY ";
                str_t_rydy = " tb" + m_strZT + m_strDate + "_ryDY ";
                str_t_cyry_zc = " tb" + m_strZT + m_strDate + "_cyry_zc ";
                str_t_cyry_fz = " tb" + m_strZT + m_strDate + "_cyry_fz ";
                str_t_cyry_jjxy = " tb" + m_strZT + m_strDate + "_cyry_llxtcb ";
                str_t_knzy = " tb" + m_strZT + m_strDate + "_knzy ";
                str_t_bggl = " tb" + m_strZT + m_strDate + "_bggl ";
                str_t_pzdg = " tb" + m_strZT + m_strDate + "_PZDG ";
                str_t_kmdz = " tb" + m_strZT + m_strDate + "_KMDZ ";
                str_t_kmdz_add = " tb" + m_strZT + m_strDate + "_KMDZ_ADD ";
                str_t_kmdm = " tb" + m_strZT + m_strDate + "_KMDM ";
                str_t_jzfs = " tb" + m_strZT + m_strDate + "_JZFS ";
                str_t_rwxx = " tb" + m_strZT + m_strDate + "_RWXX ";
                str_t_srxm_his = " tb" + m_strZT + m_strDate + "_srxm_his ";
                str_t_zcxm_his = " tb" + m_strZT + m_strDate + "_zcxm_his ";
                str_t_dfkm = " tb" + m_strZT + m_strDate + "_dfkm ";
                str_rt_bgsx = " tb" + m_strZT + m_strDate + "_bgdysx ";
                str_rt_bgxx = " tb" + m_strZT + m_strDate + "_bgxx ";
                str_t_bbqx = " tb" + m_strZT + m_strDate + "_bbqx ";
                str_t_fzjjbl = " tb" + m_strZT + m_strDate + "_syfzjjbl ";
                str_t_cfybl = " tb" + m_strZT + m_strDate + "_cfybl ";
                str_t_kjzy_sr = " tb" + m_strZT + m_strDate + "_kjzy_sr ";
                str_t_log = " tblog ";
                str_t_GJBBSJ = " tb" + m_strZT + m_strDate + "_GJBBSJ ";
                str_t_JXKH = " tb" + m_strZT + m_strDate + "_JXKH ";
                str_t_JXKH_K = " tb" + m_strZT + m_strDate + "_JXKH_KS ";
                str_t_JXKHZB = " tb" + m_strZT + m_strDate + "_JXKHZB ";
                str_t_YPCSTZ = " tb" + m_strZT + m_strDate + "_YPCSTZ ";
                str_t_JJ_ZRZX = " tb" + m_strZT + m_strDate + "_JJ_ZRZX ";
                str_t_JJ_ZRGR = " tb" + m_strZT + m_strDate + "_JJ_ZRGR ";
                str_t_GRFPXS = " tb" + m_strZT + m_strDate + "_GRFPXS ";
                str_t_FPZC_GR2KS = " tb" + m_strZT + m_strDate + "_FPYJBL_GR2KS ";
                str_t_hisdata_r = " tb" + m_strZT + m_strDate + "_HISDATA_R ";
                str_t_hisdata_k = " tb" + m_strZT + m_strDate + "_HISDATA_K ";
                str_t_jxkh_tz = " tb" + m_strZT + m_strDate + "_JXKH_TZ ";
                str_t_kskhcs = " tb" + m_strZT + m_strDate + "_KSKHCS ";
                str_t_xmcb_gs = " tb" + m_strZT + m_strDate + "_XMCB_GS ";
                str_t_jxkhzb_gs = " tb" + m_strZT + m_strDate + "_jxkhzbdy ";
                str_t_khdy = " tb" + m_strZT + m_strDate + "_khdy ";
                str_t_khry = " tb" + m_strZT + m_strDate + "_khrydy ";
                str_t_zc_r_fxfz = " tb" + m_strZT + m_strDate + "_zc_r_fz ";
                str_t_BGPageSet = " tb" + m_strZT + m_strDate + "_BGPageSet";
                str_ys_zrzx = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_ys_zrzx";
                str_ys_yszb = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_ys_yszb";
                str_ys_yszbdy = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_ys_yszbdy";
                str_ys_gkksdef = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_GKKSDEF";
                str_ys_zxxm = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_zxxm";
                str_ys_bggl = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_bggl";
                str_ys_bgxx = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_bgxx";
                str_ys_tables = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_tables";
                str_ys_bgdysx = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_bgdysx";
                str_ys_bbqx = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_bbqx";
                str_ys_data_k = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_data_k";
                str_ys_data_r = "tb" + m_strZT + m_strDate.Substring(0, 4) + "_YS_data_r";

                string datefrom = "";
                string dateto = "";
                GetCurDateRange(ref datefrom, ref dateto);
                string sql = " delete from tb" + m_strZT + m_strDate + "_hisdata_r where datetime <'" + datefrom
                    + "' or datetime >'" + dateto + "'";
                ExecuteSQL(sql);
            }
            DevExpress.XtraPrinting.Localization.PreviewLocalizer.Active = new chnPreviewLocalizer();
        }

        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }
    }
}
