/*
 * Builds the MDI main window and its DevExpress menu bar: system and month-end items, report
 * windows, cost-accounting jobs, and one item per plugin method found in DLLs beside the program.
 * Every button item starts disabled, and Global.MenuSetting then enables the ones the operator may
 * use. Long jobs go through RunJob, which shows a FormProgressNew and runs the job on a new thread
 * that flags the window when it ends. Cost items either run a job directly or first open a fresh
 * FormChooseBG. Dialog is a small helper that stacks given controls over an OK button.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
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
		public BarButtonItem barButtonItemCalcuDataTotal, barButtonItemSetHSSJTotal, barButtonItemCJZZ, barButtonItemConvertData, barButtonItemRegister;
		public BarSubItem barSubItemMyMenu;
		// 报表：考核报表、预算报表，各开一个报表窗口
		public BarSubItem barSubItemReport;
		public BarButtonItem barButtonItemReportKH;
		public BarButtonItem barButtonItemReportYS;
		public BarSubItem barSubItemCost;
		public BarButtonItem barButtonItemXMCB;
		public BarButtonItem barButtonItemYPCB;
		public BarButtonItem barButtonItemWLCB;
		public BarButtonItem barButtonItemBZCB;
		public BarButtonItem barButtonItemSRDZB;
		public BarButtonItem barButtonItemKH;
		public BarButtonItem barButtonItemProcessZC, barButtonItemZC_FB_CB, barButtonItemZC_FB_FZ, barButtonItemZC_FB_JJXY, barButtonItemZC_FB_KN;
		public BarButtonItem barButtonItemZC_DEL_CB, barButtonItemZC_DEL_FZ, barButtonItemZC_DEL_JJXY, barButtonItemZC_DEL_KN;
		public BarButtonItem barButtonItemProcessSR, barButtonItemSR_DEL, barButtonItemClearFTZC, barButtonItemCleanFTZC;

		public FormMain()
		{
			InitializeComponent();
			// InitializeMonthEnd appends to barSubItemSystem, menuBar and barManager, so it must
			// run after InitializeComponent has created them.
			InitializeMonthEnd();
			Global.SetBackGroundColorOfMDIForm(this, Color.FromArgb(58, 110, 165));
			// 菜单条上的顶层菜单常开，其下的菜单项按权限打开
			foreach (BarItem item in barManager.Items)
				if (item is BarButtonItem)
					item.Enabled = false;
			// MenuSetting runs last, so it finds every item, plugin items included, already
			// created and disabled.
			Global.MenuSetting(Global.m_strPrograme, barManager, Global.m_strOperator);
		}

		/// <summary>
		/// Builds the system, report and cost menus. Cost items are linked under barSubItemCost by
		/// CostItem as they are created, so the menu order is the order of the calls. The two
		/// cleanup items pass a null query, so their chooser asks only for a scheme and the job
		/// ignores the batch list.
		/// </summary>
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
			// 成本核算：支出、收入的分配及撤销，分配方案设置的清理（批次和方案在 FormChooseBG 中选）；项目、药品、物料、病种成本，收入定义表，绩效考核部门及人员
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
		/// 月末与维护的菜单项（系统维护下），以及“二次开发”菜单：程序目录下每个 DLL 里命名空间 VELRETRO 中有
		/// ClsGetMenuAndEx 的类，其返回的每一项 object[] { 菜单标题, 方法名 } 成为一个菜单项，点击时由 ClsDo 调用该方法
		/// </summary>
		private void InitializeMonthEnd()
		{
			// These items get a caption and a handler but no Name.
			barButtonItemCalcuDataTotal = NewItem("计算数据", barButtonItemCalcuDataTotal_ItemClick);
			barButtonItemSetHSSJTotal = NewItem("核算数据合计", barButtonItemSetHSSJTotal_ItemClick);
			barButtonItemCJZZ = NewItem("凭证转账", barButtonItemCJZZ_ItemClick);
			barButtonItemConvertData = NewItem("数据转换", barButtonItemConvertData_ItemClick);
			barButtonItemRegister = NewItem("注册", barButtonItemRegister_ItemClick);
			barSubItemSystem.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
				new LinkPersistInfo(barButtonItemCalcuDataTotal),
				new LinkPersistInfo(barButtonItemSetHSSJTotal),
				new LinkPersistInfo(barButtonItemCJZZ),
				new LinkPersistInfo(barButtonItemConvertData),
				new LinkPersistInfo(barButtonItemRegister)});
			barManager.Items.AddRange(new BarItem[] {
				barButtonItemCalcuDataTotal, barButtonItemSetHSSJTotal, barButtonItemCJZZ, barButtonItemConvertData, barButtonItemRegister});

			barSubItemMyMenu = new BarSubItem();
			barSubItemMyMenu.Caption = "二次开发";
			menuBar.LinksPersistInfo.Add(new LinkPersistInfo(barSubItemMyMenu));
			barManager.Items.Add(barSubItemMyMenu);
			// Each entry keeps caption, method name and DLL path; the click handler finds entries
			// by caption in Global.m_myMenu.
			ArrayList myMenu = new ArrayList();
			// Every DLL in the program folder is scanned, and each pair it returns becomes a
			// button item under 二次开发.
			foreach (string fn in Directory.GetFiles(Global.GetExePath(), "*.dll"))
				foreach (object[] items in Global.ClsGetMenuAndEx(fn, "VELRETRO"))
				{
					myMenu.Add(new object[] { items[0], items[1], fn });
					BarButtonItem item = NewItem(Global.o2s(items[0]), barButtonItemMyMenu_ItemClick);
					barSubItemMyMenu.LinksPersistInfo.Add(new LinkPersistInfo(item));
					barManager.Items.Add(item);
				}
			Global.m_myMenu = myMenu.ToArray();
		}

		private static BarButtonItem NewItem(string caption, ItemClickEventHandler click)
		{
			BarButtonItem item = new BarButtonItem();
			item.Caption = caption;
			item.ItemClick += click;
			return item;
		}

		/// <summary>
		/// 最简对话框：控件自上而下排列，下面一个“确定”按钮；按了确定返回 true
		/// </summary>
		public static bool Dialog(string title, params Control[] controls)
		{
			using (Form f = new Form())
			{
				Button ok = new Button();
				ok.Text = "确定";
				ok.DialogResult = DialogResult.OK;
				ok.Dock = DockStyle.Bottom;
				f.Text = title;
				f.AcceptButton = ok;
				f.StartPosition = FormStartPosition.CenterScreen;
				// Height is 30 for the button plus 24 per control, so the four-control
				// registration dialog gets 126.
				f.ClientSize = new Size(360, 30 + 24 * controls.Length);
				// Top-docked controls laid out later sit lower, and the last one added is
				// uppermost, so adding in reverse puts controls[0] at the top and keeps the given
				// order.
				for (int i = controls.Length - 1; i >= 0; i--)
				{
					controls[i].Dock = DockStyle.Top;
					f.Controls.Add(controls[i]);
				}
				f.Controls.Add(ok);
				return f.ShowDialog() == DialogResult.OK;
			}
		}

		/// <summary>
		/// 本期收入、支出的数据总数，显示在进度窗口中
		/// </summary>
		private void barButtonItemCalcuDataTotal_ItemClick(object sender, ItemClickEventArgs e)
		{
			// Both totals run in one job, income first, and share one progress window.
			RunJob("正在计算数据....", pro =>
			{
				Global.CalcuDataTotal("收入", Global.m_strDate, Global.m_strZT, pro);
				Global.CalcuDataTotal("支出", Global.m_strDate, Global.m_strZT, pro);
			});
		}

		/// <summary>
		/// 选一张报表（本期报表管理），生成它的收入、支出合计表 _SR_R_Total、_ZC_R_Total
		/// </summary>
		private void barButtonItemSetHSSJTotal_ItemClick(object sender, ItemClickEventArgs e)
		{
			ComboBox box = new ComboBox();
			box.Name = "comboBoxBG";
			box.DropDownStyle = ComboBoxStyle.DropDownList;
			// Each item is the report number and name separated by two spaces; GetCodeFromText
			// takes the number back out.
			Global.FillComboBox(box, "select no+'  '+mc from " + Global.str_t_bggl + " order by no");
			if (!Dialog("报表", box) || box.SelectedItem == null)
				return;
			string bh = Global.GetCodeFromText(Global.o2s(box.SelectedItem));
			// Both totals are built on the UI thread, with no progress window.
			Global.SetHSSJ_SR_R(bh);
			Global.SetHSSJ_ZC_R(bh);
		}

		private void barButtonItemCJZZ_ItemClick(object sender, ItemClickEventArgs e)
		{
			RunJob("凭证转账", pro => Global.CJZZAc990(pro));
		}

		private void barButtonItemConvertData_ItemClick(object sender, ItemClickEventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			if (dlg.ShowDialog() == DialogResult.OK)
				ConvertData(dlg.FileName);
		}

		/// <summary>
		/// 数据转换：源、目标数据库取登录设置（GetDBConfigure），逐行执行转换脚本；完成后连接回到本程序的数据库
		/// </summary>
		public void ConvertData(string file)
		{
			// 0 means both databases are configured and -1 means the target is missing; any other
			// value is reported as the source.
			int ret = ClassConvertData.GetDBConfigure();
			if (ret != 0)
			{
				MessageBox.Show(ret == -1 ? "目标数据库未配置" : "源数据库未配置");
				return;
			}
			ArrayList sasql = new ArrayList();
			// Blank lines are dropped; every other line is kept as written, leading spaces
			// included.
			foreach (string line in File.ReadAllLines(file))
				if (line.Trim() != "")
					sasql.Add(line);
			string datefrom = "", dateto = "";
			// The date range is read here, on the UI thread, before the job starts.
			Global.GetCurDateRange(ref datefrom, ref dateto);
			RunJob("正在转换数据....", pro =>
			{
				ClassConvertData.Exec_Formula(true, sasql, datefrom, dateto, Global.m_strDateD, Global.m_strZT, null, null, pro);
				Global.GetConnStringFromReg();
			});
		}

		/// <summary>
		/// 注册：显示本机的机器码（GetEncodeName），保存用户录入的注册码
		/// </summary>
		private void barButtonItemRegister_ItemClick(object sender, ItemClickEventArgs e)
		{
			TextBox code = new TextBox();
			code.Name = "textBoxEncodeName";
			code.ReadOnly = true;
			code.Text = Global.GetEncodeName();
			TextBox regCode = new TextBox();
			regCode.Name = "textBoxRegCode";
			regCode.Text = Global.GetProfileValue("注册信息", "注册码", "").ToString();
			Label label = new Label();
			label.Text = "注册码";
			Label labelCode = new Label();
			labelCode.Text = "机器码";
			if (Dialog("注册", labelCode, code, label, regCode))
				Global.SetProfileValue("注册信息", "注册码", regCode.Text);
		}

		private void barButtonItemMyMenu_ItemClick(object sender, ItemClickEventArgs e)
		{
			// Clicks on captions that IsMyDefMenuItem rejects do nothing.
			if (!Global.IsMyDefMenuItem(e.Item.Caption))
				return;
			// Every entry with this caption is invoked, so if two DLLs offer the same caption,
			// both methods run.
			foreach (object[] items in Global.m_myMenu)
				if (Global.o2s(items[0]) == e.Item.Caption)
					Global.ClsDo(Global.o2s(items[2]), "VELRETRO", Global.o2s(items[1]), null);
		}

		/// <summary>
		/// 菜单任务：在工作线程上运行，进度显示在 Global.formProgress 中，任务结束后窗口显示完成并自己关闭
		/// </summary>
		public static void RunJob(string prompt, Action<FormProgressNew> job)
		{
			// The window is also stored in Global.formProgress, replacing any earlier one.
			FormProgressNew pro = Global.formProgress = new FormProgressNew();
			pro.LoadData(prompt);
			pro.Show();
			// m_bClose is set only after job returns; it is how the window learns that the job has
			// ended.
			Thread t = new Thread(delegate() { job(pro); pro.m_bClose = true; });
			pro.m_thread = t;
			t.Start();
		}

		/// <summary>
		/// 成本核算下的一个菜单项：点击后在工作线程上运行任务
		/// </summary>
		private BarButtonItem CostItem(string caption, string name, Action<FormProgressNew> job)
		{
			// The caption doubles as the progress prompt.
			return CostItem(caption, name, (s, e) => RunJob(caption, job));
		}

		/// <summary>
		/// 成本核算下的一个菜单项：点击时打开 chooser 给出的选择窗口
		/// </summary>
		private BarButtonItem CostItem(string caption, string name, Func<FormChooseBG> chooser)
		{
			// A new chooser is built on each click, so its lists are queried afresh; this window
			// is its owner.
			return CostItem(caption, name, (s, e) => chooser().ShowDialog(this));
		}

		private BarButtonItem CostItem(string caption, string name, ItemClickEventHandler click)
		{
			BarButtonItem item = new BarButtonItem();
			item.Caption = caption;
			item.Name = name;
			item.ItemClick += click;
			// Items go under 成本核算 in call order and into barManager.Items, so the constructor's
			// disabling loop covers them.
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

		/// <summary>
		/// 考核报表、预算报表：报表窗口（ClassKHCacu / ClassYSCacu）
		/// </summary>
		private void barButtonItemReportKH_ItemClick(object sender, ItemClickEventArgs e)
		{
			// false selects the assessment calculators and true, below, the budget ones.
			new FormReport(false) { MdiParent = this }.Show();
		}

		private void barButtonItemReportYS_ItemClick(object sender, ItemClickEventArgs e)
		{
			new FormReport(true) { MdiParent = this }.Show();
		}
	}
}
