/*
 * Progress window for work on another thread. The worker writes through ShowText and ShowSql,
 * which pass the text to the window's own thread. Pause suspends m_thread, and cancel, close or
 * CloseWindow resume and abort it. timer2 ticks every second; once m_bClose is set by cancel or by
 * Dispose from the worker thread, it hides pause and stops the marquee, and with auto-close on it
 * counts down and closes. The two checkboxes read and write the matching profile settings.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Threading;

namespace VELRETRO
{
    public class FormProgressNew : System.Windows.Forms.Form
    {
        public System.Windows.Forms.Label txtPrompt;
        /// <summary>
        /// Set by the caller; while null, the buttons only close the window.
        /// </summary>
        public Thread m_thread = null;
        /// <summary>
        /// Keeps timer1 stepping the bar; when false, timer1 steps once and stops.
        /// </summary>
        public bool m_bAuto = false;
        public int m_iPos = 0;
        public System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button buttonPause;
        private System.Windows.Forms.Button buttonCancel;
        public System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set when the work has ended or was cancelled; timer2 acts on it.
        /// </summary>
        public bool m_bClose = false;
        private System.Windows.Forms.Timer timer2;
        /// <summary>
        /// Seconds counted down since m_bClose was seen with auto-close on.
        /// </summary>
        public int tiket = 0;
        private System.Windows.Forms.CheckBox checkBox_autoClose;
        private System.Windows.Forms.CheckBox checkBox_SQL;

        public FormProgressNew()
        {
            // Called before the controls are created so they take the visual styles.
            Application.EnableVisualStyles();
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // 任务在工作线程上结束时调用 Dispose：改由窗口自己的计时器在界面线程上显示完成并关闭窗口
            if (disposing && IsHandleCreated && InvokeRequired)
            {
                m_bClose = true;
                return;
            }
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtPrompt = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.textBox = new System.Windows.Forms.TextBox();
            this.buttonPause = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.checkBox_autoClose = new System.Windows.Forms.CheckBox();
            this.checkBox_SQL = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // txtPrompt
            // 
            this.txtPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPrompt.ForeColor = System.Drawing.SystemColors.Highlight;
            this.txtPrompt.Location = new System.Drawing.Point(9, 16);
            this.txtPrompt.Name = "txtPrompt";
            this.txtPrompt.Size = new System.Drawing.Size(448, 23);
            this.txtPrompt.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(9, 48);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(559, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // textBox
            // 
            this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox.BackColor = System.Drawing.SystemColors.MenuText;
            this.textBox.ForeColor = System.Drawing.SystemColors.Info;
            this.textBox.Location = new System.Drawing.Point(9, 80);
            this.textBox.MaxLength = 3276700;
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox.Size = new System.Drawing.Size(559, 445);
            this.textBox.TabIndex = 2;
            // 
            // buttonPause
            // 
            this.buttonPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonPause.Location = new System.Drawing.Point(464, 16);
            this.buttonPause.Name = "buttonPause";
            this.buttonPause.Size = new System.Drawing.Size(48, 23);
            this.buttonPause.TabIndex = 3;
            this.buttonPause.Text = "暂停";
            this.buttonPause.Click += new System.EventHandler(this.buttonPause_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(522, 16);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(48, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "取消";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Enabled = true;
            this.timer2.Interval = 1000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // checkBox_autoClose
            // 
            this.checkBox_autoClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox_autoClose.Location = new System.Drawing.Point(13, 527);
            this.checkBox_autoClose.Name = "checkBox_autoClose";
            this.checkBox_autoClose.Size = new System.Drawing.Size(104, 24);
            this.checkBox_autoClose.TabIndex = 5;
            this.checkBox_autoClose.Text = "自动关闭窗口";
            this.checkBox_autoClose.CheckedChanged += new System.EventHandler(this.checkBox_autoClose_CheckedChanged);
            // 
            // checkBox_SQL
            // 
            this.checkBox_SQL.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBox_SQL.Location = new System.Drawing.Point(123, 527);
            this.checkBox_SQL.Name = "checkBox_SQL";
            this.checkBox_SQL.Size = new System.Drawing.Size(83, 24);
            this.checkBox_SQL.TabIndex = 6;
            this.checkBox_SQL.Text = "显示SQL";
            this.checkBox_SQL.CheckedChanged += new System.EventHandler(this.checkBox_SQL_CheckedChanged);
            // 
            // FormProgressNew
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(577, 555);
            this.Controls.Add(this.checkBox_SQL);
            this.Controls.Add(this.checkBox_autoClose);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonPause);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.txtPrompt);
            this.Name = "FormProgressNew";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "进度...";
            this.Load += new System.EventHandler(this.FormProgressNew_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormProgressNew_Closing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Only suspends; the thread is resumed only on cancel or close, right before it is
        /// aborted.
        /// </summary>
        private void buttonPause_Click(object sender, System.EventArgs e)
        {
            if (m_thread != null)
                m_thread.Suspend();
        }

        /// <summary>
        /// Checks both the suspended and suspend-requested flags before aborting, since aborting a
        /// suspended thread throws. Callers check m_thread for null first.
        /// </summary>
        private void ResumeIfSuspended()
        {
            if ((m_thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0)
                m_thread.Resume();
        }

        private void FormProgressNew_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_thread != null)
            {
                ResumeIfSuspended();
                m_thread.Abort();
            }
        }

        /// <summary>
        /// Called on the window's thread, so Dispose here takes the full path, not the early return
        /// for worker threads.
        /// </summary>
        public void buttonCancel_Click(object sender, System.EventArgs e)
        {
            if (m_thread != null)
            {
                ResumeIfSuspended();
                m_thread.Abort();
            }
            m_bClose = true;
            this.DialogResult = DialogResult.Cancel;
            this.Dispose();
        }

        /// <summary>
        /// Resume or abort failures are swallowed so the window still closes.
        /// </summary>
        public void CloseWindow()
        {

            try
            {
                if (m_thread != null)
                {
                    ResumeIfSuspended();
                    m_thread.Abort();
                }
            }
            catch
            { }
            this.DialogResult = DialogResult.Cancel;
            this.Dispose();
        }

        public void LoadData(string s)
        {
            this.txtPrompt.Text = s;
        }

        public void ShowText(string s)
        {
            // 工作线程的输出交给窗口自己的线程（Mono 的 X11 窗口在别的线程上滚动文本框时会卡住）
            if (textBox.InvokeRequired) { textBox.BeginInvoke(new Action<string>(ShowText), s); return; }
            // A box holding more than 1000 lines is cleared before appending, which keeps the log
            // bounded.
            if (textBox.Lines.GetLength(0) > 1000)
                textBox.Text = "";
            textBox.AppendText(s + "\n");
        }

        public void ShowSql(string s)
        {
            if (checkBox_SQL.Checked)
                ShowText(s);
        }

        public void ShowTextNoRetrun(string s)
        {
            if (textBox.InvokeRequired) { textBox.BeginInvoke(new Action<string>(ShowTextNoRetrun), s); return; }
            if (textBox.Lines.GetLength(0) > 1000)
                textBox.Text = "";
            textBox.AppendText(s);
        }
        private void FormProgressNew_Load(object sender, System.EventArgs e)
        {
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            // Turns off cross-thread control checks for the whole process, not only this form.
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            if (m_bAuto)
                timer1.Enabled = true;

            checkBox_autoClose.Checked = Global.o2b(Global.GetProfileValue("数据采集", "自动关闭", true));
            checkBox_SQL.Checked = Global.o2b(Global.GetProfileValue("数据采集", "SQL", true));
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // The bar steps 0, 10, …, 90 and wraps to 0 on reaching 100.
            m_iPos += 10;
            if (m_iPos >= 100)
                m_iPos = 0;
            this.progressBar.Value = m_iPos;
            if (!m_bAuto)
                timer1.Enabled = false;
        }
        public void stop()
        {
            timer1.Enabled = false;
        }

        private void timer2_Tick(object sender, System.EventArgs e)
        {
            // The setting is read again each tick, so unchecking auto-close halts the countdown.
            // The label shows 10 minus tiket, and the window closes on the eleventh tick.
            if (m_bClose && Global.o2b(Global.GetProfileValue("数据采集", "自动关闭", true)))
            {
                tiket++;
                this.checkBox_autoClose.Text = Global.o2s(10 - tiket) + "秒后关闭";
                if (tiket > 10)
                    CloseWindow();
            }
            if (m_bClose && progressBar.Style == ProgressBarStyle.Marquee)
                progressBar.MarqueeAnimationSpeed = 0;
            if (m_bClose)
            {
                buttonPause.Visible = false;
                buttonCancel.Text = "退出";
            }
        }

        private void checkBox_autoClose_CheckedChanged(object sender, System.EventArgs e)
        {
            // Saved at once, so the countdown and later windows pick it up.
            Global.SetProfileValue("数据采集", "自动关闭", checkBox_autoClose.Checked);
        }

        private void checkBox_SQL_CheckedChanged(object sender, System.EventArgs e)
        {
            // Saved at once; Exec_Formula reads this setting for each line it runs.
            Global.SetProfileValue("数据采集", "SQL", checkBox_SQL.Checked);
        }
    }
}
