/*
 * Opens one report window over either the assessment or the budget calculator, chosen once in the
 * constructor by binding the seven delegates to the matching static methods. The user picks a
 * report, a unit and dates. Compute loads the report's sheet layout into the spreadsheet and fills
 * it along the path set by the report's fpfs value, on a worker thread through FormMain.RunJob.
 * Save writes the sheet using the print properties collected by the last Compute; before any
 * Compute that list is empty. Print, batch and delete work from the selected report's number and
 * type.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using AxMicrosoft.Office.Interop.Owc11;

namespace VELRETRO
{
	/// <summary>
	/// 报表窗口：考核报表（ClassKHCacu，_BGGL 中考核、考核查询、收入类）或预算报表（ClassYSCacu，预算的 _YS_BGGL），
	/// 选报表、单位和日期，在表格上计算、保存、批量生成、打印、算公式、删除本期数据
	/// </summary>
	public class FormReport : Form
	{
		public ComboBox comboReport, comboUnit;
		public TextBox textDate, textDateTo;
		public AxSpreadsheet axSpreadsheet;
		public Button buttonCompute, buttonSave, buttonBatch, buttonPreview, buttonPrint, buttonPageSet, buttonFormula, buttonDelete;
		/// <summary>最近一次装载的表样的打印属性（保存用）</summary>
		public ArrayList m_arrayBGDYSX = new ArrayList();

		// 两个计算类的同名方法
		readonly Action getTempTable;
		/// <summary>
		/// Each delegate's parameter order follows the calculators' methods, so both classes need
		/// matching signatures for the assignments below to compile.
		/// </summary>
		readonly Action<string, string, string, AxSpreadsheet, ArrayList> loadTable;
		readonly Action<string, string, string, string, ArrayList, AxSpreadsheet, FormProgressNew> prcessKHCX_gd;
		readonly Action<string, ArrayList, AxSpreadsheet, string, string> calExcel;
		readonly Action<string, ArrayList, FormProgressNew, ArrayList, string, string, AxSpreadsheet, string, string, string> prcessSJCJ, prcessSJCJ_zb;
		readonly Action<string, string, string, string, FormProgressNew, AxSpreadsheet> processKHSJCJ;

		public FormReport(bool budget)
		{
			if (budget)
			{
				getTempTable = ClassYSCacu.GetTempTable; loadTable = ClassYSCacu.LoadTable; prcessKHCX_gd = ClassYSCacu.PrcessKHCX_gd; calExcel = ClassYSCacu.CalExcel;
				prcessSJCJ = ClassYSCacu.PrcessSJCJ; prcessSJCJ_zb = ClassYSCacu.PrcessSJCJ_zb; processKHSJCJ = ClassYSCacu.ProcessKHSJCJ;
			}
			else
			{
				getTempTable = ClassKHCacu.GetTempTable; loadTable = ClassKHCacu.LoadTable; prcessKHCX_gd = ClassKHCacu.PrcessKHCX_gd; calExcel = ClassKHCacu.CalExcel;
				prcessSJCJ = ClassKHCacu.PrcessSJCJ; prcessSJCJ_zb = ClassKHCacu.PrcessSJCJ_zb; processKHSJCJ = ClassKHCacu.ProcessKHSJCJ;
			}
			Text = budget ? "预算报表" : "考核报表";
			// Items are DataRowView rows; DisplayMember bt shows number, type and name, and Report
			// reads the other columns from the same row.
			comboReport = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220, DisplayMember = "bt" };
			DataTable reports = Global.GetTable(budget ? "select no, type, fpfs, no + '  ' + type + '  ' + isnull(mc, '') bt from " + Global.str_ys_bggl + " order by no"
				: "select no, type, fpfs, no + '  ' + type + '  ' + isnull(mc, '') bt from " + Global.str_t_bggl + " where type in ('考核', '考核查询', '收入') order by no");
			foreach (DataRowView row in reports.DefaultView)
				comboReport.Items.Add(row);
			comboUnit = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
			// Each unit item is code and name, and Compute passes the whole text on as zrzx.
			Global.FillComboBox(comboUnit, "select bm + '  ' + mc from " + (budget ? Global.str_ys_zrzx : Global.str_t_khdy) + " order by bm");
			textDate = new TextBox { Text = Global.m_strDateD, Width = 80 };
			textDateTo = new TextBox { Text = Global.m_strDateD, Width = 80 };
			buttonCompute = new Button { Text = "计算", AutoSize = true };
			buttonSave = new Button { Text = "保存", AutoSize = true };
			buttonBatch = new Button { Text = "批量生成", AutoSize = true };
			buttonPreview = new Button { Text = "打印预览", AutoSize = true };
			buttonPrint = new Button { Text = "打印", AutoSize = true };
			buttonPageSet = new Button { Text = "页面设置", AutoSize = true };
			buttonFormula = new Button { Text = "公式", AutoSize = true };
			buttonDelete = new Button { Text = "删除本期数据", AutoSize = true };
			buttonCompute.Click += new EventHandler(buttonCompute_Click);
			buttonSave.Click += new EventHandler(buttonSave_Click);
			buttonBatch.Click += new EventHandler(buttonBatch_Click);
			// Preview, print and page setup share one handler, which tells them apart by sender.
			buttonPreview.Click += new EventHandler(buttonPrint_Click);
			buttonPrint.Click += new EventHandler(buttonPrint_Click);
			buttonPageSet.Click += new EventHandler(buttonPrint_Click);
			buttonFormula.Click += delegate { new FormFormula(axSpreadsheet).ShowDialog(); };
			buttonDelete.Click += new EventHandler(buttonDelete_Click);

			FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			bar.Controls.AddRange(new Control[] { new Label { Text = "报表", AutoSize = true }, comboReport, new Label { Text = "单位", AutoSize = true }, comboUnit,
				new Label { Text = "日期", AutoSize = true }, textDate, new Label { Text = "至", AutoSize = true }, textDateTo,
				buttonCompute, buttonSave, buttonBatch, buttonPreview, buttonPrint, buttonPageSet, buttonFormula, buttonDelete });
			axSpreadsheet = new AxSpreadsheet { Dock = DockStyle.Fill };
			// The spreadsheet is added before the bar, so it fills the space the top bar leaves.
			Controls.Add(axSpreadsheet);
			Controls.Add(bar);
			ClientSize = new Size(1000, 600);
		}

		/// <summary>选中的报表的一列（no、type、fpfs）；没选时为 ""</summary>
		string Report(string column)
		{
			DataRowView row = comboReport.SelectedItem as DataRowView;
			return row == null ? "" : Global.o2s(row[column]);
		}

		/// <summary>
		/// 计算：装载表样，再按报表的分配方式走 WebGetPage 的分支，用本窗口的表格和进度窗口，在工作线程上
		/// </summary>
		private void buttonCompute_Click(object sender, EventArgs e)
		{
			if (Report("no") == "")
			{
				MessageBox.Show("请选择报表");
				return;
			}
			// All inputs are read here on the UI thread, and the job below uses only these copies.
			string bh = Report("no"), type = Report("type"), fpfs = Report("fpfs"), zrzx = comboUnit.Text, kjq = textDate.Text, path = Global.GetTempPath();
			FormMain.RunJob("计算 " + comboReport.Text, delegate(FormProgressNew pro)
			{
				getTempTable();
				// A fresh list is built on each Compute; loadTable fills it, and the later steps
				// and Save read it.
				m_arrayBGDYSX = new ArrayList();
				loadTable(bh, path, type, axSpreadsheet, m_arrayBGDYSX);
				// gs.txt in the temp folder is passed to both the fill step and calExcel.
				string gsfile = path + "gs.txt";
				// 固定式 fills the sheet and then runs its formulas; 活动式 only collects data; 账簿式
				// collects, then fills and runs the formulas as 固定式 does. Any other fpfs leaves
				// just the loaded layout.
				if (fpfs == "固定式")
				{
					prcessKHCX_gd(bh, kjq, zrzx, gsfile, m_arrayBGDYSX, axSpreadsheet, pro);
					calExcel(bh, m_arrayBGDYSX, axSpreadsheet, type, gsfile);
				}
				else if (fpfs == "活动式" || fpfs == "账簿式")
				{
					ArrayList saGJGZ = new ArrayList(), gs = new ArrayList();
					// Rows with type '3' from str_t_xmcb_gs, in line order, become the rule list
					// saGJGZ.
					Global.FillArrayList1(gs, " select gs from " + Global.str_t_xmcb_gs + " where type='3' order by line");
					foreach (object o in gs)
					{
						string mgs = o.ToString().Trim();
						Global.ReplaceQJ(ref mgs);
						// For text that ReplaceQJ leaves as is, 'a1 = b1 !x' becomes 'A1=B1!X' and
						// then 'A1=B1'; a line holding only text after '!' becomes empty and is
						// skipped.
						mgs = mgs.Replace(" ", "").ToUpper();
						if (mgs.IndexOf("!") != -1)
							mgs = mgs.Substring(0, mgs.IndexOf("!"));
						if (mgs.Trim() != "")
							saGJGZ.Add(mgs.Trim());
					}
					if (fpfs == "活动式")
						prcessSJCJ(bh, m_arrayBGDYSX, pro, saGJGZ, "经常", type, axSpreadsheet, kjq, gsfile, zrzx);
					else
					{
						prcessSJCJ_zb(bh, m_arrayBGDYSX, pro, saGJGZ, "经常", type, axSpreadsheet, kjq, gsfile, zrzx);
						prcessKHCX_gd(bh, kjq, zrzx, gsfile, m_arrayBGDYSX, axSpreadsheet, pro);
						calExcel(bh, m_arrayBGDYSX, axSpreadsheet, type, gsfile);
					}
				}
				// The spreadsheet is redrawn once the fill is done.
				axSpreadsheet.Invalidate();
			});
		}

		/// <summary>
		/// 保存：表格的数据按 ProcessKHSJCJ 的调用存进本期的 _khsj_k/_khsj_r（收入为 _hisdata_k/_hisdata_r）
		/// </summary>
		private void buttonSave_Click(object sender, EventArgs e)
		{
			if (Report("no") == "")
				return;
			// Uses the list from the last Compute, which is empty before any Compute.
			ClassBBSave.SaveSpreadToTable(textDate.Text, Report("no"), Report("type"), Report("fpfs"), "", m_arrayBGDYSX, axSpreadsheet);
		}

		/// <summary>
		/// 批量生成：从开始日期到结束日期，每天的表存进 _BGXX 并保存数据（ProcessKHSJCJ）
		/// </summary>
		private void buttonBatch_Click(object sender, EventArgs e)
		{
			if (Report("no") == "")
				return;
			// Dates are copied before the job starts, and the range runs from textDate to
			// textDateTo.
			string bh = Report("no"), dateFrom = textDate.Text, dateTo = textDateTo.Text;
			FormMain.RunJob("批量生成 " + comboReport.Text, delegate(FormProgressNew pro)
			{
				processKHSJCJ(bh, dateFrom, dateTo, Global.GetTempPath(), pro, axSpreadsheet);
				axSpreadsheet.Invalidate();
			});
		}

		/// <summary>
		/// 打印预览、打印、页面设置：本窗口的表格，本期的 _BGPageSet，一个打开的连接
		/// </summary>
		private void buttonPrint_Click(object sender, EventArgs e)
		{
			if (Report("no") == "")
				return;
			// A connection is opened on each click and closed once the print call returns.
			OleDbConnection conn = Global.ConnectDB();
			if (sender == buttonPreview)
				ClassPrint.PrintPreview(axSpreadsheet.ActiveSheet, Global.str_t_BGPageSet, Report("no"), Report("type"), conn);
			else if (sender == buttonPrint)
				ClassPrint.Print(axSpreadsheet.ActiveSheet, Global.str_t_BGPageSet, Report("no"), Report("type"), conn);
			else
				ClassPrint.PrintPageSet(Global.str_t_BGPageSet, Report("no"), comboReport.Text, Report("type"), conn);
			conn.Close();
		}

		/// <summary>
		/// 删除本期数据：确认后删掉本期各表中这张报表的数据（DelTabData）
		/// </summary>
		private void buttonDelete_Click(object sender, EventArgs e)
		{
			if (Report("no") == "")
				return;
			// Only a Yes answer deletes.
			if (MessageBox.Show("删除报表 " + comboReport.Text + " 本期的数据？", "删除本期数据", MessageBoxButtons.YesNo) == DialogResult.Yes)
				Global.DelTabData(Report("no"), Report("type"));
		}
	}
}
