/*
 * Shows a modal chooser that lists batches (type letter, report source, month) from a caller's
 * query, plus the allocation schemes found in the two ratio tables, and hands the checked batches
 * and the chosen scheme to a job. The factory methods build the batch query either for the three
 * accounting-data tables or for _zc_R. The constructor runs that query through Select with
 * positional parameters and keeps one CBGCL per list row. On OK it closes the dialog and starts
 * the job on a worker thread through FormMain.RunJob. With a null query, only the scheme box and
 * the buttons are shown.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;

namespace VELRETRO
{
	/// <summary>
	/// 分配处理的选择窗口：本期的报表批次（勾选）和分配方案（zc_bh）；
	/// 确定时由勾选的行生成 CBGCL 的 ArrayList，在工作线程上运行任务（FormMain.RunJob）
	/// </summary>
	public class FormChooseBG : Form
	{
		public CheckedListBox listBG = new CheckedListBox();
		public ComboBox comboZC = new ComboBox();
		public Button buttonOK = new Button();
		/// <summary>
		/// Holds one CBGCL per list row, in the same order, so a checked index in listBG is also
		/// the index into this list.
		/// </summary>
		private ArrayList m_aBG = new ArrayList();
		/// <summary>
		/// Receives the checked batches, the scheme text and the progress window, and is called off
		/// the UI thread.
		/// </summary>
		private Action<ArrayList, string, FormProgressNew> m_job;

		/// <summary>
		/// sql 列出批次（类型 Y/K/R、报表来源 bgly、月份），为 null 时只选方案；
		/// 其中的 ? 依次取 args
		/// </summary>
		public FormChooseBG(string caption, string sql, object[] args, Action<ArrayList, string, FormProgressNew> job)
		{
			m_job = job;
			Text = caption;
			// The short height is for the scheme-only form; both buttons are placed 35 pixels
			// above whichever bottom is chosen.
			ClientSize = new Size(420, sql == null ? 80 : 360);
			StartPosition = FormStartPosition.CenterParent;
			comboZC.DropDownStyle = ComboBoxStyle.DropDownList;
			comboZC.SetBounds(10, 10, 400, 24);
			foreach (DataRow r in Select("select zc_bh from" + Global.str_t_fpbl + "union select zc_bh from" + Global.str_t_fpyjbl + "order by 1").Rows)
				comboZC.Items.Add(Global.o2s(r[0]).Trim());
			if (comboZC.Items.Count > 0)
				comboZC.SelectedIndex = 0;
			Controls.Add(comboZC);
			if (sql != null)
			{
				listBG.SetBounds(10, 40, 400, 270);
				listBG.CheckOnClick = true;
				// The caller's query is wrapped as a derived table; the fourth column is the
				// largest name found for the report number, or null when none matches.
				foreach (DataRow r in Select("select b.lx, b.bgly, b.ny, (select max(mc) from" + Global.str_t_bggl + "where no=b.bgly) from (" + sql + ") b order by b.bgly, b.ny", args).Rows)
				{
					CBGCL bg = new CBGCL();
					bg.m_sType = Global.o2s(r[0]);
					bg.m_sBH = Global.o2s(r[1]).Trim();
					bg.m_sDate = Global.o2s(r[2]);
					bg.m_sBM = Global.o2s(r[3]).Trim();
					m_aBG.Add(bg);
					listBG.Items.Add(bg.m_sType + "  " + bg.m_sBH + "  " + bg.m_sBM + "  " + bg.m_sDate);
				}
				Controls.Add(listBG);
			}
			buttonOK.Text = "确定";
			buttonOK.SetBounds(250, ClientSize.Height - 35, 75, 25);
			buttonOK.Click += new EventHandler(buttonOK_Click);
			Controls.Add(buttonOK);
			Button buttonCancel = new Button();
			buttonCancel.Text = "取消";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds(335, ClientSize.Height - 35, 75, 25);
			Controls.Add(buttonCancel);
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
		}

		/// <summary>
		/// 本期核算数据的批次：_HSSJ_Y/_K/_R 中类型为 type、处理标志为 sfcl 的报表来源和月份
		/// </summary>
		public static FormChooseBG ForHSSJ(string caption, string type, int sfcl, Action<ArrayList, string, FormProgressNew> job)
		{
			string sql = "";
			string[] tables = { Global.str_t_hssj_Y, Global.str_t_hssj_K, Global.str_t_hssj_R };
			for (int i = 0; i < 3; i++)
				sql += (i == 0 ? "" : " union ") + "select distinct '" + "YKR"[i] + "' as lx, bgly, substring(datetime,1,6) as ny from"
					+ tables[i] + "where type=? and sfcl=?";
			// OleDb placeholders are positional, so type and sfcl repeat once per select, in the
			// order the marks appear.
			return new FormChooseBG(caption, sql, new object[] { type, sfcl, type, sfcl, type, sfcl }, job);
		}

		/// <summary>
		/// 已分配到 _zc_R 的批次（报表来源和月份）
		/// </summary>
		public static FormChooseBG ForZC_R(string caption, Action<ArrayList, string, FormProgressNew> job)
		{
			return new FormChooseBG(caption, "select distinct '' as lx, bgly, substring(datetime,1,6) as ny from" + Global.str_t_zc_R, new object[0], job);
		}

		private static DataTable Select(string sql, params object[] args)
		{
			OleDbConnection conn = Global.ConnectDB();
			OleDbCommand cmd = new OleDbCommand(sql, conn);
			// Parameters are added in args order, matching the ? marks from left to right.
			foreach (object o in args)
				cmd.Parameters.Add(new OleDbParameter("?", o));
			DataTable table = new DataTable();
			new OleDbDataAdapter(cmd).Fill(table);
			conn.Close();
			return table;
		}

		/// <summary>
		/// 勾选的批次生成 CBGCL 列表，和所选方案一起交给任务；没有勾选时提示，不运行
		/// </summary>
		public void buttonOK_Click(object sender, EventArgs e)
		{
			ArrayList aBG = new ArrayList();
			// With a null query listBG was never filled, so nothing is checked and aBG stays
			// empty; the test below lets that case through because listBG is not on the form.
			foreach (int i in listBG.CheckedIndices)
				aBG.Add(m_aBG[i]);
			if (Controls.Contains(listBG) && aBG.Count == 0)
			{
				MessageBox.Show("没有选择要处理的报表");
				return;
			}
			string zc = Global.o2s(comboZC.SelectedItem);
			// Setting DialogResult ends the modal loop once this handler returns; the closure has
			// already captured aBG and zc, so the job sees the selection as it was at OK.
			DialogResult = DialogResult.OK;
			FormMain.RunJob(Text, pro => m_job(aBG, zc, pro));
		}
	}
}
