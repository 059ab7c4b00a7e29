/*
 * Collects server, user and password, lists that server's databases when the drop-down opens, and
 * on OK writes the chosen login into the profile section 数据库登录. The drop-down handler and the OK
 * handler read the text boxes separately, so the database list reflects what was typed when the
 * list was last opened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VELRETRO
{
	/// <summary>
	/// 数据库登录设置：服务器、用户名、口令，数据库从服务器的数据库列表（GetDBs）中选；确定时存入登录设置
	/// </summary>
	public class FormDBLogin : Form
	{
		public TextBox textServer = new TextBox(), textUser = new TextBox(), textPWD = new TextBox();
		public ComboBox comboDB = new ComboBox();
		public Button buttonOK = new Button(), buttonCancel = new Button();

		public FormDBLogin()
		{
			Text = "数据库登录设置";
			ClientSize = new Size(300, 170);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			string[] labels = { "服务器", "用户名", "口令", "数据库" };
			Control[] edits = { textServer, textUser, textPWD, comboDB };
			// Rows are 30 pixels apart, and each label sits 3 pixels lower than its edit box so
			// the two line up.
			for (int i = 0; i < 4; i++)
			{
				Controls.Add(new Label { Text = labels[i], Location = new Point(12, 15 + i * 30), AutoSize = true });
				edits[i].SetBounds(80, 12 + i * 30, 200, 22);
				Controls.Add(edits[i]);
			}
			textServer.Text = Global.m_strServer;
			textUser.Text = Global.m_strUser;
			textPWD.PasswordChar = '*';
			comboDB.DropDownStyle = ComboBoxStyle.DropDownList;
			comboDB.DropDown += new EventHandler(comboDB_DropDown);
			buttonOK.Text = "确定";
			buttonOK.SetBounds(124, 135, 75, 25);
			buttonOK.Click += new EventHandler(buttonOK_Click);
			buttonCancel.Text = "取消";
			buttonCancel.SetBounds(205, 135, 75, 25);
			buttonCancel.DialogResult = DialogResult.Cancel;
			Controls.Add(buttonOK);
			Controls.Add(buttonCancel);
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
		}

		// 没填服务器时不去连接，列表为空
		internal void comboDB_DropDown(object sender, EventArgs e)
		{
			// The list is cleared on every opening, so databases from an earlier server never stay
			// behind.
			comboDB.Items.Clear();
			if (textServer.Text.Trim() != "")
				comboDB.Items.AddRange(Global.GetDBs(textServer.Text.Trim(), textUser.Text, textPWD.Text).ToArray());
		}

		// 没选数据库时什么也不存
		private void buttonOK_Click(object sender, EventArgs e)
		{
			// DialogResult is set only after saving, so without a chosen database the form stays
			// open and nothing is written.
			if (comboDB.SelectedItem == null)
				return;
			Global.SetProfileValue("数据库登录", "服务器", textServer.Text.Trim());
			Global.SetProfileValue("数据库登录", "数据库", comboDB.SelectedItem.ToString());
			Global.SetProfileValue("数据库登录", "用户名", textUser.Text);
			Global.SetProfileValue("数据库登录", "口令", textPWD.Text);
			// The database type is always stored as Global.SQLSVR, whatever server was entered.
			Global.SetProfileValue("数据库登录", "数据库类型", Global.SQLSVR);
			Global.SetProfileValue("数据库登录", "登录方式", "1");
			DialogResult = DialogResult.OK;
		}
	}
}
