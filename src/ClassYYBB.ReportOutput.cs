/*
 * Produces one report's output in an OWC spreadsheet. GetTableData sets the shared static table
 * names from the set code zt and loads the layout through LoadTable. It then either writes
 * previously stored values into the cells or recalculates them, and finally either exports the
 * sheet as HTML or copies its cells into a result table. LoadTable reads m_strTableName,
 * m_strBGDYSX and m_strDateTimeCur, so these must be set before it runs. ConstructTable and
 * ConstructTable_zb hand a result table to ReportLayout.Construct and use g_WebSpreadsheet when no
 * control is given.
 */
using System;
using System.Data.OleDb;
using DevExpress.XtraBars;
using System.IO;
using System.Collections;
using DevExpress.XtraGrid;
namespace VELRETRO
{
	public partial class ClassYYBB
	{
		public ClassYYBB()
		{
		}

		private static int m_random = 0;
		private static string stb_ks = "";

		private static string m_constr_his = null;

		public static System.Collections.ArrayList saTemptableCreated = new System.Collections.ArrayList();

		private static string m_strTableZRZX = Global.str_ys_zrzx;
		private static string m_strTableRY  = " tbys_RYDY ";
		private static string m_strTableZRZXBMDZ=" tbys_zrzxBMDZ ";
		private static string m_strTableRYJSBMDZ= " tbys_KHRYBMDZ ";

		/// <summary>
		/// GetTableData sets these names from zt, e.g. zt "01" gives " tb01_Tables ", " tb01_BGDYSX
		/// " and " tb01_BGGL "; the spaces around each name let it be pasted straight into SQL
		/// text.
		/// </summary>
		public static string m_strTableName = "";
		public static string m_strBGDYSX = "";
		public static string m_strBGGL = "";
		private static string g_strBH = "";
		private static string g_strType = "";
		private static FormProgressNew g_formProgress = null;
		private static Microsoft.Office.Interop.Owc11.SpreadsheetClass g_WebSpreadsheet = null;

        /// <summary>
        /// 读取报表 bh 的表样到表格，打印属性读进 bgdysx（见 ReportLayout.Load）
        /// </summary>
        public static void LoadTable(string bh, string path, string type, Microsoft.Office.Interop.Owc11.SpreadsheetClass sheet, ArrayList bgdysx)
        {
            // When Load returns an empty string, HTMLURL is not set and the sheet keeps what it
            // already shows.
            string file = ReportLayout.Load(m_strTableName, m_strBGDYSX, m_strDateTimeCur, bh, path, type, bgdysx);
            if (file != "") sheet.HTMLURL = file;
        }
        public static void LoadTable(string bh, string path, string type, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet sheet, ArrayList bgdysx)
        {
            string file = ReportLayout.Load(m_strTableName, m_strBGDYSX, m_strDateTimeCur, bh, path, type, bgdysx);
            if (file != "") sheet.HTMLURL = file;
        }

        /// <summary>
        /// 把结果表排进表格（axSpreadsheet 为空时排进 g_WebSpreadsheet）：科室级按责任中心，否则按人员（见 ReportLayout.Construct）
        /// </summary>
        internal static void ConstructTable(string tbResult, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, ArrayList bgdysx, string fpfs, string type, string bh, string zrzxsel)
        {
            // The fourth argument is true when fpfs does not contain 科室, and a null zrzxsel is
            // treated as empty before its code is taken. If axSpreadsheet is null,
            // g_WebSpreadsheet must already be assigned, or reading ActiveSheet throws.
            ReportLayout.Construct(tbResult, axSpreadsheet != null ? axSpreadsheet.ActiveSheet : g_WebSpreadsheet.ActiveSheet,
                bgdysx, fpfs.IndexOf("科室") == -1, false, Global.str_t_zrzx, Global.str_t_rydy, Global.GetCodeFromText(zrzxsel ?? ""));
        }

        /// <summary>
        /// 账簿式：结果表每个日期和摘要一行排进表格，bks 为按科室（见 ReportLayout.Construct）
        /// </summary>
        internal static void ConstructTable_zb(string tbResult, AxMicrosoft.Office.Interop.Owc11.AxSpreadsheet axSpreadsheet, ArrayList bgdysx, string fpfs, string type, string bh, bool bks)
        {
            // bks is inverted into the same flag that ConstructTable derives from fpfs; true as
            // the fifth argument selects the ledger layout, and no centre code is passed.
            ReportLayout.Construct(tbResult, axSpreadsheet != null ? axSpreadsheet.ActiveSheet : g_WebSpreadsheet.ActiveSheet,
                bgdysx, !bks, true, Global.str_t_zrzx, Global.str_t_rydy, "");
        }
		private static string g_path = "";

        public static string m_strTT_zy = "tb_temp_ry_zy_jx";
        public static string m_strTT_mz = "tb_temp_ry_mz_jx";
		private static bool g_bzb=false;
		private static int g_bbgs=0;//报表格式 0: 已有客户端程序格式  ； 1 web 程序格式 (在数据字段中 用,号分隔 )

		//输出表格数据 ,产生Html文件
		public static string GetTableData(string strBH,string kjq,string zt,string unit,string m_strType,string path, bool bcalcu,Microsoft.Office.Interop.Owc11.SpreadsheetClass axSpreadsheet,bool bOutAsFile)
		{
			if(axSpreadsheet==null) axSpreadsheet = new Microsoft.Office.Interop.Owc11.SpreadsheetClass();
			// Adds a trailing backslash so that the file names built below join onto the folder;
			// path must not be empty.
			if(path[path.Length-1]!='\\') path+="\\";

			System.Collections.ArrayList ar1 = new System.Collections.ArrayList();
			// Only empty defaults are filled, e.g. kjq "202403" gives m_strDateD "20240301";
			// values set earlier are kept.
			if(Global.m_strDateD=="")
				Global.m_strDateD= kjq+"01";
			if(m_strDateTimeCur=="")
				m_strDateTimeCur= kjq;
			m_strTableName = " tb"+zt+"_Tables ";
			m_strBGDYSX = " tb"+zt+"_BGDYSX ";
			m_strBGGL = " tb"+zt+"_BGGL ";
		
            //读取报表
			LoadTable(strBH,path, m_strType, axSpreadsheet, ar1);

			string strSnapUnit = Global.GetCodeFromText(unit);

            // e.g. unit code "A1", kjq "202403" and report "R01" give path\A1202403R01.htm; the
            // processing calls use the same stem with .txt.
            string strFile = path + strSnapUnit + kjq + strBH + ".htm";

            // Result table with one row per cell, keyed by report, period and unit; its name is
            // returned when the sheet is not exported.
            string strret = Global.GetTempTableName() + "_ret";
            string sSQL = " create table " + strret + " (ReportNo varchar (50),ReportDate varchar (10) ,UnitNo varchar (50) ,Col varchar (10) ,Row varchar (10) ,Data varchar (200))";
            Global.ExecuteSQL(sSQL);

            string strOperator = Global.m_strOperator;
            // The operator is replaced by the unit code plus "1" for the processing below and
            // restored just before returning.
            Global.m_strOperator = Global.GetCodeFromText(unit).Trim() + "1";//设置默认操作员

			// Only the first six characters of kjq pick the monthly data table, e.g. zt "01" and
			// kjq "20240315" give tb01202403_data; kjq must have at least six characters.
			string strSource = "tb" + zt + kjq.Substring(0, 6) + "_data";
            //把计算的临时结果经过这里处理后写入到文件分析中 ； 这样可以把需写入文件的数据准确读出来

			//先把计算结果先写入到 临时表中， 然后再写入到 文件中的网格中
			string strTempData = Global.GetTempTableName() + "_td";
            string sql = " create table " + strTempData + " (col varchar(10),row varchar(10),data varchar(200))";
			Global.ExecuteSQL( sql );

            //记录参与计算的网格 ；上传到XXX_Data表 ，有可能计算公式中要引用上个月数据 ，存入数据表后下次能判读
            //要不能如果该公式没有引用没计算到的网格报错
			Hashtable hashrc = new Hashtable();
            // hashrc is filled here and then passed to PrcessKHCX_sql, so the recalculation works
            // with the same set of cells.
            PrcessKHCX_gd(m_strType, strBH, kjq, unit, "", path + strSnapUnit + kjq + strBH + ".txt", ar1, null, null, null,axSpreadsheet, hashrc);
			// Without recalculation, stored values for this report, period and unit are copied
			// into the result table and then written over the layout.
			if(!bcalcu)
			{
				if(Global.GetTableCount(strSource)>0)
				{//插入源数据到临时表中
					string cmd =" insert into "+strret+" select * from "+strSource+" where reportno='"+SqlText(strBH)+
						"' and reportDate='"+SqlText(kjq)+"' and unitno='"+SqlText(strSnapUnit)+"'";
					Global.ExecuteSQL(cmd);

                    //打开表格
					if(System.IO.File.Exists(strFile))
					{
						// An HTML file exported by an earlier run replaces the freshly loaded
						// layout when it exists.
						axSpreadsheet.HTMLURL= strFile;
						axSpreadsheet.DisplayWorkbookTabs = false;//打开是不出现
					}
						

					//读取数据，就更新到spreadsheet
                    string strsql = " select replace(col,'$','')+row ,data from " + strSource + " where reportno='" + SqlText(strBH) + "' and reportdate='" + SqlText(kjq) + "' and UnitNo='" + SqlText(strSnapUnit) + "'";

					Hashtable hashGDData = new Hashtable();
					Global.FillHashTable(hashGDData,strsql);
					foreach(System.Collections.DictionaryEntry de in hashGDData)
					{
						// The key joins the column without '$' to the row, e.g. col "$C" and row
						// "12" give "C12".
						string gridName = Global.o2s(de.Key);
						string gridValue = Global.o2s(de.Value);// 需要插入的数据
						Global.SetRangeText(axSpreadsheet.ActiveSheet,gridName,gridValue);					
					}
				}
			}
			else 
			{
                PrcessKHCX_sql(strBH, kjq, unit,  path + strSnapUnit + kjq + strBH + ".txt", ar1, null, null, m_strType, null, axSpreadsheet, hashrc);
			}

			// When exporting, the result table is dropped and the HTML path is returned in its
			// place.
			if(bOutAsFile)
			{
                axSpreadsheet.Export(strFile, Microsoft.Office.Interop.Owc11.SheetExportActionEnum.ssExportActionNone,
                    Microsoft.Office.Interop.Owc11.SheetExportFormat.ssExportHTML);
                sSQL = "drop table " + strret;
				Global.ExecuteSQL(sSQL);
				strret = strFile;
			}
			else
			{
                System.Collections.ArrayList arCell = new System.Collections.ArrayList();
                string tabName = "tb" + zt + "_Tables_NoDataCell";
                string strsql = " select cell from " + tabName + " where reportno='" + SqlText(strBH) + "'";
                Global.FillArrayList1(arCell, strsql);
                // Reads the sheet into the staging table, passing along the cells this report
                // lists in its NoDataCell table.
                Global.PutOwcDataToTable(axSpreadsheet.ActiveSheet, strTempData, arCell);
                //保存表文件内数据到临时存放数据表中
                string cmd = " insert into " + strret + " select '" + SqlText(strBH) + "','" + SqlText(kjq) + "','" + SqlText(strSnapUnit) + "',col,row,data from " + strTempData;
				// Each staged cell gets the report, period and unit prefix so that its rows match
				// the column order of the result table.
				Global.ExecuteSQL(cmd);
				sql = "drop table "+ strTempData;
				Global.ExecuteSQL(sql);		
			}
            // Temporary tables are cleaned up before the saved operator is put back.
            Global.DropTempTables();
            Global.m_strOperator = strOperator;
			return strret;
		}
	}
}
