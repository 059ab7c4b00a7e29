/*
 * A WinForms dialog that edits the page setup for one report table and saves it as one row in a
 * database table whose name the caller supplies. On load it fills the paper list from the printer
 * settings of a PrintDocument and reads the row for the table's number and type. If that row
 * exists, formInit copies it into the controls; otherwise A4 is selected. The radio buttons and
 * picture boxes set the private fields DYFS, autoMargin, sdszybj and zzfx. The OK handler writes
 * those fields and the control values back by deleting the old row and inserting a new one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;

namespace VELRETRO
{
    /// <summary>
    /// 报表打印页面设置的窗口类
    /// </summary>
    public class frm_PrintConfig : System.Windows.Forms.Form
    {
        private Label lb_tableNum;
        private TextBox txt_tbNo;
        private TextBox txt_tbName;
        private Label lb_tableName;
        private TextBox txt_startCell;
        private Label lb_dataStartCell;
        private RadioButton radBtn_Proportion;
        private RadioButton radBtn_OnePage;
        private RadioButton radBtn_Height;
        private RadioButton radBtn_Width;
        private ComboBox comb_PrintScale;
        private GroupBox gBOxData;
        private GroupBox gBoxMargins;
        private GroupBox groupBox3;
        private NumericUpDown upDown_top;
        private PictureBox pbox_Vertical;
        private ComboBox comb_pageSize;
        private Label lb_PaperSize;
        private PictureBox pbox_Horizontal;
        private NumericUpDown upDown_bott;
        private Label label4;
        private Label lb_Right;
        private Label lb_Left;
        private Label lb_Down;
        private Label lb_Up;
        private NumericUpDown upDown_right;
        private NumericUpDown upDown_left;
        private RadioButton radBtn_Manual;
        private RadioButton radBtn_Automatic;
        private Label label7;
        private Label label6;
        private Label label5;
        private Label label2;
        private Label label1;
        /// <summary>
        /// Its printer's PaperSizes supply both the paper-name list and the mapping from a chosen
        /// name back to its PaperKind code.
        /// </summary>
        private PrintDocument printDoc;

        private System.ComponentModel.IContainer components = null;
        private Button btn_Add;
        private Button btn_Close;
        /// <summary>
        /// Print mode: 0 for proportion, 1 for one page, 2 for width fit, 3 for height fit. The
        /// radio handlers set it, and it is saved in the DYFS column.
        /// </summary>
        private int DYFS = 0;
        /// <summary>
        /// Set to true only in proportion mode, together with enabling the scale box.
        /// </summary>
        private bool abldy = true;
        /// <summary>
        /// Margin mode that is saved to the AutoMargin column: 1 for automatic, 0 for manual.
        /// </summary>
        private int autoMargin = 1;
        /// <summary>
        /// True while manual margins are chosen; only then does btn_Add_Click check the four margin
        /// values.
        /// </summary>
        private bool sdszybj = false;
        /// <summary>
        /// Orientation that is saved as DefaultPageOrient: 0 for the vertical picture, 1 for the
        /// horizontal one.
        /// </summary>
        private int zzfx = 0;
        private Panel panel_title;
        private Label label;
        private Label label3;
        private TextBox textBox_endcell;
        /// <summary>
        /// Supplied by the caller and used for every read and write here; nothing in this form
        /// opens or disposes it.
        /// </summary>
        private OleDbConnection Conn;

        /// <summary>
        /// dataTBName names the settings table, and tbNo together with tbType selects the row
        /// inside it.
        /// </summary>
        public frm_PrintConfig(string _dataTBName, string _tbNo, string _tbName, string _tbType, OleDbConnection _conn)
        {
            InitializeComponent();
            this.txt_tbNo.Text = _tbNo;
            this.txt_tbName.Text = _tbName;
            Conn = _conn;
            dataTBName = _dataTBName;
            tbNo = _tbNo;
            tbName = _tbName;
            tbType = _tbType;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// ab'c becomes ab''c. A null value is returned unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// btn_Add has DialogResult OK, so the dialog closes after this handler unless the handler
        /// sets DialogResult to None.
        /// </summary>
        private void btn_Add_Click(object sender, System.EventArgs e)
        {
            if (sdszybj == true)
            {
                // Matches only digit strings with at least one nonzero digit, so "25" passes while
                // "0" and "12.5" fail. In practice a zero margin is rejected.
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("^[0-9]*[1-9][0-9]*$");
                if (!(reg.IsMatch(upDown_left.Value.ToString()) && reg.IsMatch(upDown_right.Value.ToString()) && reg.IsMatch(upDown_top.Value.ToString()) && reg.IsMatch(upDown_bott.Value.ToString())))
                {
                    MessageBox.Show("请输入正确的页边距");
                    // Resetting the result keeps the dialog open so the user can correct the
                    // margins.
                    this.DialogResult = DialogResult.None;
                    return;
                }
            }
            string sql;
            // With no table name nothing is saved, yet the dialog still closes with OK.
            if (!string.IsNullOrEmpty(dataTBName))
            {
                // Deleting first makes each save replace the settings for this number and type
                // instead of adding to them.
                sql = "delete from " + dataTBName + " where no='" + SqlText(tbNo) + "' and type='" + SqlText(tbType) + "'";
                Global.ExecuteSQL(sql, Conn);

                // Looks up the selected paper name to get its PaperKind code. It stays 0 when no
                // name matches, for example when nothing is selected.
                int pagetype = 0;
                foreach (PaperSize ptype in this.printDoc.PrinterSettings.PaperSizes)
                {
                    if (ptype.PaperName == comb_pageSize.Text)
                    {
                        pagetype = Global.O2I(ptype.Kind);
                        break;
                    }
                }
                string strtmp = comb_PrintScale.Text;
                // A typed "80" becomes "80%", so the Substring below always finds a '%'. For
                // "100%" the stored scale is "100".
                if (strtmp.IndexOf("%") == -1) strtmp += "%";
                // The values are positional with no column list, so their order must match the
                // table's columns. The scale is stored as null in every mode except proportion.
                if (DYFS != 0)
                    sql = "INSERT INTO " + dataTBName + " VALUES('" + SqlText(tbNo) + "','" + SqlText(tbType) + "','" + autoMargin + "','" + upDown_left.Value + "','" + upDown_right.Value + "','" + upDown_top.Value + "','" + upDown_bott.Value + "','" + DYFS + "',null,'" + SqlText(txt_startCell.Text) + "','" + pagetype + "','" + zzfx + "','" + SqlText(textBox_endcell.Text) + "')";
                else
                    sql = "INSERT INTO " + dataTBName + " VALUES('" + SqlText(tbNo) + "','" + SqlText(tbType) + "','" + autoMargin + "','" + upDown_left.Value + "','" + upDown_right.Value + "','" + upDown_top.Value + "','" + upDown_bott.Value + "','" + DYFS + "','" + SqlText(strtmp.Substring(0, strtmp.IndexOf('%'))) + "','" + SqlText(txt_startCell.Text) + "','" + pagetype + "','" + zzfx + "','" + SqlText(textBox_endcell.Text) + "')";
                Global.ExecuteSQL(sql, Conn);

            }
        }

        /// <summary>
        /// CheckedChanged fires for both the button that loses the check and the one that gains it.
        /// Only the checked one updates the state.
        /// </summary>
        private void radBtn_Proportion_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked == true)
            {
                DYFS = 0;
                this.comb_PrintScale.Enabled = true;
                abldy = true;
            }
        }

        private void radBtn_OnePage_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked == true)
            {
                DYFS = 1;
                this.comb_PrintScale.Enabled = false;
                abldy = false;
            }
        }

        private void radBtn_Width_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked == true)
            {
                DYFS = 2;
                this.comb_PrintScale.Enabled = false;
                abldy = false;
            }
        }

        private void radBtn_Height_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked == true)
            {
                DYFS = 3;
                this.comb_PrintScale.Enabled = false;
                abldy = false;
            }
        }

        private void radBtn_Automatic_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked == true)
            {
                autoMargin = 1;
                sdszybj = false;
                siteMargins(false);
            }
        }

        /// <summary>
        /// With false, all four margins are reset to 25 and locked. With true, they are unlocked
        /// and keep their current values.
        /// </summary>
        private void siteMargins(bool status)
        {
            if (!status)
            {
                upDown_top.Value = decimal.Parse("25");
                upDown_bott.Value = decimal.Parse("25");
                upDown_left.Value = decimal.Parse("25");
                upDown_right.Value = decimal.Parse("25");
            }
            upDown_top.Enabled = status;
            upDown_bott.Enabled = status;
            upDown_left.Enabled = status;
            upDown_right.Enabled = status;
        }

        private void radBtn_Manual_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            if (rb.Checked == true)
            {
                autoMargin = 0;
                sdszybj = true;
                siteMargins(true);
            }
        }

        /// <summary>
        /// The single border marks the chosen orientation, and zzfx records it for saving.
        /// </summary>
        private void pbox_Vertical_Click(object sender, System.EventArgs e)
        {
            zzfx = 0;
            pbox_Vertical.BorderStyle = BorderStyle.FixedSingle;
            pbox_Horizontal.BorderStyle = BorderStyle.None;

        }

        private void pbox_Horizontal_Click(object sender, System.EventArgs e)
        {
            zzfx = 1;
            pbox_Horizontal.BorderStyle = BorderStyle.FixedSingle;
            pbox_Vertical.BorderStyle = BorderStyle.None;
        }

        private void btn_Close_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void comb_PrintScale_Leave(object sender, System.EventArgs e)
        {

        }

        // 窗口载入
        private void frm_ReportConfig_Load(object sender, System.EventArgs e)
        {
            // The list must be filled before comb_pageSize.Text is set below or in formInit,
            // because the drop-down list only selects names among its items.
            foreach (object item in printDoc.PrinterSettings.PaperSizes)
            {
                PaperSize ps = (PaperSize)item;
                this.comb_pageSize.Items.Add(ps.PaperName);
            }

            string sql = "SELECT * FROM " + this.dataTBName + " WHERE NO = '" + SqlText(this.tbNo) + "' AND Type = '" + SqlText(this.tbType) + "'";
            System.Data.OleDb.OleDbDataAdapter objDaOle = new System.Data.OleDb.OleDbDataAdapter(sql, Conn);
            DataSet objDsTabela = new DataSet();
            // Without a table name no query runs. An empty table is added so that Tables[0]
            // exists, has zero rows, and the A4 branch is taken.
            if (!string.IsNullOrEmpty(this.dataTBName)) objDaOle.Fill(objDsTabela); else objDsTabela.Tables.Add();
            if (objDsTabela.Tables[0].Rows.Count > 0)
            {
                // 该datatable已经初始化成功
                this.formInit(objDsTabela.Tables[0]);
            }
            else
            {
                // If the printer lists no A4 size, nothing is selected and a later save stores
                // paper code 0.
                foreach (object item in printDoc.PrinterSettings.PaperSizes)
                {
                    PaperSize ps = (PaperSize)item;
                    if (ps.Kind == PaperKind.A4)
                    {
                        comb_pageSize.Text = ps.PaperName;
                        break;
                    }
                }
            }

        }
        /// <summary>
        /// 窗口初始化的处理函数
        /// </summary>
        /// <param name="dt"></param>
        private void formInit(DataTable dt)
        {
            // Only the first row is read; the column names here must exist in the settings table.
            txt_tbNo.Text = dt.Rows[0]["NO"].ToString();
            txt_tbName.Text = tbName;
            txt_startCell.Text = dt.Rows[0]["QSDY"].ToString();
            textBox_endcell.Text = dt.Rows[0]["endcell"].ToString();

            // Checking a radio button raises its CheckedChanged handler, which sets DYFS and the
            // scale box state. Unknown codes leave the designer default, proportion mode.
            switch (Global.O2I(dt.Rows[0]["DYFS"]))
            {
                case 0:
                    this.radBtn_Proportion.Checked = true;
                    // DYBL is stored without the percent sign, so "100" is shown as "100%".
                    this.comb_PrintScale.Text = dt.Rows[0]["DYBL"].ToString() + "%";
                    break;
                case 1:
                    this.radBtn_OnePage.Checked = true;
                    break;
                case 2:
                    this.radBtn_Width.Checked = true;
                    break;
                case 3:
                    this.radBtn_Height.Checked = true;
                    break;
                default:
                    break;
            }

            switch (Global.O2I(dt.Rows[0]["AutoMargin"]))
            {
                case 0:
                    // The Manual handler runs first and unlocks the inputs. Each stored value must
                    // parse as a decimal and lie between 0 and 550, or the assignment throws.
                    this.radBtn_Manual.Checked = true;
                    this.upDown_top.Value = decimal.Parse(dt.Rows[0]["pTop"].ToString());
                    this.upDown_bott.Value = decimal.Parse(dt.Rows[0]["pBottom"].ToString());
                    this.upDown_left.Value = decimal.Parse(dt.Rows[0]["pLeft"].ToString());
                    this.upDown_right.Value = decimal.Parse(dt.Rows[0]["pRight"].ToString());
                    break;
                case 1:
                    // The Automatic handler resets all four margins to 25, so the stored margin
                    // columns are ignored in this mode.
                    this.radBtn_Automatic.Checked = true;
                    break;
                default:
                    break;
            }

            // The border and zzfx are set directly because no click event is raised here. Unknown
            // codes keep the load-time state, which is vertical.
            switch (Global.O2I(dt.Rows[0]["DefaultPageOrient"]))
            {
                case 0:
                    pbox_Vertical.BorderStyle = BorderStyle.FixedSingle;
                    pbox_Horizontal.BorderStyle = BorderStyle.None;
                    zzfx = 0;
                    break;
                case 1:
                    pbox_Horizontal.BorderStyle = BorderStyle.FixedSingle;
                    pbox_Vertical.BorderStyle = BorderStyle.None;
                    zzfx = 1;
                    break;
                default:
                    break;
            }


            // The first paper whose kind code equals the stored one is selected. If none matches,
            // the list stays unselected, since the A4 fallback runs only when no row exists.
            int paper = Global.O2I(dt.Rows[0]["DefaultPageSize"]);
            foreach (PaperSize ptype in this.printDoc.PrinterSettings.PaperSizes)
            {
                if (Global.O2I(ptype.Kind) == paper)
                {
                    comb_pageSize.Text = ptype.PaperName;
                    break;
                }
            }
        }

        private string dataTBName;
        private string tbNo;
        private string tbName;
        private string tbType;


        #region 组件设计器生成的代码
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer's components container is disposed; the connection passed in stays
            // with the caller.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frm_PrintConfig));
            this.lb_tableNum = new System.Windows.Forms.Label();
            this.txt_tbNo = new System.Windows.Forms.TextBox();
            this.txt_tbName = new System.Windows.Forms.TextBox();
            this.lb_tableName = new System.Windows.Forms.Label();
            this.txt_startCell = new System.Windows.Forms.TextBox();
            this.lb_dataStartCell = new System.Windows.Forms.Label();
            this.radBtn_Proportion = new System.Windows.Forms.RadioButton();
            this.radBtn_OnePage = new System.Windows.Forms.RadioButton();
            this.radBtn_Height = new System.Windows.Forms.RadioButton();
            this.radBtn_Width = new System.Windows.Forms.RadioButton();
            this.comb_PrintScale = new System.Windows.Forms.ComboBox();
            this.gBOxData = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_endcell = new System.Windows.Forms.TextBox();
            this.gBoxMargins = new System.Windows.Forms.GroupBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.lb_Right = new System.Windows.Forms.Label();
            this.lb_Left = new System.Windows.Forms.Label();
            this.lb_Down = new System.Windows.Forms.Label();
            this.lb_Up = new System.Windows.Forms.Label();
            this.upDown_right = new System.Windows.Forms.NumericUpDown();
            this.upDown_left = new System.Windows.Forms.NumericUpDown();
            this.radBtn_Manual = new System.Windows.Forms.RadioButton();
            this.radBtn_Automatic = new System.Windows.Forms.RadioButton();
            this.upDown_bott = new System.Windows.Forms.NumericUpDown();
            this.upDown_top = new System.Windows.Forms.NumericUpDown();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comb_pageSize = new System.Windows.Forms.ComboBox();
            this.lb_PaperSize = new System.Windows.Forms.Label();
            this.pbox_Horizontal = new System.Windows.Forms.PictureBox();
            this.pbox_Vertical = new System.Windows.Forms.PictureBox();
            this.btn_Add = new System.Windows.Forms.Button();
            this.btn_Close = new System.Windows.Forms.Button();
            this.printDoc = new System.Drawing.Printing.PrintDocument();
            this.panel_title = new System.Windows.Forms.Panel();
            this.label = new System.Windows.Forms.Label();
            this.gBOxData.SuspendLayout();
            this.gBoxMargins.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_right)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_left)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_bott)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_top)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbox_Horizontal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbox_Vertical)).BeginInit();
            this.panel_title.SuspendLayout();
            this.SuspendLayout();
            //
            // lb_tableNum
            //
            this.lb_tableNum.AutoSize = true;
            this.lb_tableNum.Location = new System.Drawing.Point(11, 24);
            this.lb_tableNum.Name = "lb_tableNum";
            this.lb_tableNum.Size = new System.Drawing.Size(77, 12);
            this.lb_tableNum.TabIndex = 1;
            this.lb_tableNum.Text = "表      号：";
            //
            // txt_tbNo
            //
            this.txt_tbNo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_tbNo.Location = new System.Drawing.Point(90, 20);
            this.txt_tbNo.Name = "txt_tbNo";
            this.txt_tbNo.ReadOnly = true;
            this.txt_tbNo.Size = new System.Drawing.Size(100, 21);
            this.txt_tbNo.TabIndex = 1;
            //
            // txt_tbName
            //
            this.txt_tbName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_tbName.Location = new System.Drawing.Point(293, 20);
            this.txt_tbName.Name = "txt_tbName";
            this.txt_tbName.ReadOnly = true;
            this.txt_tbName.Size = new System.Drawing.Size(100, 21);
            this.txt_tbName.TabIndex = 2;
            //
            // lb_tableName
            //
            this.lb_tableName.AutoSize = true;
            this.lb_tableName.Location = new System.Drawing.Point(213, 24);
            this.lb_tableName.Name = "lb_tableName";
            this.lb_tableName.Size = new System.Drawing.Size(77, 12);
            this.lb_tableName.TabIndex = 8;
            this.lb_tableName.Text = "表      名：";
            //
            // txt_startCell
            //
            this.txt_startCell.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txt_startCell.Location = new System.Drawing.Point(91, 47);
            this.txt_startCell.Name = "txt_startCell";
            this.txt_startCell.Size = new System.Drawing.Size(100, 21);
            this.txt_startCell.TabIndex = 0;
            //
            // lb_dataStartCell
            //
            this.lb_dataStartCell.AutoSize = true;
            this.lb_dataStartCell.Location = new System.Drawing.Point(11, 51);
            this.lb_dataStartCell.Name = "lb_dataStartCell";
            this.lb_dataStartCell.Size = new System.Drawing.Size(77, 12);
            this.lb_dataStartCell.TabIndex = 9;
            this.lb_dataStartCell.Text = "表头单元格：";
            //
            // radBtn_Proportion
            //
            this.radBtn_Proportion.AutoSize = true;
            this.radBtn_Proportion.Checked = true;
            this.radBtn_Proportion.Location = new System.Drawing.Point(9, 79);
            this.radBtn_Proportion.Name = "radBtn_Proportion";
            this.radBtn_Proportion.Size = new System.Drawing.Size(83, 16);
            this.radBtn_Proportion.TabIndex = 4;
            this.radBtn_Proportion.TabStop = true;
            this.radBtn_Proportion.Text = "按比例打印";
            this.radBtn_Proportion.UseVisualStyleBackColor = true;
            this.radBtn_Proportion.CheckedChanged += new System.EventHandler(this.radBtn_Proportion_CheckedChanged);
            //
            // radBtn_OnePage
            //
            this.radBtn_OnePage.AutoSize = true;
            this.radBtn_OnePage.Location = new System.Drawing.Point(163, 78);
            this.radBtn_OnePage.Name = "radBtn_OnePage";
            this.radBtn_OnePage.Size = new System.Drawing.Size(71, 16);
            this.radBtn_OnePage.TabIndex = 5;
            this.radBtn_OnePage.TabStop = true;
            this.radBtn_OnePage.Text = "一页打印";
            this.radBtn_OnePage.UseVisualStyleBackColor = true;
            this.radBtn_OnePage.CheckedChanged += new System.EventHandler(this.radBtn_OnePage_CheckedChanged);
            //
            // radBtn_Height
            //
            this.radBtn_Height.AutoSize = true;
            this.radBtn_Height.Location = new System.Drawing.Point(334, 78);
            this.radBtn_Height.Name = "radBtn_Height";
            this.radBtn_Height.Size = new System.Drawing.Size(59, 16);
            this.radBtn_Height.TabIndex = 7;
            this.radBtn_Height.TabStop = true;
            this.radBtn_Height.Text = "高适应";
            this.radBtn_Height.UseVisualStyleBackColor = true;
            this.radBtn_Height.CheckedChanged += new System.EventHandler(this.radBtn_Height_CheckedChanged);
            //
            // radBtn_Width
            //
            this.radBtn_Width.AutoSize = true;
            this.radBtn_Width.Location = new System.Drawing.Point(254, 78);
            this.radBtn_Width.Name = "radBtn_Width";
            this.radBtn_Width.Size = new System.Drawing.Size(59, 16);
            this.radBtn_Width.TabIndex = 6;
            this.radBtn_Width.TabStop = true;
            this.radBtn_Width.Text = "宽适应";
            this.radBtn_Width.UseVisualStyleBackColor = true;
            this.radBtn_Width.CheckedChanged += new System.EventHandler(this.radBtn_Width_CheckedChanged);
            //
            // comb_PrintScale
            //
            this.comb_PrintScale.AutoCompleteCustomSource.AddRange(new string[] {
            "10%",
            "20%",
            "50%",
            "100%",
            "200%"});
            this.comb_PrintScale.FormattingEnabled = true;
            this.comb_PrintScale.Items.AddRange(new object[] {
            "10%",
            "20%",
            "50%",
            "100%",
            "200%"});
            this.comb_PrintScale.Location = new System.Drawing.Point(98, 77);
            this.comb_PrintScale.Name = "comb_PrintScale";
            this.comb_PrintScale.Size = new System.Drawing.Size(54, 20);
            this.comb_PrintScale.TabIndex = 0;
            this.comb_PrintScale.Text = "100%";
            this.comb_PrintScale.Leave += new System.EventHandler(this.comb_PrintScale_Leave);
            //
            // gBOxData
            //
            this.gBOxData.Controls.Add(this.label3);
            this.gBOxData.Controls.Add(this.textBox_endcell);
            this.gBOxData.Controls.Add(this.comb_PrintScale);
            this.gBOxData.Controls.Add(this.lb_tableNum);
            this.gBOxData.Controls.Add(this.radBtn_Width);
            this.gBOxData.Controls.Add(this.txt_tbNo);
            this.gBOxData.Controls.Add(this.radBtn_Height);
            this.gBOxData.Controls.Add(this.lb_tableName);
            this.gBOxData.Controls.Add(this.radBtn_OnePage);
            this.gBOxData.Controls.Add(this.txt_tbName);
            this.gBOxData.Controls.Add(this.radBtn_Proportion);
            this.gBOxData.Controls.Add(this.lb_dataStartCell);
            this.gBOxData.Controls.Add(this.txt_startCell);
            this.gBOxData.Location = new System.Drawing.Point(12, 92);
            this.gBOxData.Name = "gBOxData";
            this.gBOxData.Size = new System.Drawing.Size(408, 112);
            this.gBOxData.TabIndex = 18;
            this.gBOxData.TabStop = false;
            this.gBOxData.Text = "数据设置";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(213, 53);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 12);
            this.label3.TabIndex = 11;
            this.label3.Text = "表尾单元格：";
            //
            // textBox_endcell
            //
            this.textBox_endcell.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBox_endcell.Location = new System.Drawing.Point(293, 49);
            this.textBox_endcell.Name = "textBox_endcell";
            this.textBox_endcell.Size = new System.Drawing.Size(100, 21);
            this.textBox_endcell.TabIndex = 10;
            //
            // gBoxMargins
            //
            this.gBoxMargins.Controls.Add(this.label7);
            this.gBoxMargins.Controls.Add(this.label6);
            this.gBoxMargins.Controls.Add(this.label5);
            this.gBoxMargins.Controls.Add(this.label4);
            this.gBoxMargins.Controls.Add(this.lb_Right);
            this.gBoxMargins.Controls.Add(this.lb_Left);
            this.gBoxMargins.Controls.Add(this.lb_Down);
            this.gBoxMargins.Controls.Add(this.lb_Up);
            this.gBoxMargins.Controls.Add(this.upDown_right);
            this.gBoxMargins.Controls.Add(this.upDown_left);
            this.gBoxMargins.Controls.Add(this.radBtn_Manual);
            this.gBoxMargins.Controls.Add(this.radBtn_Automatic);
            this.gBoxMargins.Controls.Add(this.upDown_bott);
            this.gBoxMargins.Controls.Add(this.upDown_top);
            this.gBoxMargins.Location = new System.Drawing.Point(12, 210);
            this.gBoxMargins.Name = "gBoxMargins";
            this.gBoxMargins.Size = new System.Drawing.Size(408, 99);
            this.gBoxMargins.TabIndex = 17;
            this.gBoxMargins.TabStop = false;
            this.gBoxMargins.Text = "页边距";
            //
            // label7
            //
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(350, 73);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(17, 12);
            this.label7.TabIndex = 0;
            this.label7.Text = "mm";
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(144, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(17, 12);
            this.label6.TabIndex = 1;
            this.label6.Text = "mm";
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(350, 46);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(17, 12);
            this.label5.TabIndex = 2;
            this.label5.Text = "mm";
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(144, 46);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(17, 12);
            this.label4.TabIndex = 3;
            this.label4.Text = "mm";
            //
            // lb_Right
            //
            this.lb_Right.AutoSize = true;
            this.lb_Right.Location = new System.Drawing.Point(212, 68);
            this.lb_Right.Name = "lb_Right";
            this.lb_Right.Size = new System.Drawing.Size(17, 12);
            this.lb_Right.TabIndex = 4;
            this.lb_Right.Text = "右";
            //
            // lb_Left
            //
            this.lb_Left.AutoSize = true;
            this.lb_Left.Location = new System.Drawing.Point(11, 68);
            this.lb_Left.Name = "lb_Left";
            this.lb_Left.Size = new System.Drawing.Size(17, 12);
            this.lb_Left.TabIndex = 5;
            this.lb_Left.Text = "左";
            //
            // lb_Down
            //
            this.lb_Down.AutoSize = true;
            this.lb_Down.Location = new System.Drawing.Point(212, 41);
            this.lb_Down.Name = "lb_Down";
            this.lb_Down.Size = new System.Drawing.Size(17, 12);
            this.lb_Down.TabIndex = 6;
            this.lb_Down.Text = "下";
            //
            // lb_Up
            //
            this.lb_Up.AutoSize = true;
            this.lb_Up.Location = new System.Drawing.Point(11, 41);
            this.lb_Up.Name = "lb_Up";
            this.lb_Up.Size = new System.Drawing.Size(17, 12);
            this.lb_Up.TabIndex = 7;
            this.lb_Up.Text = "上";
            //
            // upDown_right
            //
            this.upDown_right.Enabled = false;
            this.upDown_right.Location = new System.Drawing.Point(244, 64);
            this.upDown_right.Maximum = new decimal(new int[] {
            550,
            0,
            0,
            0});
            this.upDown_right.Name = "upDown_right";
            this.upDown_right.Size = new System.Drawing.Size(100, 21);
            this.upDown_right.TabIndex = 10;
            this.upDown_right.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            //
            // upDown_left
            //
            this.upDown_left.Enabled = false;
            this.upDown_left.Location = new System.Drawing.Point(38, 64);
            this.upDown_left.Maximum = new decimal(new int[] {
            550,
            0,
            0,
            0});
            this.upDown_left.Name = "upDown_left";
            this.upDown_left.Size = new System.Drawing.Size(100, 21);
            this.upDown_left.TabIndex = 9;
            this.upDown_left.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            //
            // radBtn_Manual
            //
            this.radBtn_Manual.AutoSize = true;
            this.radBtn_Manual.Location = new System.Drawing.Point(215, 15);
            this.radBtn_Manual.Name = "radBtn_Manual";
            this.radBtn_Manual.Size = new System.Drawing.Size(107, 16);
            this.radBtn_Manual.TabIndex = 14;
            this.radBtn_Manual.Text = "手动设置页边距";
            this.radBtn_Manual.UseVisualStyleBackColor = true;
            this.radBtn_Manual.CheckedChanged += new System.EventHandler(this.radBtn_Manual_CheckedChanged);
            //
            // radBtn_Automatic
            //
            this.radBtn_Automatic.AutoSize = true;
            this.radBtn_Automatic.Checked = true;
            this.radBtn_Automatic.Location = new System.Drawing.Point(9, 14);
            this.radBtn_Automatic.Name = "radBtn_Automatic";
            this.radBtn_Automatic.Size = new System.Drawing.Size(107, 16);
            this.radBtn_Automatic.TabIndex = 13;
            this.radBtn_Automatic.TabStop = true;
            this.radBtn_Automatic.Text = "自动设置页边距";
            this.radBtn_Automatic.UseVisualStyleBackColor = true;
            this.radBtn_Automatic.CheckedChanged += new System.EventHandler(this.radBtn_Automatic_CheckedChanged);
            //
            // upDown_bott
            //
            this.upDown_bott.Enabled = false;
            this.upDown_bott.Location = new System.Drawing.Point(244, 37);
            this.upDown_bott.Maximum = new decimal(new int[] {
            550,
            0,
            0,
            0});
            this.upDown_bott.Name = "upDown_bott";
            this.upDown_bott.Size = new System.Drawing.Size(100, 21);
            this.upDown_bott.TabIndex = 12;
            this.upDown_bott.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            //
            // upDown_top
            //
            this.upDown_top.Enabled = false;
            this.upDown_top.Location = new System.Drawing.Point(38, 37);
            this.upDown_top.Maximum = new decimal(new int[] {
            550,
            0,
            0,
            0});
            this.upDown_top.Name = "upDown_top";
            this.upDown_top.Size = new System.Drawing.Size(100, 21);
            this.upDown_top.TabIndex = 11;
            this.upDown_top.Value = new decimal(new int[] {
            25,
            0,
            0,
            0});
            //
            // groupBox3
            //
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.comb_pageSize);
            this.groupBox3.Controls.Add(this.lb_PaperSize);
            this.groupBox3.Controls.Add(this.pbox_Horizontal);
            this.groupBox3.Controls.Add(this.pbox_Vertical);
            this.groupBox3.Location = new System.Drawing.Point(12, 310);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(408, 100);
            this.groupBox3.TabIndex = 16;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "方向尺寸";
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(116, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "横向";
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(29, 73);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "纵向";
            //
            // comb_pageSize
            //
            this.comb_pageSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comb_pageSize.FormattingEnabled = true;
            this.comb_pageSize.Location = new System.Drawing.Point(270, 35);
            this.comb_pageSize.Name = "comb_pageSize";
            this.comb_pageSize.Size = new System.Drawing.Size(123, 20);
            this.comb_pageSize.TabIndex = 2;
            //
            // lb_PaperSize
            //
            this.lb_PaperSize.AutoSize = true;
            this.lb_PaperSize.Location = new System.Drawing.Point(199, 38);
            this.lb_PaperSize.Name = "lb_PaperSize";
            this.lb_PaperSize.Size = new System.Drawing.Size(65, 12);
            this.lb_PaperSize.TabIndex = 3;
            this.lb_PaperSize.Text = "纸张尺寸：";
            //
            // pbox_Horizontal
            //
            this.pbox_Horizontal.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbox_Horizontal.BackgroundImage")));
            this.pbox_Horizontal.Location = new System.Drawing.Point(107, 20);
            this.pbox_Horizontal.Name = "pbox_Horizontal";
            this.pbox_Horizontal.Size = new System.Drawing.Size(63, 46);
            this.pbox_Horizontal.TabIndex = 4;
            this.pbox_Horizontal.TabStop = false;
            this.pbox_Horizontal.Click += new System.EventHandler(this.pbox_Horizontal_Click);
            //
            // pbox_Vertical
            //
            this.pbox_Vertical.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pbox_Vertical.BackgroundImage")));
            this.pbox_Vertical.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbox_Vertical.Location = new System.Drawing.Point(20, 20);
            this.pbox_Vertical.Name = "pbox_Vertical";
            this.pbox_Vertical.Size = new System.Drawing.Size(63, 46);
            this.pbox_Vertical.TabIndex = 5;
            this.pbox_Vertical.TabStop = false;
            this.pbox_Vertical.Click += new System.EventHandler(this.pbox_Vertical_Click);
            //
            // btn_Add
            //
            this.btn_Add.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btn_Add.Location = new System.Drawing.Point(237, 424);
            this.btn_Add.Name = "btn_Add";
            this.btn_Add.Size = new System.Drawing.Size(75, 23);
            this.btn_Add.TabIndex = 14;
            this.btn_Add.Text = "确定";
            this.btn_Add.UseVisualStyleBackColor = true;
            this.btn_Add.Click += new System.EventHandler(this.btn_Add_Click);
            //
            // btn_Close
            //
            this.btn_Close.Location = new System.Drawing.Point(345, 424);
            this.btn_Close.Name = "btn_Close";
            this.btn_Close.Size = new System.Drawing.Size(75, 23);
            this.btn_Close.TabIndex = 15;
            this.btn_Close.Text = "取消";
            this.btn_Close.UseVisualStyleBackColor = true;
            this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
            //
            // panel_title
            //
            this.panel_title.BackColor = System.Drawing.Color.LightBlue;
            this.panel_title.Controls.Add(this.label);
            this.panel_title.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel_title.Location = new System.Drawing.Point(0, 0);
            this.panel_title.Name = "panel_title";
            this.panel_title.Size = new System.Drawing.Size(430, 69);
            this.panel_title.TabIndex = 19;
            //
            // label
            //
            this.label.AutoSize = true;
            this.label.Font = new System.Drawing.Font("楷体", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label.ForeColor = System.Drawing.Color.Black;
            this.label.Location = new System.Drawing.Point(89, 22);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(253, 29);
            this.label.TabIndex = 1;
            this.label.Text = "报表打印页面设置";
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            //
            // frm_PrintConfig
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.AliceBlue;
            this.ClientSize = new System.Drawing.Size(430, 449);
            this.Controls.Add(this.panel_title);
            this.Controls.Add(this.btn_Close);
            this.Controls.Add(this.btn_Add);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.gBoxMargins);
            this.Controls.Add(this.gBOxData);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frm_PrintConfig";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "页面设置";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frm_ReportConfig_Load);
            this.gBOxData.ResumeLayout(false);
            this.gBOxData.PerformLayout();
            this.gBoxMargins.ResumeLayout(false);
            this.gBoxMargins.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_right)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_left)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_bott)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.upDown_top)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbox_Horizontal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbox_Vertical)).EndInit();
            this.panel_title.ResumeLayout(false);
            this.panel_title.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
