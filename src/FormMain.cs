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
		public BarButtonItem barButtonItemProcessZC, barButtonItemZC_FB_CB, barButtonItemZC_FB_FZ, barButtonItemZC_FB_JJXY, barButtonItemZC_FB_KN;
		public BarButtonItem barButtonItemZC_DEL_CB, barButtonItemZC_DEL_FZ, barButtonItemZC_DEL_JJXY, barButtonItemZC_DEL_KN;
		public BarButtonItem barButtonItemProcessSR, barButtonItemSR_DEL, barButtonItemClearFTZC, barButtonItemCleanFTZC;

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

			// 成本核算：支出、收入的分配及撤销，分配方案设置的清理；批次和方案在 FormChooseBG 中选
			barSubItemCost = new BarSubItem();
			barSubItemCost.Caption = "成本核算";
			barSubItemCost.Name = "barSubItemCost";
			barButtonItemProcessZC = CostItem("支出成本处理", "barButtonItemProcessZC", () => FormChooseBG.ForHSSJ("支出成本处理", "支出", 0, Global.ProcessZC));
			barButtonItemZC_FB_CB = CostItem("处理已经归集成本", "barButtonItemZC_FB_CB", () => FormChooseBG.ForHSSJ("处理已经归集成本", "支出", 0, Global.ProcessZC_FB_CB));
			barButtonItemZC_FB_FZ = CostItem("辅助成本", "barButtonItemZC_FB_FZ", () => FormChooseBG.ForZC_R("辅助成本", Global.ProcessZC_FB_FZ));
			barButtonItemZC_FB_JJXY = CostItem("间接效益成本", "barButtonItemZC_FB_JJXY", () => FormChooseBG.ForZC_R("间接效益成本", Global.ProcessZC_FB_JJXY));
			barButtonItemZC_FB_KN = CostItem("科内转移", "barButtonItemZC_FB_KN", () => FormChooseBG.ForZC_R("科内转移", Global.ProcessZC_FB_KN));
			barButtonItemZC_DEL_CB = CostItem("撤销支出分配数据", "barButtonItemZC_DEL_CB", () => FormChooseBG.ForHSSJ("撤销支出分配数据", "支出", 1, Global.ProcessZC_DEL_CB));
			barButtonItemZC_DEL_FZ = CostItem("撤销辅助分配数据", "barButtonItemZC_DEL_FZ", () => FormChooseBG.ForZC_R("撤销辅助分配数据", Global.ProcessZC_DEL_FZ));
			barButtonItemZC_DEL_JJXY = CostItem("撤销间接效益分配数据", "barButtonItemZC_DEL_JJXY", () => FormChooseBG.ForZC_R("撤销间接效益分配数据", Global.ProcessZC_DEL_JJXY));
			barButtonItemZC_DEL_KN = CostItem("撤销科内转移数据", "barButtonItemZC_DEL_KN", () => FormChooseBG.ForZC_R("撤销科内转移数据", Global.ProcessZC_DEL_KN));
			barButtonItemProcessSR = CostItem("处理收入数据", "barButtonItemProcessSR", () => FormChooseBG.ForHSSJ("处理收入数据", "收入", 0, Global.ProcessSR));
			barButtonItemSR_DEL = CostItem("清除收入分配数据", "barButtonItemSR_DEL", () => FormChooseBG.ForHSSJ("清除收入分配数据", "收入", 1, Global.ProcessSR_DEL));
			barButtonItemClearFTZC = CostItem("清除分配依据中的作废项", "barButtonItemClearFTZC", () => new FormChooseBG("清除分配依据中的作废项", null, null,
				(aBG, zc, pro) => Global.ClearFTZC_ZC(Global.m_strZT, Global.m_strDate, zc, pro)));
			barButtonItemCleanFTZC = CostItem("清除分配依据中的不存在项", "barButtonItemCleanFTZC", () => new FormChooseBG("清除分配依据中的不存在项", null, null,
				(aBG, zc, pro) => Global.CleanFTZC_ZC(Global.m_strZT, Global.m_strDate, zc, pro)));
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
		/// 成本核算下的一个菜单项：点击时打开 chooser 给出的选择窗口
		/// </summary>
		private BarButtonItem CostItem(string caption, string name, Func<FormChooseBG> chooser)
		{
			BarButtonItem item = new BarButtonItem();
			item.Caption = caption;
			item.Name = name;
			item.ItemClick += delegate { chooser().ShowDialog(this); };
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
