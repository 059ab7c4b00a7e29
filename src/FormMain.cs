using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;

namespace VELRETRO
{
	/// <summary>
	/// 主窗口：MDI 容器，菜单条 menuBar 上的菜单项按操作员权限（Global.MenuSetting）可用；
	/// 每个菜单项在工作线程上运行一个任务，进度显示在 FormProgressNew 中
	/// </summary>
	public class FormMain : Form
	{
		public BarManager barManager;
		public Bar menuBar;
		public BarSubItem barSubItemSystem;
		public BarButtonItem barButtonItemCreateZT;
		public BarButtonItem barButtonItemUpdateDB;
		public BarButtonItem barButtonItemExit;

		public FormMain()
		{
			InitializeComponent();
			Global.SetBackGroundColorOfMDIForm(this, Color.FromArgb(58, 110, 165));
			foreach (BarItem item in barManager.Items)
				item.Enabled = false;
			Global.MenuSetting(Global.m_strPrograme, barManager, Global.m_strOperator);
			barButtonItemExit.Enabled = true;
		}

		private void InitializeComponent()
		{
			barManager = new BarManager();
			menuBar = new Bar();
			barSubItemSystem = new BarSubItem();
			barButtonItemCreateZT = new BarButtonItem();
			barButtonItemUpdateDB = new BarButtonItem();
			barButtonItemExit = new BarButtonItem();

			barSubItemSystem.Caption = "系统维护";
			barSubItemSystem.Name = "barSubItemSystem";
			barButtonItemCreateZT.Caption = "创建本期数据表";
			barButtonItemCreateZT.Name = "barButtonItemCreateZT";
			barButtonItemCreateZT.ItemClick += new ItemClickEventHandler(barButtonItemCreateZT_ItemClick);
			barButtonItemUpdateDB.Caption = "升级数据库";
			barButtonItemUpdateDB.Name = "barButtonItemUpdateDB";
			barButtonItemUpdateDB.ItemClick += new ItemClickEventHandler(barButtonItemUpdateDB_ItemClick);
			barButtonItemExit.Caption = "退出";
			barButtonItemExit.Name = "barButtonItemExit";
			barButtonItemExit.ItemClick += new ItemClickEventHandler(barButtonItemExit_ItemClick);
			barSubItemSystem.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(barButtonItemCreateZT),
				new LinkPersistInfo(barButtonItemUpdateDB),
				new LinkPersistInfo(barButtonItemExit)});

			menuBar.BarName = "menuBar";
			menuBar.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(barSubItemSystem)});
			barManager.Bars.Add(menuBar);
			barManager.Items.AddRange(new BarItem[] {
				barSubItemSystem, barButtonItemCreateZT, barButtonItemUpdateDB, barButtonItemExit});

			IsMdiContainer = true;
			ClientSize = new Size(1024, 700);
			Text = "医院成本核算 - " + Global.m_strZT + " " + Global.m_strDate;
			WindowState = FormWindowState.Maximized;
			barManager.Form = this;
		}

		/// <summary>
		/// 在工作线程上运行任务，结束时置 m_bClose
		/// </summary>
		public FormProgressNew RunJob(string caption, ThreadStart job)
		{
			FormProgressNew progress = new FormProgressNew();
			progress.LoadData(caption);
			progress.m_thread = new Thread(delegate()
			{
				job();
				progress.m_bClose = true;
			});
			progress.Show();
			progress.m_thread.Start();
			return progress;
		}

		private void barButtonItemCreateZT_ItemClick(object sender, ItemClickEventArgs e)
		{
			Global.CreatZT(true);
		}

		private void barButtonItemUpdateDB_ItemClick(object sender, ItemClickEventArgs e)
		{
			RunJob("正在升级数据库，请稍候……", new ThreadStart(Global.UpdateDateBase));
		}

		private void barButtonItemExit_ItemClick(object sender, ItemClickEventArgs e)
		{
			Close();
		}
	}
}
