/*
 * Drives the 成本核算 menu's jobs end to end. WithHis starts account set 01 with its period tables and
 * loads a separate HIS schema from stubs/HIS/his.sql. It stores that schema's connection string
 * under HIS服务器 and grants the login every item of the menu. Each test then seeds rows with Sql,
 * clicks one job through Run, which waits on the progress form's worker thread, and compares
 * result tables as Rows strings. The assessment test instead polls for the job's message box,
 * closes it on the box's own thread and joins the worker afterwards.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using VELRETRO;
using Xunit;

namespace VELRETRO.Tests
{
    /// <summary>
    /// The 成本核算 menu's costing and HIS jobs, each clicked from the main window on account set 01, period 202403,
    /// with the HIS database (stubs/HIS/his.sql) as a schema of its own beside the program's.
    /// </summary>
    public class CostingTests
    {
        /// <summary>The period's tables, the HIS schema and its login setting, and the staff number's 成本核算 items.</summary>
        static FormMain WithHis(string schema)
        {
            // Gives a schema with account set 01 started and the 202403 tables created, so every
            // tb01202403_ table the tests fill exists.
            FormMain form = Database.WithPeriodTables(schema);
            // The HIS schema is named after the test's schema, which is why the seed statements
            // write to tables such as vt_xmcb_his.his_srxm.
            string his = schema + "_his";
            // Dropping with cascade before creating lets a rerun start from an empty HIS schema,
            // whatever an earlier run left in it.
            Global.ExecuteSQL("drop schema if exists " + his + " cascade");
            Global.ExecuteSQL("create schema " + his);
            // The catalog in this connection string is the HIS schema, just as Database.Fresh logs
            // in to a schema as a database.
            var conn = Global.ConnectDB("Provider=SQLOLEDB.1;Data Source=127.0.0.1;Initial Catalog=" + his + ";User ID=postgres;Password=postgres");
            // Runs the whole his.sql script on that connection, which creates the HIS tables the
            // seed statements insert into.
            Global.ExecuteSQL(File.ReadAllText(HisSql()), conn);
            conn.Close();
            // The job reads this HIS服务器 row of account set 01 to reach the HIS schema; the item
            // cost test deletes it to make the connection fail.
            Sql("insert into tbyyjbxx_zt (zt, mc, sj) values('01', 'HIS服务器', 'Server=127.0.0.1;Database=" + his + ";UID=postgres;PWD=postgres')");
            // Writes one permission per item under barSubItemCost, keyed 'syvenex|成本核算|' plus its
            // caption, so an item added to the menu needs no change here.
            foreach (BarItem item in form.barSubItemCost.LinksPersistInfo.Select(l => l.Item))
                Sql("insert into tbQX_zt (zt, gh, qx) values('01', 'postgres', 'syvenex|成本核算|" + item.Caption + "')");
            // Applies the stored permissions to the bar items; Run then asserts that each clicked
            // button is enabled.
            Global.MenuSetting("syvenex", form.barManager, "postgres");
            return form;
        }

        static string HisSql()
        {
            // Walks up from the test binaries' directory, parent by parent, until one holds
            // stubs/HIS/his.sql, so the script is found wherever the build output sits below it.
            for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "stubs/HIS/his.sql")))
                    return Path.Combine(d.FullName, "stubs/HIS/his.sql");
            // Reaching the root without a match fails the test here.
            throw new FileNotFoundException("stubs/HIS/his.sql");
        }

        static void Sql(params string[] statements)
        {
            // Each statement is checked on its own, so a -1 from ExecuteSQL fails the test at the
            // statement that caused it, and the later statements don't run.
            foreach (string s in statements)
                Assert.NotEqual(-1, Global.ExecuteSQL(s));
        }

        static void Run(BarButtonItem item)
        {
            // Checks that the permissions set by WithHis reached this button before clicking it.
            Assert.True(item.Enabled);
            // The click hands the job to Global.formProgress. Its m_thread is joined next, so the
            // result tables are complete before any assertion reads them.
            item.PerformClick();
            Global.formProgress.m_thread.Join();
        }

        /// <summary>The rows of a query, cells joined by '|', numbers rounded to 2 places, rows by ';'.</summary>
        static string Rows(string sql)
        {
            // Flattens a result so a whole table compares as one string. A double 137.5 stays
            // '137.5' and 300 stays '300', written in the invariant culture so no comma separator
            // appears. Other values go through Convert.ToString, so a null cell becomes an empty
            // string, as in '002|0101|'.
            DataTable t = Global.GetTable(sql);
            return string.Join(";", t.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v =>
                v is double || v is decimal || v is float ? Math.Round(Convert.ToDouble(v), 2).ToString(CultureInfo.InvariantCulture) : Convert.ToString(v)))));
        }

        static void Departments()
        {
            // Four responsibility centres with distinct mzsx values, and the HIS department codes
            // H11 and H41 mapped through zrzxbmdz to 内科 and 药房.
            Sql("insert into tb01202403_zrzx (bm, mc, nbbm, mzsx, jjcbzx) values('0101', '内科', 'NK', '门诊', 0)",
                "insert into tb01202403_zrzx (bm, mc, nbbm, mzsx, jjcbzx) values('0201', '外科', 'WK', '住院', 0)",
                "insert into tb01202403_zrzx (bm, mc, nbbm, mzsx, jjcbzx) values('0301', '检验科', 'JYK', '医技', 0)",
                "insert into tb01202403_zrzx (bm, mc, nbbm, mzsx, jjcbzx) values('0401', '药房', 'YF', '药品', 0)",
                "insert into tb01202403_zrzxbmdz values('H11', '0101')",
                "insert into tb01202403_zrzxbmdz values('H41', '0401')");
        }

        [Fact]
        public void ItemCostSpreadsDepartmentCostsOverBilledItemsAtTheFormulasShares()
        {
            FormMain form = WithHis("vt_xmcb");
            Departments();
            // Staff 001 and 002 map from HIS doctors D01 and D02. Expense items Z01 and Z02 carry
            // their classes, with 1000 and 500 of Z01 booked to 内科 and 外科 and 300 of Z02 to 检验科.
            // Four formulas apply in order, and the last HIS billing row is dated April, outside
            // period 202403.
            Sql("insert into tb01202403_rydy (gh, xm, zrzx, nbbm, jssx) values('001', '张医生', '内科', 'R001', '0')",
                "insert into tb01202403_rydy (gh, xm, zrzx, nbbm, jssx) values('002', '李医生', '外科', 'R002', '0')",
                "insert into tb01202403_ryjsbmdz values('D01', '001')",
                "insert into tb01202403_ryjsbmdz values('D02', '002')",
                "insert into tb01202403_zcxm (dm, mc, tjfl, hsfl) values('Z01', '人员经费', '人员经费', '人员类')",
                "insert into tb01202403_zcxm (dm, mc, tjfl, hsfl) values('Z02', '卫生材料费', '卫生材料费', '材料类')",
                "insert into tb01202403_sxdy values('F01', '人员经费', '支出项目', '费用要素')",
                "insert into tb01202403_sxdy values('F02', '卫生材料费', '支出项目', '费用要素')",
                "insert into tb01202403_zc_r (xmbm, xmlx, zrzx, rygh, datetime, bgly, sj) values('Z01', '支出', '0101', '', '202403', 'ZC', 1000)",
                "insert into tb01202403_zc_r (xmbm, xmlx, zrzx, rygh, datetime, bgly, sj) values('Z01', '支出', '0201', '', '202403', 'ZC', 500)",
                "insert into tb01202403_zc_r (xmbm, xmlx, zrzx, rygh, datetime, bgly, sj) values('Z02', '支出', '0301', '', '202403', 'ZC', 300)",
                "insert into tb01202403_xmcb_gs values('1', 1, '/KD0;/K/L业务分类/V门诊={/ZH}*0.6')",
                "insert into tb01202403_xmcb_gs values('1', 2, '/KD0={/ZH}*0.2')",
                "insert into tb01202403_xmcb_gs values('1', 3, '/KD0;/K/L业务分类/V门诊={/K0201/ZH}*0.1')",
                "insert into tb01202403_xmcb_gs values('1', 4, '/KD0={/Z/E/L核算分类/V人员类,材料类}*0.5')",
                "insert into vt_xmcb_his.his_srxm values('1001', '普通门诊诊查费', '1', '', 'X001')",
                "insert into vt_xmcb_his.his_srxm values('1002', '血常规', '1', '', 'X002')",
                "insert into vt_xmcb_his.InsIncomeInterFace_Doc values('20240305', '0', '1', '', 'X001', '1001', 'H11', 'D01', '', 3, 300)",
                "insert into vt_xmcb_his.InsIncomeInterFace_Doc values('20240306', '0', '1', '', 'X002', '1002', 'H11', 'D01', '', 1, 100)",
                "insert into vt_xmcb_his.InsIncomeInterFace_Doc values('20240307', '0', '1', '', 'X001', '1001', 'H21', 'D02', '', 2, 200)",
                "insert into vt_xmcb_his.InsIncomeInterFace_Doc values('20240405', '0', '1', '', 'X001', '1001', 'H11', 'D01', '', 5, 500)");

            // without the HIS setting (nor a registry value) the job says so and writes nothing
            string his = Global.GetSingValue("select sj from tbyyjbxx_zt where mc='HIS服务器'");
            // The setting is saved in his before being deleted, so the first run has no HIS
            // connection; the row is put back for the second run.
            Sql("delete from tbyyjbxx_zt where mc='HIS服务器'");
            Run(form.barButtonItemXMCB);
            // Pumps pending messages so the progress text box shows the job's last line before it
            // is read.
            Application.DoEvents();
            Assert.EndsWith("错误:不能连接到HIS中间库", Global.formProgress.textBox.Text.TrimEnd());
            // The failed run leaves tb01202403_xmcb_sr empty and the HIS server element of the
            // connection blank.
            Assert.Equal("0", Global.GetSingValue("select count(*) from tb01202403_xmcb_sr"));
            Assert.Equal("", Global.GetConnStrElement("his", "ser"));
            Sql("insert into tbyyjbxx_zt (zt, mc, sj) values('01', 'HIS服务器', '" + his + "')");
            // the HIS server links back to this one by the program's own login
            Assert.Equal("127.0.0.1", Global.GetConnStrElement("local", "ser"));

            // Second run, with the setting restored: income comes from the HIS rows and costs are
            // spread by the formulas.
            Run(form.barButtonItemXMCB);

            // Income is summed per item and department: X001 billed at H11 gives 3 and 300 for
            // 0101, while the April row of 5 and 500 is left out.
            Assert.Equal("X001|0101|3|300;X001|0201|2|200;X002|0101|1|100",
                Rows("select srxm, zrzx, sl, je from tb01202403_xmcb_sr where srlx='1' order by srxm, zrzx"));
            // 60 % of the outpatient department's cost, then 20 % of every department's, each by its items' income;
            // then 10 % of 外科's by the outpatient department's income alone; a line for every item but those of both
            // accounting classes takes none
            Assert.Equal("X001|门诊|600;X001|住院|137.5;X002|门诊|200;X002|住院|12.5",
                Rows("select srxm, mzsx, cb from tb01202403_xmcb_fyys where fyys='F01' order by srxm, mzsx desc"));
            // Tracing the F01 lines: 60 % of 内科's 1000 is 600, split 450 and 150 by the income of
            // 300 and 100. Another 20 % of 内科's cost adds 200, split 150 and 50, giving 门诊 lines
            // of 600 and 200. 20 % of 外科's 500 is 100, all to X001. Then 10 % of it is 50, split
            // 37.5 and 12.5 by outpatient income, giving 住院 lines of 137.5 and 12.5. A count of
            // zero here means none of 检验科's 300 of Z02 reaches an item.
            Assert.Equal("0", Global.GetSingValue("select count(*) from tb01202403_xmcb_fyys where fyys<>'F01'"));
            // The job also writes each billed item's name under its program-side code, so 1001
            // appears as X001.
            Assert.Equal("X001|普通门诊诊查费;X002|血常规", Rows("select bm, mc from tbylxmbmdy order by bm"));
            // The table named by Global.m_strTT_mz gets each staff number's department code, found
            // through rydy's department name: 内科 gives 0101 and 外科 gives 0201.
            Assert.Equal("001|0101;002|0201", Rows("select gh, zrzx_code from " + Global.m_strTT_mz + " order by gh"));
        }

        /// <summary>A purchase-cost job (formula /CB) on the given HIS rows: its income rows and unit purchase costs of type srlx.</summary>
        static void PurchaseCost(string schema, Func<FormMain, BarButtonItem> job, string srlx, string income, string cost, params string[] rows)
        {
            FormMain form = WithHis(schema);
            Departments();
            Sql(rows);

            Run(job(form));

            // Both income and unit cost are filtered by srlx, so rows of other income types don't
            // enter the comparison.
            Assert.Equal(income, Rows("select srxm, zrzx, sl, je from tb01202403_xmcb_sr where srlx='" + srlx + "' order by srxm"));
            Assert.Equal(cost, Rows("select srxm, cb from tb01202403_ypwc_cb where srlx='" + srlx + "' order by srxm"));
        }

        /// <summary>
        /// Y001 is billed at H41, which maps to 药房 0401, so its income shows under 0401.
        /// </summary>
        [Fact]
        public void DrugCostTakesThePurchasePriceAtTheDefaultMarkup()
        {
            // 药品成本价计算 and the markup rates unset: 130 / 10 / 1.30
            PurchaseCost("vt_ypcb", form => form.barButtonItemYPCB, "0", "Y001|0401|10|130", "Y001|10",
                "insert into tb01202403_xmcb_gs values('0', 1, '/YP=/CB')",
                "insert into vt_ypcb_his.his_srxm values('Y001', '阿莫西林胶囊', '0', '01', '')",
                "insert into vt_ypcb_his.InsIncomeInterFace_Med values('20240310', '0', '0', '', null, 'Y001', 'H41', '', '', 10, 130)");
        }

        /// <summary>
        /// Traced: M001 sells 2 for 210, which is 105 each, and 105 / 1.05 gives 100. M002 sells 1
        /// for 2200, which is above 2100, so 2200 - 100 gives 2100.
        /// </summary>
        [Fact]
        public void MaterialCostTakesTheFixedPriceRule()
        {
            // 卫材成本价计算 unset: price / 1.05, or price - 100 above 2100
            PurchaseCost("vt_wlcb", form => form.barButtonItemWLCB, "2", "M001|0101|2|210;M002|0101|1|2200", "M001|100;M002|2100",
                "insert into tb01202403_xmcb_gs values('2', 1, '/WL=/CB')",
                "insert into vt_wlcb_his.InsIncomeInterFace_Doc values('20240311', '0', '2', '', null, 'M001', 'H11', 'D01', '', 2, 210)",
                "insert into vt_wlcb_his.InsIncomeInterFace_Doc values('20240312', '0', '2', '', null, 'M002', 'H11', 'D01', '', 1, 2200)");
        }

        [Fact]
        public void DiseaseCostPricesEachDiagnosisPaymentsAtTheUnitCosts()
        {
            // The seeded rows have the shapes the item, drug and material jobs write. X001's 600
            // of F01 and 150 of F02 over 10 units make 60 and 15 a unit, Y001 costs 10 a unit and
            // M001 costs 100.
            FormMain form = WithHis("vt_bzcb");
            Sql("insert into tb01202403_xmcb_fyys values('X001', '', '门诊', 0, 'F01', 600)",
                "insert into tb01202403_xmcb_fyys values('X001', '', '门诊', 0, 'F02', 150)",
                "insert into tb01202403_xmcb_sr values('X001', '1', '0', '0101', 10, 1000)",
                "insert into tb01202403_ypwc_cb values('Y001', '0', 10)",
                "insert into tb01202403_ypwc_cb values('M001', '2', 100)",
                "insert into vt_bzcb_his.his_srxm values('1001', '普通门诊诊查费', '1', '', 'X001')",
                "insert into vt_bzcb_his.his_icd values('J18', '肺炎', '')",
                "insert into vt_bzcb_his.his_icd values('K35', '急性阑尾炎', '')",
                "insert into vt_bzcb_his.his_brzdxx values('B001', 'J18', '医保', '20240310', '')",
                "insert into vt_bzcb_his.his_brzdxx values('B002', 'K35', '自费', '20240320', '')",
                "insert into vt_bzcb_his.his_brzdxx values('B003', 'J18', '医保', '20240205', '')",
                "insert into vt_bzcb_his.his_brffxx values('B001', '1001', 2, 200, '1', '202403', '')",
                "insert into vt_bzcb_his.his_brffxx values('B001', 'Y001', 3, 39, '0', '202403', '')",
                "insert into vt_bzcb_his.his_brffxx values('B002', '1001', 1, 100, '1', '202403', '')",
                "insert into vt_bzcb_his.his_brffxx values('B002', 'M001', 1, 105, '2', '202403', '')",
                "insert into vt_bzcb_his.his_brffxx values('B003', '1001', 1, 100, '1', '202402', '')");

            Run(form.barButtonItemBZCB);

            // Both HIS diagnoses are copied into tbicd with their names.
            Assert.Equal("J18|肺炎;K35|急性阑尾炎", Rows("select icdno, mc from tbicd order by icdno"));
            // B003's J18 visit in 202402 is left out, so J18 counts one patient. Income sums the
            // payments, 200 + 39 for J18 and 100 + 105 for K35, keeping each patient's brxz.
            Assert.Equal("J18|1|239|医保;K35|1|205|自费", Rows("select zyzd, ls, srje, brxz from tb01202403_bzcb_ls order by zyzd"));
            // Costs are units times unit cost. B001's 2 of 1001, whose item is X001, give 120 of
            // F01 and 30 of F02, and its 3 of Y001 give 30 under $$$$. B002's 1 of 1001 gives 60
            // and 15, and its 1 of M001 gives 100 under !!!!.
            Assert.Equal("J18|$$$$|30|医保;J18|F01|120|医保;J18|F02|30|医保;K35|!!!!|100|自费;K35|F01|60|自费;K35|F02|15|自费",
                Rows("select zyzd, fyys, cb, brxz from tb01202403_bzcb_fyys order by zyzd, fyys"));
            // No tb_tmp work table is left in the HIS schema once the job ends.
            Assert.Equal("0", Global.GetSingValue("select count(*) from pg_tables where schemaname='vt_bzcb_his' and tablename like 'tb_tmp%'"));
        }

        [Fact]
        public void IncomeItemMappingWritesEachHisItemsOutpatientAndInpatientItem()
        {
            FormMain form = WithHis("vt_srdzb");
            // Each HIS item's type and fourth column pick the srxmdldz row with the same two
            // values, whose last two columns become its 门诊 and 住院 items.
            Sql("insert into vt_srdzb_his.his_srxm values('1001', '普通门诊诊查费', '1', 'A', 'X001')",
                "insert into vt_srdzb_his.his_srxm values('1002', '血常规', '1', 'B', 'X002')",
                "insert into vt_srdzb_his.his_srxm values('Y001', '阿莫西林胶囊', '0', '01', '')",
                "insert into tb01202403_srxmdldz values('1', 'A', 'S01', 'S02')",
                "insert into tb01202403_srxmdldz values('1', 'B', 'S03', '')",
                "insert into tb01202403_srxmbmdz values('1001_1', 'OLD', '门诊')");

            Run(form.barButtonItemSRDZB);

            // Keys join the HIS code and type, as in 1001_1. The OLD row is replaced, and 1002's
            // empty 住院 item writes no row. Y001, with no matching srxmdldz row, writes none.
            Assert.Equal("1001_1|S01|门诊;1001_1|S02|住院;1002_1|S03|门诊",
                Rows("select srxm_his, srxm, srxm_lx from tb01202403_srxmbmdz order by srxm_his, srxm"));
        }

        [Fact]
        public void AssessmentSyncCopiesUnitsAndStaffAndListsTheUnmappedUnit()
        {
            FormMain form = WithHis("vt_kh");
            // Units: 01 has 0101, marked khdy '1', and that unit's child 010101; 02 and its child
            // 0201 are marked jjcbzx 1. Staff 001 sits in 010101 and 002 in 0101.
            Sql("insert into tb01202403_zrzxall (bm, mc, sjbm, mzsx, jjcbzx, khdy, xnks, mj) values('01', '内科系统', '', '', 0, '0', '0', '0')",
                "insert into tb01202403_zrzxall (bm, mc, sjbm, mzsx, jjcbzx, khdy, xnks, mj) values('0101', '内科', '01', '住院', 0, '1', '0', '1')",
                "insert into tb01202403_zrzxall (bm, mc, sjbm, mzsx, jjcbzx, khdy, xnks, mj) values('010101', '内科门诊', '0101', '门诊', 0, '0', '0', '1')",
                "insert into tb01202403_zrzxall (bm, mc, sjbm, mzsx, jjcbzx, khdy, xnks, mj) values('02', '药剂科', '', '', 1, '0', '0', '0')",
                "insert into tb01202403_zrzxall (bm, mc, sjbm, mzsx, jjcbzx, khdy, xnks, mj) values('0201', '药房', '02', '药品', 1, '0', '0', '1')",
                "insert into tb01202403_rydy (gh, xm, zrzx, jssx, zrzx_code, bz) values('001', '张医生', '内科门诊', '0', '010101', '门诊坐诊')",
                "insert into tb01202403_rydy (gh, xm, zrzx, jssx, zrzx_code, bz) values('002', '王护士', '内科', '1', '0101', '')");

            Assert.True(form.barButtonItemKH.Enabled);
            // Clicked without Run, since Run's Join would return only after the job's message box
            // is closed.
            form.barButtonItemKH.PerformClick();
            Thread job = Global.formProgress.m_thread;
            FormMsgBox box = null;
            // Polls every 50 ms for the job's FormMsgBox. If the job ends first, box stays null
            // and the next assertion fails instead of the test hanging.
            while (box == null && job.IsAlive)
            {
                box = Application.OpenForms.OfType<FormMsgBox>().FirstOrDefault();
                Thread.Sleep(50);
            }
            Assert.NotNull(box);
            // Each unmapped unit is listed as its code, two spaces, its name and ';' with a line
            // break; only 0201 药房 is listed, not its parent 02.
            Assert.Equal("0201  药房;\r\n", box.Controls.OfType<TextBox>().Single().Text);
            // Invoke runs Close on the thread that owns the box's handle.
            box.Invoke((MethodInvoker)box.Close);
            job.Join();

            // Only 0101, marked khdy '1', and its parent 01 become assessment units, keeping mj
            // from tb01202403_zrzxall.
            Assert.Equal("0101|1;01|0", Rows("select bm, mj from tb01202403_khdy order by mj desc"));
            // Each unit maps to itself, and 010101, below 0101, maps to that assessment unit.
            Assert.Equal("01|01;0101|0101;010101|0101", Rows("select zrzx_his, zrzx_cbhs from tb01202403_khdybmdz order by zrzx_his"));
            // Staff keep their bz, and 001 moves from 010101 to 0101 above it.
            Assert.Equal("001|0101|门诊坐诊;002|0101|", Rows("select gh, zrzx, bz from tb01202403_khrydy order by gh"));
            Assert.Equal("001|001;002|002", Rows("select ryjs_his, ryjs_cbhs from tb01202403_khrybmdz order by ryjs_his"));
        }
    }
}
