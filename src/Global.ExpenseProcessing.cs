/*
 * Runs the expense (支出) allocation passes of a cost-accounting job against SQL tables and reports
 * progress through a FormProgressNew. Each public entry point first applies the same registration
 * check. It then sets the shared static fields str_zc and str_zc_lx, resolves table names and
 * rebuilds a set of scratch tables (the str_rt_* names) beside the real ones (str_t_*). The
 * selected report months are copied or computed into the scratch tables, and one or more
 * allocation steps run there. SetRealDateFromRT then replaces the matching real rows with the
 * scratch rows, and every path past the check drops the scratch tables at the end.
 */
using System;
using System.Collections;
using System.Management;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using Microsoft.Office.Interop.Owc11;


namespace VELRETRO
{
    public partial class Global
    {
        #region set real zrzx, use RT to real

        /// <summary>
        /// Merges each scratch table into its real counterpart. When the scratch table has rows,
        /// real rows whose concatenated key columns appear in it are deleted, and then every
        /// scratch row is inserted with select *, so both tables must keep the same column order.
        /// An empty scratch table leaves its real table untouched, which is why each pair is
        /// guarded by a count. The delete must come before the insert, or the real table would hold
        /// both the old and the new copy of a row.
        /// </summary>
        private static void SetRealDateFromRT(FormProgressNew dPro)
        {
            // select real
            dPro.ShowText("正在转入数据");
            string strSQL = null;
            strSQL = " select count(*) from " + str_rt_sr_R;
            int iRecordCount = GetSingValueInt(strSQL);
            if (iRecordCount > 0)
            {
                // The key columns are joined with + into one string on each side, so a real row is
                // replaced when its whole concatenated text equals that of some scratch row.
                strSQL = " delete from " + str_t_sr_R + " where (XMBM+BGLY+ZRZX+RYGH+DateTime)  in (select (XMBM+BGLY+ZRZX+RYGH+DateTime) from " + str_rt_sr_R + ")";
                ExecuteSQL(strSQL);
                strSQL = " insert into " + str_t_sr_R + " select * from " + str_rt_sr_R;
                ExecuteSQL(strSQL);
            }
            // Progress advances after each table pair whether or not that pair had rows to merge.
            dPro.progressBar.Value = 2;


            strSQL = " select count(*) from " + str_rt_sr_K;
            iRecordCount = GetSingValueInt(strSQL);
            if (iRecordCount > 0)
            {
                strSQL = " delete from " + str_t_sr_K + " where (XMBM+BGLY+ZRZX+DateTime)  in ( select (XMBM+BGLY+ZRZX+DateTime) from " + str_rt_sr_K + ")";
                ExecuteSQL(strSQL);
                strSQL = " insert into " + str_t_sr_K + " select * from " + str_rt_sr_K;
                ExecuteSQL(strSQL);
            }
            dPro.progressBar.Value = 3;


            strSQL = " select count(*) from " + str_rt_zc_R;
            iRecordCount = GetSingValueInt(strSQL);
            if (iRecordCount > 0)
            {
                strSQL = " delete from " + str_t_zc_R + " where (XMBM+XMLX+BGLY+ZRZX+RYGH+DateTime) in (select (XMBM+XMLX+BGLY+ZRZX+RYGH+DateTime) from " + str_rt_zc_R + ")";
                ExecuteSQL(strSQL);
                strSQL = " insert into " + str_t_zc_R + " select * from " + str_rt_zc_R;
                ExecuteSQL(strSQL);
            }
            dPro.progressBar.Value = 4;

            strSQL = " select count(*) from " + str_rt_zc_r_fxfz;
            iRecordCount = GetSingValueInt(strSQL);
            if (iRecordCount > 0)
            {
                // This analysis table's key adds zrzx_from and xmlx, so rows for the same
                // department and person that come from different source departments or item types
                // are replaced separately.
                strSQL = " delete from " + str_t_zc_r_fxfz + " where (XMBM+BGLY+ZRZX+RYGH+DateTime+zrzx_from+xmlx) in (select (XMBM+BGLY+ZRZX+RYGH+DateTime+zrzx_from+xmlx) from " + str_rt_zc_r_fxfz + ")";
                ExecuteSQL(strSQL);
                strSQL = " insert into " + str_t_zc_r_fxfz + " select * from " + str_rt_zc_r_fxfz;
                ExecuteSQL(strSQL);
            }
            dPro.progressBar.Value = 4;

            strSQL = " select count(*) from " + str_rt_zc_K;
            iRecordCount = GetSingValueInt(strSQL);
            if (iRecordCount > 0)
            {
                strSQL = " delete from " + str_t_zc_K + " where (XMBM+BGLY+ZRZX+DateTime)  in (select (XMBM+BGLY+ZRZX+DateTime) from " + str_rt_zc_K + ")";
                ExecuteSQL(strSQL);
                strSQL = " insert into " + str_t_zc_K + " select * from " + str_rt_zc_K;
                ExecuteSQL(strSQL);
            }
            dPro.progressBar.Value = 5;

            strSQL = " select count(*) from " + str_rt_fpxs_R;
            iRecordCount = GetSingValueInt(strSQL);
            if (iRecordCount > 0)
            {
                // The allocation tables also key on FPYJ and xmlx, so each allocation basis and
                // item type is replaced on its own.
                strSQL = " delete from " + str_t_fpxs_R + " where (xmbm+xmlx+ZRZX+RYGH+FPYJ+bgly+datetime)  in (select (xmbm+xmlx+ZRZX+RYGH+FPYJ+bgly+datetime) from " + str_rt_fpxs_R + ")";
                ExecuteSQL(strSQL);
                strSQL = " insert into " + str_t_fpxs_R + " select * from " + str_rt_fpxs_R;
                ExecuteSQL(strSQL);
            }
            dPro.progressBar.Value = 6;

            strSQL = " select count(*) from " + str_rt_fpxs_K;
            iRecordCount = GetSingValueInt(strSQL);
            if (iRecordCount > 0)
            {
                strSQL = " delete from " + str_t_fpxs_K + " where (xmbm+xmlx+ZRZX+FPYJ+bgly+datetime)  in ( select (xmbm+xmlx+ZRZX+FPYJ+bgly+datetime) from " + str_rt_fpxs_K + ")";
                ExecuteSQL(strSQL);
                strSQL = " insert into " + str_t_fpxs_K + " select * from " + str_rt_fpxs_K;
                ExecuteSQL(strSQL);
            }
            dPro.progressBar.Value = 7;
        }
        #endregion

        #region 辅助成本
        /// <summary>
        /// Runs only the auxiliary-cost (辅助成本) pass over expense rows already stored. The selected
        /// months are copied from the real expense detail table into the scratch one, and
        /// ProcessZC_FZCB works on them. Only when it returns true are the scratch results merged
        /// back; on false the real tables keep their old rows and a message is shown.
        /// </summary>
        public static void ProcessZC_FB_FZ(ArrayList aBG, string strZC, FormProgressNew dPro)
        {
            bool bCheck = false;
            // The check passes when the stored serial is non-empty and equals either registration
            // code. Otherwise it still passes if at most one table name matches
            // tb<account>_______SR_R (seven single-character wildcards) across all accounts listed
            // in tb_HIS_ZT. Two or more matches make the method return before any table is
            // touched.
            string strLicence = GetSerialNoFromReg();
            string strKey = GetRegCode();
            string strKey_Only = GetRegCode_Only();
            if (strLicence != "" && strKey != "" && (strLicence == strKey || strLicence == strKey_Only))
                bCheck = true;
            if (!bCheck)
            {
                ArrayList aZT = new ArrayList();
                ArrayList aTB = new ArrayList();
                FillArray(aZT, " select bh from tb_HIS_ZT ");
                for (int i = 0; i < aZT.Count; i++)
                {
                    FillArray(aTB, "SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb" + aZT[i].ToString() + "_______SR_R'", aZT[i].ToString());
                }

                if (aTB.Count > 1)
                    bCheck = false;
                else
                    bCheck = true;

            }
            if (!bCheck)
                return;

            #region 生成支出临时表
            // These shared static fields are assigned before the table-name and scratch-table
            // calls that follow, and every entry point in this file fixes str_zc_lx to 支出.
            str_zc = strZC;
            str_zc_lx = "支出";

            GetTableName();

            GetRandomTableName();

            // Dropping first means CreateRandomTable never meets scratch tables left behind by an
            // earlier run.
            DropRandomTable();

            CreateRandomTable();

            foreach (CBGCL cBG in aBG)
            {
                // Each CBGCL picks one report source (bgly equal to m_sBH) for one period, where
                // m_sDate is compared with the first six characters of DateTime.
                ExecuteSQL(" insert into " + str_rt_zc_R + " select * from " + str_t_zc_R + " where  substring(DateTime,1,6) ='" + cBG.m_sDate + "' and bgly = '" + cBG.m_sBH + "'");
            }
            #endregion

            if (!ProcessZC_FZCB(aBG, dPro))
            {
                dPro.ShowText("辅助成本处理错误");
            }
            else
            {
                SetRealDateFromRT(dPro);
                dPro.ShowText("处理完毕");
            }

            // Runs on both the success and the failure path, so the scratch tables never outlive
            // the call.
            DropRandomTable();
        }

        /// <summary>
        /// Runs the indirect-benefit (间接效益) pass. Entries whose m_sBH is *3 or *4 are removed from
        /// the caller's aBG list, so the caller sees the shortened list afterwards. Their rows are
        /// not copied into the scratch table; instead ProcessZC_Star_yp handles them, and it runs
        /// only if at least one such entry was removed and ProcessZC_JJXY succeeded.
        /// </summary>
        public static void ProcessZC_FB_JJXY(ArrayList aBG, string strZC, FormProgressNew dPro)
        {
            bool bCheck = false;
            string strLicence = GetSerialNoFromReg();
            string strKey = GetRegCode();
            string strKey_Only = GetRegCode_Only();
            if (strLicence != "" && strKey != "" && (strLicence == strKey || strLicence == strKey_Only))
                bCheck = true;
            if (!bCheck)
            {
                ArrayList aZT = new ArrayList();
                ArrayList aTB = new ArrayList();
                FillArray(aZT, " select bh from tb_HIS_ZT ");
                for (int i = 0; i < aZT.Count; i++)
                {
                    // Same registration check as in ProcessZC_FB_FZ.
                    FillArray(aTB, "SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb" + aZT[i].ToString() + "_______SR_R'", aZT[i].ToString());
                }

                if (aTB.Count > 1)
                    bCheck = false;
                else
                    bCheck = true;

            }
            if (!bCheck)
                return;

            #region 生成支出临时表
            str_zc = strZC;
            str_zc_lx = "支出";

            GetTableName();

            GetRandomTableName();

            DropRandomTable();

            CreateRandomTable();


            // 先做药品的间接效益
            ArrayList aList = new ArrayList();
            foreach (CBGCL aBtmp in aBG)
            {
                if (aBtmp.m_sBH == "*3" || aBtmp.m_sBH == "*4")
                {
                    aList.Add(aBtmp);
                }
            }
            // Entries are removed in a second loop because removing from an ArrayList while
            // enumerating it with foreach throws InvalidOperationException.
            foreach (CBGCL aBtmp in aList)
            {
                aBG.Remove(aBtmp);
            }


            foreach (CBGCL cBG in aBG)
            {
                ExecuteSQL(" insert into " + str_rt_zc_R + " select * from " + str_t_zc_R + " where  substring(DateTime,1,6) ='" + cBG.m_sDate + "' and bgly = '" + cBG.m_sBH + "'");
            }
            #endregion

            if (!ProcessZC_JJXY(aBG, dPro))
            {
                dPro.ShowText("间接效益成本处理错误");
            }
            else
            {
                if(aList.Count>0)
                    ProcessZC_Star_yp(dPro);
                SetRealDateFromRT(dPro);
                dPro.ShowText("处理完毕");
            }

            DropRandomTable();
        }

        #endregion

        #region 药品一次性摊销到最终服务科室的处理

        /// <summary>
        /// Deletes the rows that ProcessZC_Star_yp inserts: rows of the analysis table tagged 间接效益
        /// whose xmbm is a ypft_cbxm_ item configured for the current account m_strZT. Clearing
        /// them first means running the share-out again does not add a second copy.
        /// </summary>
        public static void ProcessZC_Star_yp_del()
        {
            string strSQL;
            string strWhere;
            strWhere = " xmbm in ( select sj from tbyyjbxx_zt where zt = '" + m_strZT + "' and mc like 'ypft_cbxm_%')";
            strSQL = " delete from " + str_t_zc_r_fxfz + " where " + strWhere + " and xmlx='间接效益'";
            ExecuteSQL(strSQL);
        }
        /// <summary>
        /// 处理药品的摊销问题 ，将原始的药品收入科室的药品由于一次性摊销造成并进已摊销的某些项目的卫材成本 摊出的
        /// 按照卫材成本的项目分类，电话到相对应收入项目的摊销项目里，最终以间接效益的方式表示
        /// </summary>
        /// <param name="dPro"></param>
       public static void ProcessZC_Star_yp(FormProgressNew dPro)
        {
            dPro.LoadData("正在处理药品卫材成本处理，请稍候...");
            ProcessZC_Star_yp_del();
            dPro.ShowText("处理原始数据: \n");
            string strSQL,strTempName,strTempNameSr;
            string strWhereZcCb, strWhereSrCb;
            // Cost rows qualify when the item is a ypft_cbxm_ item of this account and the
            // department has mzsx 药品 and jjcbzx 2; the query below repeats the jjcbzx filter on
            // its own.
            strWhereZcCb = " xmbm in ( select sj from tbyyjbxx_zt where zt = '"+m_strZT +"' and mc like 'ypft_cbxm_%') and zrzx  in (select bm from "+ str_t_zrzx +" where mzsx='药品' and jjcbzx='2' ) ";
            
            //开始将原始的卫材成本部分技术到科室的汇总
            strTempName = GetTempTableName()+"_zcr";
            // SELECT INTO creates the cost work table, summed per item, department, period and
            // report source. The literal 'cccccccccc' makes the type column ten characters wide,
            // so the index numbers written later fit. Rows that are never reclassified keep this
            // text, which never equals a revenue row's type, so they drop out of the final join.
            strSQL = " select xmbm,zrzx,datetime,bgly,sum(sj ) cb, 'cccccccccc' type into " + strTempName + " from " + str_t_zc_R + 
                " where " + strWhereZcCb + " and xmlx='支出' and zrzx in (select bm from "+str_t_zrzx +" where jjcbzx='2') group by xmbm,zrzx,datetime,bgly ";
            ExecuteSQL(strSQL);
            // Totals below 0.0001 in absolute value are removed whatever their sign.
            strSQL = " delete from " + strTempName +" where abs(cb)<0.0001";
            //清理成本少于极限值的项目
            ExecuteSQL(strSQL);
            //收入的项目分类
            strWhereSrCb = " xmbm in ( select sj from tbyyjbxx_zt where zt = '" + m_strZT + "' and mc like 'ypft_srxm_%')";
            //对科室收入进行汇总，根据收入的人员分摊点数合计
            strTempNameSr = GetTempTableName() + "_srr";
            // Revenue is summed per item, department and person, only from report sources whose
            // zcfl is 主表 and from departments with jjcbzx 0. 'ssssssssss' sizes the type column
            // like the cost table, and 0.0000 gives zs a four-decimal numeric column to receive
            // the totals later.
            strSQL = " select xmbm,zrzx,rygh,sum(sj) sr, 'ssssssssss' type,0.0000 zs into " + strTempNameSr + 
                " from " + str_t_hssj_R + " where " + strWhereSrCb + " and bgly in (select no from " +str_t_bggl +" where zcfl='主表') and zrzx in (select bm from "+str_t_zrzx+ " where jjcbzx='0')  group by xmbm,zrzx,rygh";
            ExecuteSQL(strSQL);
            //对项目进行初步分类
            ArrayList aListZc = new ArrayList();  //这个列表 主要是为了与tbyyjbxx_zt中设置的次分类符合，设置高次级别的项目是优先，查找之用
            // Entry i of aListZc pairs with entry i of aListSr, and that index becomes the type
            // value that links a cost category to the revenue category that bears it.
            aListZc.Add("ypft_cbxm_mzxy%");
            aListZc.Add("ypft_cbxm_mzzcy%");
            aListZc.Add("ypft_cbxm_mzcy%");
            aListZc.Add("ypft_cbxm_zyxy%");
            aListZc.Add("ypft_cbxm_zyzcy%");
            aListZc.Add("ypft_cbxm_zycy%");
            aListZc.Add("ypft_cbxm_wc%");
            ArrayList aListSr = new ArrayList();
            aListSr.Add("ypft_srxm_mzxy%");
            aListSr.Add("ypft_srxm_mzzcy%");
            aListSr.Add("ypft_srxm_mzcy%");
            aListSr.Add("ypft_srxm_zyxy%");
            aListSr.Add("ypft_srxm_zyzcy%");
            aListSr.Add("ypft_srxm_zycy%");
            aListSr.Add("ypft_srxm_wc%");
            // The updates run in list order and each overwrites type, so an item matching several
            // patterns ends with the highest matching index.
            for (int i = 0; i < aListZc.Count; i++)
            { 
                //原始卫材成本中的项目，部分不能分摊的项目
               strSQL ="update  "+ strTempName+ " set type='"+i+ "' where xmbm in ( select sj from tbyyjbxx_zt where zt = '" + m_strZT + "' and mc like '" + aListZc[i]+ "')";
               ExecuteSQL(strSQL);
               //原始收入中能分摊药品成本的项目
               strSQL = "update  " + strTempNameSr + " set type='" + i + "' where xmbm in ( select sj from tbyyjbxx_zt where zt = '" + m_strZT + "' and mc like '" + aListSr[i] + "')";
               ExecuteSQL(strSQL);
            }
            string strtSr2;
            strtSr2 = strTempNameSr+"2";
            // Collapses revenue to department, person and category; zs is still zero at this point
            // because every row started at 0.0000.
            strSQL = " select zrzx,rygh,sum(sr) sr,  type,sum( zs) zs into " + strtSr2 + " from " + strTempNameSr + " group by zrzx,rygh,type";
            ExecuteSQL(strSQL);
            //通过按种类分类的方式，计算科室与对应项目类型的总点数，该位置备用
            string strtZs;
            strtZs = GetTempTableName() + "_zs";
            // zs for each category is the total revenue of that category over all departments and
            // persons; the next update copies it onto every collapsed row of the same category.
            strSQL = " select type,sum(sr) zs into " + strtZs + " from " + strTempNameSr + " group by type ";
            ExecuteSQL(strSQL);
            strSQL="update "+strtSr2+" set zs =b.zs from "+strtSr2+" a, "+strtZs+" b where a.type =b.type";
            ExecuteSQL(strSQL);
            //将结果放到分析中间层中
            strSQL = "insert into " + str_t_zc_r_fxfz + " select zc.xmbm,'间接效益' xmlx,zc.zrzx zrzx_from,sr.zrzx,sr.rygh,zc.datetime,zc.bgly,zc.cb*sr.sr/sr.zs sj from "+
                strTempName +" zc,"+strtSr2+" sr where zc.type=sr.type ";
            ExecuteSQL(strSQL);

            //数据处理完成之后 设置为未更新的状态，以便在统计的时候重新更新
            strSQL = " delete from " + str_t_rwxx + " where mc ='药品成本分摊'";
            ExecuteSQL(strSQL);
            strSQL = " insert into " + str_t_rwxx + " values('药品成本分摊','1')";
            ExecuteSQL(strSQL);
        }
        #endregion

        #region 科内转移
        /// <summary>
        /// Runs only the in-department transfer (科内转移) pass. It uses the same check, copy, process
        /// and merge sequence as ProcessZC_FB_FZ, with ProcessZC_KNZY as the processing step.
        /// </summary>
        public static void ProcessZC_FB_KN(ArrayList aBG, string strZC, FormProgressNew dPro)
        {
            bool bCheck = false;
            string strLicence = GetSerialNoFromReg();
            string strKey = GetRegCode();
            string strKey_Only = GetRegCode_Only();
            if (strLicence != "" && strKey != "" && (strLicence == strKey || strLicence == strKey_Only))
                bCheck = true;
            if (!bCheck)
            {
                ArrayList aZT = new ArrayList();
                ArrayList aTB = new ArrayList();
                FillArray(aZT, " select bh from tb_HIS_ZT ");
                for (int i = 0; i < aZT.Count; i++)
                {
                    FillArray(aTB, "SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb" + aZT[i].ToString() + "_______SR_R'", aZT[i].ToString());
                }

                if (aTB.Count > 1)
                    bCheck = false;
                else
                    bCheck = true;

            }
            if (!bCheck)
                return;

            #region 生成支出临时表
            str_zc = strZC;
            str_zc_lx = "支出";

            GetTableName();

            GetRandomTableName();

            DropRandomTable();

            CreateRandomTable();

            foreach (CBGCL cBG in aBG)
            {
                ExecuteSQL(" insert into " + str_rt_zc_R + " select * from " + str_t_zc_R + " where  substring(DateTime,1,6) ='" + cBG.m_sDate + "' and bgly = '" + cBG.m_sBH + "'");
            }
            #endregion

            if (!ProcessZC_KNZY(aBG, dPro))
            {
                dPro.ShowText("科内转移处理错误");
            }

            else
            {
                SetRealDateFromRT(dPro);
                dPro.ShowText("处理完毕");
            }

            DropRandomTable();
        }
        #endregion 

        #region 科室归集模式
        /// <summary>
        /// Department-collection mode: builds expense rows from source data one CBGCL at a time and
        /// writes them straight into the real expense table. It then runs the auxiliary-cost pass
        /// and, only if that succeeds, the transfer pass. Unlike ProcessZC, it does not drop
        /// scratch tables before CreateRandomTable and does not call SetRealDateFromRT at the end.
        /// </summary>
        public static void ProcessZC_KS(ArrayList aBG, string strZC, FormProgressNew dPro)
        {

            bool bCheck = false;
            string strLicence = GetSerialNoFromReg();
            string strKey = GetRegCode();
            string strKey_Only = GetRegCode_Only();
            if (strLicence != "" && strKey != "" && (strLicence == strKey || strLicence == strKey_Only))
                bCheck = true;
            if (!bCheck)
            {
                ArrayList aZT = new ArrayList();
                ArrayList aTB = new ArrayList();
                FillArray(aZT, " select bh from tb_HIS_ZT ");
                for (int i = 0; i < aZT.Count; i++)
                {
                    FillArray(aTB, "SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb" + aZT[i].ToString() + "_______SR_R'", aZT[i].ToString());
                }

                if (aTB.Count > 1)
                    bCheck = false;
                else
                    bCheck = true;

            }
            if (!bCheck)
                return;

            #region 生成支出临时表
            str_zc = strZC;
            str_zc_lx = "支出";

            GetTableName();

            GetRandomTableName();

            CreateRandomTable();

            foreach (CBGCL cBG in aBG)
            {
                // Called per entry before the three steps, so the str_rt_R copy below carries only
                // what those steps produced for this entry; the steps run in the order Y, K, R.
                ClearRandomTable();

                // Any failing step drops the scratch tables and returns at once, while rows
                // inserted and sfcl flags set for earlier entries stay in place.
                if (!ProcessZC_Y(cBG, dPro))
                {
                    dPro.ShowText("处理错误");
                    DropRandomTable();
                    return;
                }

                if (!ProcessZC_K_KS(cBG, dPro))
                {
                    dPro.ShowText("处理错误");
                    DropRandomTable();
                    return;
                }
                if (!ProcessZC_R_KS(cBG, dPro))
                {
                    dPro.ShowText("处理错误");
                    DropRandomTable();
                    return;
                }

                string strSQL;
                // The column list leaves out rygh and rynm, so these rows reach the real table
                // without person fields, and xmlx is fixed to 支出.
                strSQL = " insert into " + str_t_zc_R + "(xmbm,xmnm,xmlx,zrzx,zrzxnm,datetime,bgly,yssj,gdbl,fpyjbl,sj)  select xmbm,xmnm,'支出',zrzx,zrzxnm,datetime,bgly,yssj,gdbl,fpyjbl,sj   from " + str_rt_R;
                ExecuteSQL(strSQL);

                // Marks the processed source rows with sfcl = 1. For type R, K or Y only that
                // table is updated, and only its rows of type 支出; any other type updates all three
                // tables for the source and period without the type filter.
                if (cBG.m_sType == "R")
                {
                    strSQL = " update " + str_t_hssj_R + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                    ExecuteSQL(strSQL);
                }
                else
                    if (cBG.m_sType == "K")
                    {
                        strSQL = " update " + str_t_hssj_K + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                        ExecuteSQL(strSQL);
                    }
                    else
                        if (cBG.m_sType == "Y")
                        {
                            strSQL = " update " + str_t_hssj_Y + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                            ExecuteSQL(strSQL);
                        }
                        else
                        {
                            strSQL = " update " + str_t_hssj_Y + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                            ExecuteSQL(strSQL);

                            strSQL = " update " + str_t_hssj_K + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                            ExecuteSQL(strSQL);

                            strSQL = " update " + str_t_hssj_R + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                            ExecuteSQL(strSQL);
                        }
            }
            #endregion

            // The transfer pass runs only when the auxiliary pass returns true; either failure
            // just shows a message before the scratch tables are dropped.
            if (!ProcessZC_FZCB(aBG, dPro))
            {
                dPro.ShowText("辅助成本处理错误");
            }
            else if (!ProcessZC_KNZY(aBG, dPro))
            {
                dPro.ShowText("科内转移处理错误");
            }
            else
                dPro.ShowText("处理完毕");

            DropRandomTable();
        }
        #endregion

        #region 科室归集模式
        /// <summary>
        /// Person-level mode: runs the same per-entry Y, K, R steps as ProcessZC_KS, but writes the
        /// results to the scratch expense table with rygh and rynm. Real tables change only through
        /// SetRealDateFromRT after the later passes succeed. After the auxiliary pass, *3 and *4
        /// entries are split off as in ProcessZC_FB_JJXY, and the transfer pass is skipped when
        /// m_strHSType is 科室.
        /// </summary>
        public static void ProcessZC(ArrayList aBG, string strZC, FormProgressNew dPro)
        {

            bool bCheck = false;
            string strLicence = GetSerialNoFromReg();
            string strKey = GetRegCode();
            string strKey_Only = GetRegCode_Only();
            if (strLicence != "" && strKey != "" && (strLicence == strKey || strLicence == strKey_Only))
                bCheck = true;
            if (!bCheck)
            {
                ArrayList aZT = new ArrayList();
                ArrayList aTB = new ArrayList();
                FillArray(aZT, " select bh from tb_HIS_ZT ");
                for (int i = 0; i < aZT.Count; i++)
                {
                    FillArray(aTB, "SELECT TABLE_NAME  FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE 'tb" + aZT[i].ToString() + "_______SR_R'", aZT[i].ToString());
                }

                if (aTB.Count > 1)
                    bCheck = false;
                else
                    bCheck = true;

            }
            if (!bCheck)
                return;

            #region 生成支出临时表
            str_zc = strZC;
            str_zc_lx = "支出";

            GetTableName();

            GetRandomTableName();

            DropRandomTable();

            CreateRandomTable();

            foreach (CBGCL cBG in aBG)
            {
                ClearRandomTable();

                // A failure here drops the scratch tables and returns before any merge or sfcl
                // flag has been written.
                if (!ProcessZC_Y(cBG, dPro))
                {
                    dPro.ShowText("处理错误");
                    DropRandomTable();
                    return;
                }

                if (!ProcessZC_K(cBG, dPro))
                {
                    dPro.ShowText("处理错误");
                    DropRandomTable();
                    return;
                }
                if (!ProcessZC_R(cBG, dPro))
                {
                    dPro.ShowText("处理错误");
                    DropRandomTable();
                    return;
                }

                string strSQL;
                // Results go to the scratch expense table rather than the real one, with person
                // columns kept.
                strSQL = " insert into " + str_rt_zc_R + "(xmbm,xmnm,xmlx,zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj)  select xmbm,xmnm,'支出',zrzx,zrzxnm,rygh,rynm,datetime,bgly,yssj,gdbl,fpyjbl,sj   from " + str_rt_R;
                ExecuteSQL(strSQL);
            }
            #endregion

            if (!ProcessZC_FZCB(aBG, dPro))
            {
                dPro.ShowText("辅助成本处理错误");
            }
            else
            {
                // 先做药品的间接效益
                ArrayList aList = new ArrayList();
                foreach (CBGCL aBtmp in aBG)
                {
                    if (aBtmp.m_sBH == "*3" || aBtmp.m_sBH == "*4")
                    {
                        aList.Add(aBtmp);
                    }
                }
                foreach (CBGCL aBtmp in aList)
                {
                    aBG.Remove(aBtmp);
                }

                if (!ProcessZC_JJXY(aBG, dPro))
                {
                    dPro.ShowText("间接效益成本处理错误");
                }
                else
                {
                    if (aList.Count > 0)
                        ProcessZC_Star_yp(dPro);
                    // In 科室 mode the transfer pass is skipped and the flow goes straight to the
                    // merge.
                    if (m_strHSType != "科室")
                    {
                        if (!ProcessZC_KNZY(aBG, dPro))
                        {
                            dPro.ShowText("科内转移处理错误");
                            DropRandomTable();
                            return;
                        }
                    }

                    // The merge runs only after the indirect-benefit pass and, where it applies,
                    // the transfer pass have succeeded.
                    SetRealDateFromRT(dPro);

                    // Only entries still in aBG are flagged, so the *3 and *4 entries removed
                    // above are never marked sfcl here.
                    foreach (CBGCL cBG in aBG)
                    {
                        string strSQL = null;

                        if (cBG.m_sType == "R")
                        {
                            strSQL = " update " + str_t_hssj_R + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                        }
                        else
                            if (cBG.m_sType == "K")
                            {
                                strSQL = " update " + str_t_hssj_K + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                            }
                            else
                                if (cBG.m_sType == "Y")
                                {
                                    strSQL = " update " + str_t_hssj_Y + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and type = '" + str_zc_lx + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                                }
                                else
                                {
                                    // This branch runs its own three updates, and the continue
                                    // below skips the shared ExecuteSQL, which would otherwise run
                                    // the last statement a second time.
                                    strSQL = " update " + str_t_hssj_Y + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                                    ExecuteSQL(strSQL);

                                    strSQL = " update " + str_t_hssj_K + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                                    ExecuteSQL(strSQL);

                                    strSQL = " update " + str_t_hssj_R + " set sfcl = 1 where bgly = '" + cBG.m_sBH + "' and substring(DateTime,1,6) ='" + cBG.m_sDate + "'";
                                    ExecuteSQL(strSQL);

                                    continue;
                                }
                        ExecuteSQL(strSQL);

                    }
                    dPro.ShowText("处理完毕");
                }
            }

            DropRandomTable();
        }
        #endregion
    }
}
