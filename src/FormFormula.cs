/*
 * Edits cell formulas in a rich text box and either checks them, marking each error span and
 * listing the messages, or computes them into the active sheet of the spreadsheet it was given.
 * Nothing is written back except the computed cell values.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using AxMicrosoft.Office.Interop.Owc11;

namespace VELRETRO
{
	/// <summary>
	/// 单元格公式（A1=\K…、A1|3=…）：检查（Global.Check，标出出错处并列出错误），计算（Global.CacuAll，结果写进表格）；公式不保存
	/// </summary>
	public class FormFormula : Form
	{
		public RichTextBox richTextFormula;
		public ListBox listError;
		public Button buttonCheck, buttonCacu;
		readonly AxSpreadsheet axSpreadsheet;

		public FormFormula(AxSpreadsheet ax)
		{
			axSpreadsheet = ax;
			Text = "公式";
			richTextFormula = new RichTextBox { Dock = DockStyle.Fill };
			listError = new ListBox { Dock = DockStyle.Bottom, Height = 80 };
			buttonCheck = new Button { Text = "检查", AutoSize = true };
			buttonCacu = new Button { Text = "计算", AutoSize = true };
			buttonCheck.Click += new EventHandler(buttonCheck_Click);
			buttonCacu.Click += new EventHandler(buttonCacu_Click);
			FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			bar.Controls.AddRange(new Control[] { buttonCheck, buttonCacu });
			// The fill box is added first, so docking gives it only the space the bottom list and
			// the top bar leave.
			Controls.Add(richTextFormula);
			Controls.Add(listError);
			Controls.Add(bar);
			ClientSize = new Size(500, 360);
		}

		/// <summary>检查：出错的地方按 CSelection 标出，错误列在下面</summary>
		private void buttonCheck_Click(object sender, EventArgs e)
		{
			ArrayList alSelection = new ArrayList(), alError = new ArrayList();
			Global.Check(richTextFormula.Text, new Hashtable(), alSelection, alError);
			// Each CSelection gives a start, a length and replacement RTF, and they are applied in
			// list order.
			foreach (CSelection cs in alSelection)
			{
				richTextFormula.Select(cs.start, cs.length);
				richTextFormula.SelectedRtf = cs.sRtf;
			}
			listError.Items.Clear();
			listError.Items.AddRange(alError.ToArray());
		}

		/// <summary>计算：算出每个单元格，结果写进表格</summary>
		private void buttonCacu_Click(object sender, EventArgs e)
		{
			Hashtable htResult = new Hashtable();
			// CacuAll reads cells through Global.m_wk, so the active sheet must be set before
			// computing.
			Global.m_wk = axSpreadsheet.ActiveSheet;
			Global.CacuAll(richTextFormula.Text, htResult);
			foreach (DictionaryEntry d in htResult)
				axSpreadsheet.ActiveSheet.get_Range(d.Key, d.Key).Value2 = d.Value;
			axSpreadsheet.Invalidate();
		}
	}
}
