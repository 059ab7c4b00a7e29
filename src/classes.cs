/*
 * Holds small data classes used elsewhere in the program, a fixed-size string stack, a Chinese
 * text provider for the DevExpress print preview, and a period carry-over routine for stock.
 * ClassWLGL.SJJZ works out the next period, shows a progress form and starts sjjz on a background
 * thread. sjjz creates the next period's tables and fills a temporary table with signed quantity
 * and amount rows from the opening balances and from each kind of document. It then writes the
 * grouped totals into the next period's stock table and advances the current period. The thread
 * and SJJZ share the static fields formProgress and m_strNextkjq, so SJJZ sets both before it
 * starts the thread.
 */
using System;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Localization;
using System.Collections;


namespace VELRETRO
{
	public class MyMsg
	{
		/// <summary>
		/// 0x400 is the Windows WM_USER base, so the custom message ids below are offsets from it
		/// and stay clear of system message numbers.
		/// </summary>
		public const Int32 USER = 0x400;
		public const int WM_SELCHANGE = USER + 101;
		public const int WM_ONMenu = USER + 102;
	}
	/*
	 * TreeView结点标签对应的类
	 */
	public class CKMTag
	{
		public string zrzxno;
		public string zrzxsx;
		public string zrzxsxz; //责任中心顺序main

		public string grno;
		public string grsx;
		public string grsxz;  //个人顺序

		public string sz;
		public string szno;
		public string szsx;
		public string szsxz; //上级
		public CKMTag()
		{
			zrzxno = null;
			zrzxsx = null;
			zrzxsxz = null;
			grno = null;
			grsx = null;
			grsxz = null;
			sz = null;
			szno = null;
			szsx = null;
			szsxz = null;
		}
		/// <summary>
		/// Copies every field reference one for one; the fields are immutable strings, so later
		/// changes to either tag do not affect the other.
		/// </summary>
		public CKMTag(CKMTag a)
		{
			zrzxno = a.zrzxno;
			zrzxsx = a.zrzxsx;
			zrzxsxz = a.zrzxsxz;
			grno = a.grno;
			grsx = a.grsx;
			grsxz = a.grsxz;
			sz = a.sz;
			szno = a.szno;
			szsx = a.szsx;
			szsxz = a.szsxz;
		}
		/// <summary>
		/// A non-null argument that is not a CKMTag throws InvalidCastException; a null argument
		/// passes the cast and then throws NullReferenceException at the first field read.
		/// </summary>
		public CKMTag(object b)
		{
			CKMTag a = (CKMTag)b;
			zrzxno = a.zrzxno;
			zrzxsx = a.zrzxsx;
			zrzxsxz = a.zrzxsxz;
			grno = a.grno;
			grsx = a.grsx;
			grsxz = a.grsxz;
			sz = a.sz;
			szno = a.szno;
			szsx = a.szsx;
			szsxz = a.szsxz;
		}
	}

  
	/*
	 * 表格变化节点
	 */
	public class CSelection
	{
		public Int32 start;
		public Int32 length;
		public string sRtf;
		public CSelection()
		{
			start = 0;
			length = 0;
			sRtf = null;
		}
	}

	public class CStack
	{
		/// <summary>
		/// Index of the most recently pushed item; slot 0 is never written, so 0 means the stack is
		/// empty.
		/// </summary>
		private Int32 top = 0;
		public string[] s = new string[500];
		//入栈
		public bool push(string x)
		{
			// Fails once top reaches 499, so the stack holds at most 499 items in slots 1 to 499.
			if (top < 500 - 1)
			{
				top++;
				s[top] = x;
				return true;
			}
			else
			{//栈满
				return false;
			}
		}
		//出栈
		public string pop()
		{
			// When the stack is empty, it returns a fixed sentinel string instead of throwing, so
			// callers must compare against that string.
			if (top > 0)
			{
				// Decrements first, so top + 1 is the slot of the item being removed.
				top--;
				return s[top + 1];
			}
			else
			{
				return "^&*%$#";
			}
		}
		/// <summary>
		/// Only resets the index; old strings stay in the array until later pushes overwrite them.
		/// </summary>
		public bool SetNull()
		{
			top = 0;
			return true;
		}

		/// <summary>
		/// Reads the top item without removing it and uses the same sentinel as pop when the stack
		/// is empty.
		/// </summary>
		public string topStack()
		{
			if (top <= 0) return "^&*%$#";
			else return s[top];
		}
	}

	public class CXMCBFormula    //作为从ZB_XMCBFORMULA表中传入的参数类型
	{
		public string bgly;
		public string xmbm;
		public string zrzx;
		public string formula;
		public string fpyj;	//分配依据 [分摊类型]
		public string ls;
		public CXMCBFormula()
		{
		}
	}

	public class CBGCL
	{
		public string m_sBH;
		public string m_sBM;
		public string m_sDate;
		public string m_sType;
	}
	public class BGDYSX//报告打印属性
	{
		public string DYBH;//打印编号
		public string DYSX;//打印属性
		public string HLFX;//横纵方向
		public string BM;
		public string MC;
		public BGDYSX() { }
	}
	/// <summary>
	/// Pairs a row index, a column index and a value for one printed cell.
	/// </summary>
	public class _Cell//用于打印
	{
		public _Cell(Int32 i, Int32 j, object V)
		{
			iRow = i;
			iCol = j;
			v = V;
		}
		public Int32 iRow;
		public Int32 iCol;
		public object v;
	}

	public class ClassWLGL
	{
		static FormProgressNew formProgress;
		static string m_strNextkjq;
		public static void SJJZ(string dqsj, bool bshow)
		{
			// Keeps the first six characters of the date that Global.DateCacu returns for dqsj,
			// and uses them as the period part of the next period's table names.
			m_strNextkjq = Global.DateCacu(dqsj, 0, 1, 0).Substring(0, 6);
			formProgress = new FormProgressNew();
			formProgress.LoadData("正在创建任务数据表，请稍候……");
			formProgress.progressBar.Minimum = 0;
			if (bshow) formProgress.Show();
			// The thread is stored on the form so the form can reach the work it is showing.
			System.Threading.Thread thread = new System.Threading.Thread(sjjz);
			formProgress.m_thread = thread;
			thread.Start();
		}
		private static void sjjz()
		{
			string tempName;
			// For each entry in m_dateTable_data, creates table tb + account code + next period +
			// key, with the entry's value appended as the column definition.
			IDictionaryEnumerator ide = Global.m_dateTable_data.GetEnumerator();
			while (ide.MoveNext())
			{
				formProgress.ShowText("创建表：" + Global.o2s(ide.Key));
				Global.ExecuteSQL("Create Table tb" + Global.m_strZT + m_strNextkjq + Global.o2s(ide.Key) + " " + Global.o2s(ide.Value));
			}
			//创建存储表
			tempName = Global.GetTempTableName() + "_kc";
			// Every movement below adds a signed row here, and the final step sums these rows per
			// item and responsibility center.
			string strSql = " create table " + tempName + " (sptm varchar(50),spbm varchar(50),zrzx varchar(50),sl_qc decimal(20,5) ,je_qc decimal(20,5))";
			Global.ExecuteSQL(strSql);

			//创建商品的均价
			string tbname_wlkc = "tb" + Global.m_strZT + Global.m_strDate + "_wlkc";
			string tbname_jj = Global.GetTempTableName() + "_jg";
			strSql = " create table " + tbname_jj + " (sptm varchar(50),spbm varchar(50),jg  decimal(20,5))";
			Global.ExecuteSQL(strSql);

			// Average unit price per item over the current period, as the sum of amounts divided
			// by the sum of quantities. For example, amounts of 100, 200 and 0 with quantities of
			// 20, 80 and 0 give a price of 3.
			strSql = " insert into " + tbname_jj + " select sptm,spbm,sum(je_qc+je_rk+je_ck)/sum(sl_qc+sl_rk+sl_ck) from " + tbname_wlkc + " group by sptm,spbm ";
			Global.ExecuteSQL(strSql);

			/******************处理期初********************/
			formProgress.ShowTextNoRetrun("处理上期期初....");
			strSql = " insert into " + tempName + " select sptm,spbm,zrzx,sl_qc,je_qc from " + tbname_wlkc;
			Global.ExecuteSQL(strSql);
			formProgress.ShowText("OK");
			/******************处理入库********************/
			formProgress.ShowTextNoRetrun("处理入库单....");
			strSql = " insert into " + tempName + " select a.sptm,a.spbm,b.zrzx, spsl,spje from tb" + Global.m_strZT + Global.m_strDate + "_dj_rkd_cb a left outer join tb" + Global.m_strZT + Global.m_strDate + "_dj_rkd_zb b on a.no=b.no";
			Global.ExecuteSQL(strSql);
			formProgress.ShowText("OK");
			/******************处理退货********************/
			formProgress.ShowTextNoRetrun("处理退货单....");
			// Returns take out quantity at the average price and not at the document amount; the
			// left join leaves the amount null when an item has no price row.
			strSql = " insert into " + tempName + " select a.sptm,a.spbm,b.zrzx, -(a.spsl),-(a.spsl* c.jg ) from tb" + Global.m_strZT + Global.m_strDate + "_dj_thd_cb a left outer join " + tbname_jj + " c on a.sptm=c.sptm and a.spbm=c.spbm left outer join tb" + Global.m_strZT + Global.m_strDate + "_dj_thd_zb b on a.no=b.no";
			Global.ExecuteSQL(strSql);
			formProgress.ShowText("OK");
			/******************处理配送********************/
			formProgress.ShowTextNoRetrun("处理配送单....");
			// A distribution line leaves the center in zrzx here, and the next insert adds it to
			// zrzx_ly, so the two rows cancel in the grand total.
			strSql = " insert into " + tempName + " select a.sptm,a.spbm,b.zrzx,-(a.sssl),-(a.spje) from tb" + Global.m_strZT + Global.m_strDate + "_dj_psd_cb a left outer join tb" + Global.m_strZT + Global.m_strDate + "_dj_psd_zb b on a.no=b.no";
			Global.ExecuteSQL(strSql);
			strSql = " insert into " + tempName + " select a.sptm,a.spbm,b.zrzx_ly,(a.sssl),(a.spje) from tb" + Global.m_strZT + Global.m_strDate + "_dj_psd_cb a left outer join tb" + Global.m_strZT + Global.m_strDate + "_dj_psd_zb b on a.no=b.no";
			Global.ExecuteSQL(strSql);
			formProgress.ShowText("OK");
			/******************处理退库********************/
			formProgress.ShowTextNoRetrun("处理退库单....");
			// A return to stock takes quantity out of zrzx here, and the next insert adds it to
			// zrzx_kf, both at the average price.
			strSql = " insert into " + tempName + " select a.sptm,a.spbm,b.zrzx, -(a.spsl),-(a.spsl*c.jg) from tb" + Global.m_strZT + Global.m_strDate + "_dj_tkd_cb a   left outer join " + tbname_jj + " c on a.sptm=c.sptm and a.spbm=c.spbm  left outer join tb" + Global.m_strZT + Global.m_strDate + "_dj_tkd_zb b on a.no=b.no";
			Global.ExecuteSQL(strSql);
			strSql = " insert into " + tempName + " select a.sptm,a.spbm,b.zrzx_kf, a.spsl,a.spsl*c.jg from tb" + Global.m_strZT + Global.m_strDate + "_dj_tkd_cb a  left outer join " + tbname_jj + " c on a.sptm=c.sptm and a.spbm=c.spbm left outer join tb" + Global.m_strZT + Global.m_strDate + "_dj_tkd_zb b on a.no=b.no";
			Global.ExecuteSQL(strSql);
			formProgress.ShowText("OK");
			/******************处理物料消耗********************/
			formProgress.ShowTextNoRetrun("处理消耗单....");
			strSql = " insert into " + tempName + " select a.sptm,a.spbm,b.zrzx, -(a.spsl),-(a.spsl*c.jg) from tb" + Global.m_strZT + Global.m_strDate + "_dj_wlxh_cb a   left outer join " + tbname_jj + " c on a.sptm=c.sptm and a.spbm=c.spbm  left outer join tb" + Global.m_strZT + Global.m_strDate + "_dj_wlxh_zb b on a.no=b.no";
			Global.ExecuteSQL(strSql);
			formProgress.ShowText("OK");
			/******************转入********************/
			formProgress.ShowTextNoRetrun("转入....");
			// Clears the next period's stock table first, so running the carry-over again does not
			// add the totals twice.
			strSql = " delete from " + "tb" + Global.m_strZT + m_strNextkjq + "_wlkc ";
			Global.ExecuteSQL(strSql);

			// The summed quantities and amounts per item and center become the next period's
			// opening balances.
			strSql = "insert into tb" + Global.m_strZT + m_strNextkjq + "_wlkc (sptm  ,spbm  ,zrzx ,sl_qc   ,je_qc) select sptm  ,spbm  ,zrzx ,sum(sl_qc)   ,sum(je_qc) from " + tempName + " group by sptm  ,spbm  ,zrzx";
			Global.ExecuteSQL(strSql);
			formProgress.ShowText("OK");

			// Advances the global current period from m_strDate and stores it for this account in
			// tb_his_zt.
			Global.m_strDate = Global.DateCacu(Global.m_strDate, 0, 1, 0).Substring(0, 6);
			strSql = " update tb_his_zt set dqsj='" + Global.m_strDate + "' where bh='" + Global.m_strZT + "'";
			Global.ExecuteSQL(strSql);

			formProgress.ShowText("结转完毕");
			// Tells the progress form that the work has finished and that it may close.
			formProgress.m_bClose = true;
			return;
		}
	}

  public class chnPreviewLocalizer : PreviewLocalizer
	{
	  public override string Language
	  {
		get { return "中文"; }
	  }

	  /// <summary>
	  /// Returns Chinese text for the listed preview strings, and an empty string for any id not
	  /// listed.
	  /// </summary>
	  public override string GetLocalizedString(PreviewStringId id)
	  {
		switch(id)
		{
		  case PreviewStringId.FindControl_CloseButton:
			return "关闭";
		  case PreviewStringId.FirstPageButton_ToolTip:
			return "第一页";
		  case PreviewStringId.HighlightEditorIcon_BackColor:
			return "背景颜色";
		  case PreviewStringId.LastPageButton_ToolTip:
			return "最后一页";
		  case PreviewStringId.MultiplePage_ToolTip:
			return "多页";
		  case PreviewStringId.NextPageButton_ToolTip:
			return "下一页";
		  case PreviewStringId.PageSetup_ToolTip:
			return "页面设置";
		  case PreviewStringId.PreviousPageButton_ToolTip:
			return "前一页";
		  case PreviewStringId.Print_ToolTip:
			return "打印";
		  case PreviewStringId.PrintButton_Caption:
			return "打印预览";
		  case PreviewStringId.PrintDirectButton_ToolTip:
			return "直接打印";
		  case PreviewStringId.PrintSizingButton_ToolTip:
			return "缩放";
		  case PreviewStringId.StatusBar_PageCountFormat:
			return "总页数";
		  case PreviewStringId.StatusBar_ScaleLabel:
			return "缩放比例";
		  case PreviewStringId.ZoomTrackBar_ToolTip:
			return "缩放";
		  case PreviewStringId.ZoomInButton_ToolTip:
			return "放大";
		  case PreviewStringId.ZoomOutButton_ToolTip:
			return "缩小";
		}
		return "";
	  }
	}
}
