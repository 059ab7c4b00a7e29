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
		public BarSubItem barSubItemCost;
		public BarButtonItem barButtonItemXMCB;
		public BarButtonItem barButtonItemYPCB;
		public BarButtonItem barButtonItemWLCB;
		public BarButtonItem barButtonItemBZCB;
		public BarButtonItem barButtonItemSRDZB;
		public BarButtonItem barButtonItemKH;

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

			// 成本核算：项目、药品、物料、病种成本，收入定义表，绩效考核部门及人员
			barSubItemCost = new BarSubItem();
			barSubItemCost.Caption = "成本核算";
			barSubItemCost.Name = "barSubItemCost";
			barButtonItemXMCB = CostItem("项目成本分配", "barButtonItemXMCB", pro => Global.PrcessXMCB(pro));
			barButtonItemYPCB = CostItem("药品成本分配", "barButtonItemYPCB", pro => Global.PrcessYPCB(pro));
			barButtonItemWLCB = CostItem("物料成本分配", "barButtonItemWLCB", pro => Global.PrcessWLCB(pro));
			barButtonItemBZCB = CostItem("病种成本分配", "barButtonItemBZCB", pro => Global.PrcessBZCB(pro));
			barButtonItemSRDZB = CostItem("处理收入定义表", "barButtonItemSRDZB", pro => Global.ChangeSRDZB());
			barButtonItemKH = CostItem("处理绩效考核部门及人员相关表", "barButtonItemKH", pro => Global.RefreshXT_KH(Global.m_strDate, Global.m_strZT));
			menuBar.LinksPersistInfo.Add(new LinkPersistInfo(barSubItemCost));
			barManager.Items.Add(barSubItemCost);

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

		/// <summary>
		/// 成本核算下的一个菜单项：点击后在工作线程上运行任务
		/// </summary>
		private BarButtonItem CostItem(string caption, string name, Action<FormProgressNew> job)
		{
			BarButtonItem item = new BarButtonItem();
			item.Caption = caption;
			item.Name = name;
			item.ItemClick += delegate { RunJob(caption, job); };
			barSubItemCost.LinksPersistInfo.Add(new LinkPersistInfo(item));
			barManager.Items.Add(item);
			return item;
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
	}
}
