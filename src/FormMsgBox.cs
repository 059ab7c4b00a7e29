/*
 * Shows the fixed title 提示, with the caption as a label and the text in a read-only scrolling box,
 * closed by OK; the box is added first so it fills what the label and button leave.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VELRETRO
{
	/// <summary>
	/// 提示框：标题说明加一个只读的清单（每行一项），确定后关闭
	/// </summary>
	public class FormMsgBox : Form
	{
		public FormMsgBox(string caption, string text)
		{
			Text = "提示";
			ClientSize = new Size(480, 320);
			StartPosition = FormStartPosition.CenterParent;
			Label label = new Label { Text = caption, Dock = DockStyle.Top, Height = 40 };
			TextBox box = new TextBox { Text = text, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
			Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(box);
			Controls.Add(label);
			Controls.Add(ok);
			AcceptButton = ok;
		}
	}
}
