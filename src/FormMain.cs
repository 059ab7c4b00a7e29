using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;

namespace VELRETRO
{
	/// <summary>
	/// 主窗口：MDI 容器，菜单条 menuBar 上的菜单项按操作员权限（Global.MenuSetting）可用；
	/// 建表的任务在工作线程上运行，进度显示在 FormProgressNew 中
	/// </summary>
	public class FormMain : Form
	{
		public BarManager barManager;
		public Bar menuBar;
		public BarSubItem barSubItemSystem;
		public BarButtonItem barButtonItemCreateZT;
		public BarButtonItem barButtonItemUpdateDB;
		// 报表：考核报表、预算报表，各开一个报表窗口
		public BarSubItem barSubItemReport;
		public BarButtonItem barButtonItemReportKH;
		public BarButtonItem barButtonItemReportYS;

		public FormMain()
		{
			InitializeComponent();
			Global.SetBackGroundColorOfMDIForm(this, Color.FromArgb(58, 110, 165));
			// 菜单条上的顶层菜单常开，其下的菜单项按权限打开
			foreach (BarItem item in barManager.Items)
				if (item is BarButtonItem)
					item.Enabled = false;
			Global.MenuSetting(Global.m_strPrograme, barManager, Global.m_strOperator);
		}

		private void InitializeComponent()
		{
			barManager = new BarManager();
			menuBar = new Bar();
			barSubItemSystem = new BarSubItem();
			barButtonItemCreateZT = new BarButtonItem();
			barButtonItemUpdateDB = new BarButtonItem();

			barSubItemSystem.Caption = "系统维护";
			barSubItemSystem.Name = "barSubItemSystem";
			barButtonItemCreateZT.Caption = "创建本期数据表";
			barButtonItemCreateZT.Name = "barButtonItemCreateZT";
			barButtonItemCreateZT.ItemClick += new ItemClickEventHandler(barButtonItemCreateZT_ItemClick);
			barButtonItemUpdateDB.Caption = "升级数据库";
			barButtonItemUpdateDB.Name = "barButtonItemUpdateDB";
			barButtonItemUpdateDB.ItemClick += new ItemClickEventHandler(barButtonItemUpdateDB_ItemClick);
			barSubItemSystem.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(barButtonItemCreateZT),
				new LinkPersistInfo(barButtonItemUpdateDB)});

			menuBar.BarName = "menuBar";
			menuBar.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(barSubItemSystem)});
			barManager.Bars.Add(menuBar);
			barManager.Items.AddRange(new BarItem[] {
				barSubItemSystem, barButtonItemCreateZT, barButtonItemUpdateDB});

			// 报表
			barSubItemReport = new BarSubItem();
			barButtonItemReportKH = new BarButtonItem();
			barButtonItemReportYS = new BarButtonItem();
			barSubItemReport.Caption = "报表";
			barSubItemReport.Name = "barSubItemReport";
			barButtonItemReportKH.Caption = "考核报表";
			barButtonItemReportKH.Name = "barButtonItemReportKH";
			barButtonItemReportKH.ItemClick += new ItemClickEventHandler(barButtonItemReportKH_ItemClick);
			barButtonItemReportYS.Caption = "预算报表";
			barButtonItemReportYS.Name = "barButtonItemReportYS";
			barButtonItemReportYS.ItemClick += new ItemClickEventHandler(barButtonItemReportYS_ItemClick);
			barSubItemReport.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(barButtonItemReportKH),
				new LinkPersistInfo(barButtonItemReportYS)});
			menuBar.LinksPersistInfo.Add(new LinkPersistInfo(barSubItemReport));
			barManager.Items.AddRange(new BarItem[] {
				barSubItemReport, barButtonItemReportKH, barButtonItemReportYS});

			IsMdiContainer = true;
			ClientSize = new Size(1024, 700);
			Text = "医院成本核算 - " + Global.m_strZT + " " + Global.m_strDate;
			WindowState = FormWindowState.Maximized;
			barManager.Form = this;
		}

		/// <summary>
		/// 菜单任务：在工作线程上运行，进度显示在 Global.formProgress 中，任务结束后窗口显示完成并自己关闭
		/// </summary>
		public static void RunJob(string prompt, Action<FormProgressNew> job)
		{
			FormProgressNew pro = Global.formProgress = new FormProgressNew();
			pro.LoadData(prompt);
			pro.Show();
			Thread t = new Thread(delegate() { job(pro); pro.m_bClose = true; });
			pro.m_thread = t;
			t.Start();
		}

		private void barButtonItemCreateZT_ItemClick(object sender, ItemClickEventArgs e)
		{
			Global.CreatZT(true);
		}

		/// <summary>
		/// 升级数据库：UpdateDateBase 自己开进度窗口，在界面线程上运行
		/// </summary>
		private void barButtonItemUpdateDB_ItemClick(object sender, ItemClickEventArgs e)
		{
			Global.UpdateDateBase();
		}

		/// <summary>
		/// 考核报表、预算报表：报表窗口（ClassKHCacu / ClassYSCacu）
		/// </summary>
		private void barButtonItemReportKH_ItemClick(object sender, ItemClickEventArgs e)
		{
			new FormReport(false) { MdiParent = this }.Show();
		}

		private void barButtonItemReportYS_ItemClick(object sender, ItemClickEventArgs e)
		{
			new FormReport(true) { MdiParent = this }.Show();
		}
	}
}
