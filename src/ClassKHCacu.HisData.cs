/*
 * Builds per-category summary tables of charge data for a month or a single day by running a chain
 * of SQL statements through Global against source tables reached via the m_constr_his prefix. The
 * one method reads a category flag from gs and creates a target table plus a staging table named
 * after it with a "1" suffix. It fills the staging table from the matching source, prices drug
 * rows, maps staff and department codes through period lookup tables, marks rows 'T' or 'F' by
 * insurance type, and groups the staging rows into the target. Each created target name goes into
 * the shared saTemptableCreated list, so a later request for that category returns at once. The
 * combined /ZX category first calls the method for four other categories, then sums their finished
 * tables.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VELRETRO
{
    public partial class ClassKHCacu
    {
        /// <summary>
        /// Returns false only when gs names no known category; every other path returns true, and
        /// the results of the create, insert and update statements are not checked. gs may carry
        /// modifiers beside the category: /QF switches the date column, /ZY and /MZ choose the
        /// staff-department lookup at the end, and /ZY also turns on the ward rewrite when that
        /// feature is enabled.
        /// </summary>
        private static bool GetHISData(string gs,   string date)
        {
            // The prefix is fetched once and kept in the shared field. Every source name below is
            // this prefix glued directly to a table name, so the prefix must carry its own
            // trailing separator.
            if (m_constr_his == null)
                m_constr_his = Global.GetHISConnstr();
            // Target table for the category and the source it is read from; both stay empty when
            // no flag matches, and srctablename stays empty for /ZX, which reads no source
            // directly.
            string temptablename = "";
            string srctablename = "";
            // The order of these tests matters because IndexOf matches substrings: /YPKJ and /YPEX
            // both contain /YP, so they must be tested before /YP or they would be treated as
            // plain drug rows. When gs carries several categories, the first test that matches
            // wins.
            if (gs.IndexOf("/QRKJ") != -1)
            {
                temptablename = m_str_tbQRKJ;
                srctablename = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/QREX") != -1)
            {
                temptablename = m_str_tbQREX;
                srctablename = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/YPKJ") != -1)
            {
                temptablename = m_str_tbYPKJ;
                // Both drug-issue kinds read InsMedCountInterFace, whose columns (MediCode,
                // FeeCode, ActualAmount) differ from the income tables, so their inserts below are
                // written separately.
                srctablename = "InsMedCountInterFace";
            }
            else if (gs.IndexOf("/YPEX") != -1)
            {
                temptablename = m_str_tbYPEX;
                srctablename = "InsMedCountInterFace";
            }
            else if (gs.IndexOf("/KJ") != -1)
            {
                temptablename = m_str_tbKJ;
                srctablename = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/EX") != -1)
            {
                temptablename = m_str_tbEX;
                srctablename = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/KD") != -1)
            {
                temptablename = m_str_tbKD;
                srctablename = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/YJ") != -1)
            {
                temptablename = m_str_tbYJ;
                srctablename = "InsIncomeInterFace_Tech";
            }
            else if (gs.IndexOf("/HL") != -1)
            {
                temptablename = m_str_tbHL;
                srctablename = "InsIncomeInterFace_Nur";
            }
            else if (gs.IndexOf("/YP") != -1)
            {
                temptablename = m_str_tbYP;
                srctablename = "InsIncomeInterFace_Med";
            }
            else if (gs.IndexOf("/ZX") != -1)
                temptablename = m_str_tbZX;
            if (temptablename == "")
                return false;
            // The check ignores date, so a repeated call with a different date still returns with
            // the table built by the first call.
            if(saTemptableCreated.Contains(temptablename))
                return true;
            bool tempkbq;       //判断his是否启用看病区功能
            // Reads the ward-view switch for account set Global.m_strZT; an empty or "0" value
            // turns it off, any other value turns it on. Only the /KJ, /QRKJ, /YPKJ and /KD
            // branches use it.
            string kbq = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + Global.m_strZT + "' and  mc='HIS_KBQ'");
            if (kbq == "" || kbq=="0")
                tempkbq=false;
            else
                tempkbq=true;
            bool brzw = false;  //判断his表结构是否变化
            // Probes for a zhxm column by running a query; any result other than -1 is taken to
            // mean the column exists. The probe always targets InsIncomeInterFace_Doc, whatever
            // srctablename is.
            if (Global.ExecuteSQL(" select top 1 zhxm from " + m_constr_his + "InsIncomeInterFace_Doc")!=-1)
                brzw = true;
            // When zhxm exists, file1 adds it to CREATE TABLE, file2 adds it to SELECT and GROUP
            // BY lists, and file3 fills it with the constant '0' for sources not grouped by it.
            // All three become empty otherwise, so column counts still line up.
            string file1 = ",zhxm varchar(50) ";
            string file2 = " ,zhxm ";
            string file3 = ",'0'";
            if (!brzw)          //恢复his没改版的样子
            {
                file1 = "";
                file2 = "";
                file3 = "";
            }
            // Target layout: six text keys (hisxm, flag, mzzy, yblx, rygh, zrzx) and four float
            // measures (je, sl, fz, jj) that default to 0. Later inserts give values by position,
            // so this column order must match every SELECT below.
            string strSQL = " create table " + temptablename + " ( hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 "+file1+")";
            if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
            {
                // The three split kinds also keep zxks, placed before the optional zhxm, which is
                // the order their inserts supply values in.
                strSQL = " create table " + temptablename + " ( hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 ,zxks varchar(50) " + file1 + " )";
            }
            Global.ExecuteSQL(strSQL);
            // The name is recorded before any data is loaded, so a failure in a later statement
            // still leaves the category marked as built.
            saTemptableCreated.Add(temptablename);
            // /ZX path: the four sub-categories are built or reused first, then their tables are
            // stacked into a staging table and regrouped into the target. The recursive calls pass
            // only the bare flag, so a /QF, /ZY or /MZ modifier in gs does not reach them.
            if (gs.IndexOf("/ZX") != -1)
            {
                GetHISData("/KD",date);
                GetHISData("/YJ",date);
                GetHISData("/HL",date);
                GetHISData("/YP",date);
                string temptablename1 = temptablename + "1";
                strSQL = " create table " + temptablename1 + " (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 "+file1+" )";
                Global.ExecuteSQL(strSQL);
                // KD rows are grouped with file2 and keep their zhxm values; the YJ, HL and YP
                // inserts below supply file3's '0' instead, so when the column exists only KD rows
                // can carry a real zhxm here.
                strSQL = " insert into " + temptablename1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + file2 + "  from " + m_str_tbKD + " group by hisxm,flag,mzzy,yblx,rygh,zrzx " + file2 + "";
                Global.ExecuteSQL(strSQL);
                strSQL = " insert into " + temptablename1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + file3 + " from " + m_str_tbYJ + " group by hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(strSQL);
                strSQL = " insert into " + temptablename1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + file3 + " from " + m_str_tbHL + " group by  hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(strSQL);
                strSQL = " insert into " + temptablename1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + file3 + " from " + m_str_tbYP + " group by hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(strSQL);
                // This second grouping merges rows with the same keys that came from different
                // sub-tables into one row per key.
                strSQL = " insert into " + temptablename + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + file2 + "  from " + temptablename1 + " group by  hisxm,flag,mzzy,yblx,rygh,zrzx " + file2 + "";
                Global.ExecuteSQL(strSQL);
                // Returns before the mapping and insurance steps below because each sub-table
                // already went through them in its own call.
                return true;
            }
            // Staging table with the target's name plus "1"; the branches below fill it, and every
            // step up to the final aggregation works on it.
            string temptablename2 = temptablename + "1";
            strSQL = " create table " + temptablename2 + " (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 "+file1+")";
            if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
            {
                strSQL = " create table " + temptablename2 + " (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0,zxks varchar(50) " + file1 + ")";
            }
            Global.ExecuteSQL(strSQL);
            string date2 = " CountDate ";
            // With /QF the filter uses SFRQ instead of CountDate; the drug price lookup further
            // down uses the same column.
            if (gs.IndexOf("/QF") != -1)
                date2 = " SFRQ ";
            // The default filter covers a whole month: the first six characters of date are
            // compared as text from that prefix plus 01 to that prefix plus 31, so every
            // eight-character day of the month falls inside. date needs at least six characters or
            // Substring throws, and an eight-character date is switched to an exact match on that
            // day.
            string date3 = date2 + " >='" + date.Substring(0, 6).Replace("'", "''") + "01' and " + date2 + " <='" + date.Substring(0, 6).Replace("'", "''") + "31' ";
            if (date.Length == 8)
                date3 = date2 + " ='" + date.Replace("'", "''") + "' ";
            bool tempbrzw = false;  //判断his表结构是否变化
            // Second probe, on this category's own source: when checknumber exists, fz receives
            // sum(checknumber), otherwise 0.
            if (Global.ExecuteSQL(" select top 1 checknumber from " + m_constr_his + srctablename) != -1)
                tempbrzw = true;
            string tempsrctablename = "";
            string tempdocflag="";
            // Split kinds: each charge is booked to the ordering side, and a second statement
            // offsets it against the executing or confirming department.
            if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
            {
                tempsrctablename = m_constr_his + srctablename;
                if (tempkbq)     //如果ｈｉｓ看病区功能,则重新生成中间表
                {
                    // With the ward feature on, the date-filtered rows are copied into a fresh
                    // scratch table named by Global.GetTempTableName plus _temp1, so DocOprCode
                    // can be rewritten without touching the HIS table.
                    tempsrctablename = Global.GetTempTableName() + "_temp1";
                    strSQL = " select * into " + tempsrctablename + " from " + m_constr_his + srctablename + "  where " + date3 + "";
                    Global.ExecuteSQL(strSQL);
                    if (gs.IndexOf("/ZY") != -1 && gs.IndexOf("/YPKJ") == -1)
                    {
                        // For /ZY runs, rows with a non-empty seccode whose checkdepcode+seccode
                        // pair is missing from the his_sxdy rows picked by dxlx and sxlx get
                        // DocOprCode rebuilt as 'YS' + seccode + '_' + checkdepcode. /YPKJ skips
                        // this step.
                        strSQL = " Update " + tempsrctablename + "  set DocOprCode= 'YS'+seccode+'_'+checkdepcode where checkdepcode+seccode not in"+
                            " ( select DM+sjbm from " + m_constr_his + "his_sxdy where dxlx='医疗小组' and sxlx='病区对照' ) and  seccode is not null and seccode <>''";
                        Global.ExecuteSQL(strSQL);
                     }
                }
                if (gs.IndexOf("/KJ") != -1)
                {
                    if (tempbrzw)           //判断是适用于哪个表
                    {
                        // Positive rows: amounts are grouped under ordering staff DocOprCode and
                        // department checkdepcode, and zxks is kept; rows with a null or empty
                        // zxks are dropped.
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 ,zxks " + file2 + " from " + tempsrctablename +
                        " where " + date3 + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,zxks " + file2 + "";
                    }
                    else
                    {
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),0,0,zxks  " + file2 + "  from " + tempsrctablename +
                        " where " + date3 + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,zxks " + file2 + "";
                    }
                    // Only the positive insert runs here; the offset statement built next stays in
                    // strSQL and runs at the shared call after the branch chain.
                    Global.ExecuteSQL(strSQL);
                    if (tempbrzw)
                    {
                        // Offset rows: the same sums negated and booked to staff 'YJ'+ZXKS and
                        // department zxks. They read the HIS table rather than the scratch copy,
                        // but both sets of rows pass the same date and zxks filter, so for each
                        // item and zxks the positive and negative amounts cancel.
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,zxks ,-sum(Amount  ),-sum(OutQuan ),-sum(checknumber),0 ,zxks  " + file2 + "  from " + m_constr_his + srctablename +
                        " where " + date3 + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,zxks " + file2 + "";
                    }
                    else
                    {
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,zxks ,-sum(Amount  ),-sum(OutQuan ),0,0,zxks  " + file2 + "  from " + m_constr_his + srctablename +
                         " where " + date3 + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,zxks " + file2 + "";
                    }
                    // tempdocflag is the prefix later placed before zrzx for rows left without a
                    // staff code.
                    tempdocflag = "YS";
                }
                else if (gs.IndexOf("/QRKJ") != -1)
                {
                    if (tempbrzw)           //判断是适用于哪个表
                    {
                        // Same pattern as /KJ, keyed on the confirming department qrks instead of
                        // zxks; the negated offset again waits for the shared execution below.
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 ,qrks  " + file2 + " from " + tempsrctablename +
                        " where " + date3 + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,qrks " + file2 + "";
                    }
                    else
                    {
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),0,0,qrks  " + file2 + "  from " + tempsrctablename +
                        " where " + date3 + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,qrks " + file2 + "";
                    }
                    Global.ExecuteSQL(strSQL);
                    if (tempbrzw)
                    {
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,qrks ,-sum(Amount  ),-sum(OutQuan ),-sum(checknumber),0 ,qrks  " + file2 + "  from " + m_constr_his + srctablename +
                        " where " + date3 + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,qrks " + file2 + "";
                    }
                    else
                    {
                        strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,qrks ,-sum(Amount  ),-sum(OutQuan ),0,0,qrks  " + file2 + "  from " + m_constr_his + srctablename +
                        " where " + date3 + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,qrks " + file2 + "";
                    }
                    tempdocflag = "YS";
                }
                else if (gs.IndexOf("/YPKJ") != -1)
                {
                    if (tempbrzw)           //判断是适用于哪个表
                    {
                        // The drug version reads MediCode, FeeCode, MedOprCode and ActualAmount,
                        // forces flag to '0', leaves sl, fz and jj at 0, and fills zhxm from
                        // file3.
                        strSQL = " insert into " + temptablename2 + " select MediCode ,'0' MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode ,sum(ActualAmount  ),0,0,0 ,qrks" + file3 +
                            " from " + tempsrctablename + " where " + date3 + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks " + "";
                    }
                    else
                    {
                        strSQL = " insert into " + temptablename2 + " select MediCode ,'0' MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode ,sum(ActualAmount  ),0,0,0,qrks" + file3 +
                            " from " + tempsrctablename + " where " + date3 + " and qrks is not null and qrks <> '' group by   MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks " + "";
                    }
                    Global.ExecuteSQL(strSQL);
                    if (tempbrzw)
                    {
                        // Offset rows go to staff 'YP'+QRKS and department qrks. Unlike the income
                        // kinds they stay grouped by MedOprCode and CheckDepCode, so there can be
                        // one negative row for each original pair.
                        strSQL = " insert into " + temptablename2 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,-sum(ActualAmount  ),0,0,0 ,qrks " + file3 + " from " + m_constr_his + srctablename +
                        " where " + date3 + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks " + "";
                    }
                    else
                    {
                        strSQL = " insert into " + temptablename2 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,-sum(ActualAmount  ),0,0,0,qrks " + file3 + " from " + m_constr_his + srctablename +
                      " where " + date3 + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks " + "";
                    }
                    tempdocflag = "YP";
                }
            }
            else if (gs.IndexOf("/EX") != -1)
            {
                if (tempbrzw)           //判断是适用于哪个表
                {
                    // Execute-only kind: a single positive booking under 'YJ'+ZXKS and the
                    // executing department, with no ordering-side rows.
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,ZXKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + file2 + "  from " + m_constr_his + srctablename +
                   " where " + date3 + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,zxks " + file2 + "";
                }
                else
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,ZXKS ,sum(Amount  ),sum(OutQuan ),0,0  " + file2 + "  from " + m_constr_his + srctablename +
                    " where " + date3 + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,zxks " + file2 + "";
                }
                tempdocflag = "YJ";
            }
            else if (gs.IndexOf("/QREX") != -1)
            {
                if (tempbrzw)           //判断是适用于哪个表
                {
                    // Confirm-only counterpart of /EX, keyed on QRKS.
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,QRKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + file2 + "  from " + m_constr_his + srctablename +
                   " where " + date3 + " and QRKS is not null and QRKS <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,QRKS " + file2 + "";
                }
                else
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,QRKS ,sum(Amount  ),sum(OutQuan ),0,0  " + file2 + "  from " + m_constr_his + srctablename +
                    " where " + date3 + " and QRKS is not null and QRKS <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,QRKS " + file2 + "";
                }
                tempdocflag = "YJ";
            }
            else if (gs.IndexOf("/YPEX") != -1)
            {
                if (tempbrzw)           //判断是适用于哪个表
                {
                    // Confirm-only drug kind, booked under 'YP'+QRKS with flag '0' and run at the
                    // shared call below.
                    strSQL = " insert into " + temptablename2 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,sum(ActualAmount  ),0,0,0 " + file3 + " from " + m_constr_his + srctablename +
                    " where " + date3 + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks " + "";
                }
                else
                {
                    strSQL = " insert into " + temptablename2 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,sum(ActualAmount  ),0,0,0 " + file3 + " from " + m_constr_his + srctablename +
                    " where " + date3 + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks " + "";
                }
                tempdocflag = "YP";
            }
            else if (gs.IndexOf("/KD") != -1)
            {
                tempsrctablename = m_constr_his + srctablename;
                if (tempkbq)     //如果ｈｉｓ看病区功能
                {
                    // Same ward-view scratch copy as the split kinds, under a _temp suffix; here
                    // the /ZY rewrite applies with no drug exception.
                    tempsrctablename = Global.GetTempTableName() + "_temp";
                    strSQL = " select * into " + tempsrctablename + " from " + m_constr_his + srctablename + "  where " + date3 + "";
                    Global.ExecuteSQL(strSQL);
                    if (gs.IndexOf("/ZY") != -1)
                    {
                        strSQL = " Update " + tempsrctablename + "  set DocOprCode= 'YS'+seccode+'_'+checkdepcode where checkdepcode+seccode not in" +
                            " ( select DM+sjbm from " + m_constr_his + "his_sxdy where dxlx='医疗小组' and sxlx='病区对照' ) and  seccode is not null and seccode <>''";
                        Global.ExecuteSQL(strSQL);
                    }
                }
                if (tempbrzw)           //判断是适用于哪个表
                {
                    // KD keeps every row in the date range, grouped by ordering staff and
                    // department, with no zxks filter.
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + file2 + "  from " + tempsrctablename +
                    " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode " + file2 + "";
                }
                else
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + file2 + "  from " + tempsrctablename +
                    " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode " + file2 + "";
                }
                tempdocflag = "YS";
            }
            else if (gs.IndexOf("/YJ") != -1)
            {
                if (tempbrzw)           //判断是适用于哪个表
                {
                    // The technical, nursing and drug kinds read the HIS table directly and differ
                    // only in the staff column: CheckOprCode here, NurOprCode for /HL, MedOprCode
                    // for /YP.
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 " + file3 + "  from " + m_constr_his + srctablename +
                   " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode " + "";
                }
                else
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + file3 + "  from " + m_constr_his + srctablename +
                    " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode " + "";
                }
                tempdocflag = "YJ";
            }
            else if (gs.IndexOf("/HL") != -1)
            {
                if (tempbrzw)           //判断是适用于哪个表
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,sum(checknumber),0  " + file3 + "  from " + m_constr_his + srctablename +
                    " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode " + "";
                }
                else
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,0,0  " + file3 + "  from " + m_constr_his + srctablename +
                    " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode " + "";
                }
                tempdocflag = "HL";
            }
            else if (gs.IndexOf("/YP") != -1)
            {
                if (tempbrzw)           //判断是适用于哪个表
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + file3 + "  from " + m_constr_his + srctablename +
                 " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode " + "";
                }
                else
                {
                    strSQL = " insert into " + temptablename2 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + file3 + "  from " + m_constr_his + srctablename +
                    " where " + date3 + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode " + "";
                }
                tempdocflag = "YP";
            }
            // Runs whatever the matched branch left in strSQL: the single insert for most kinds,
            // or the negated offset for /KJ, /QRKJ and /YPKJ.
            Global.ExecuteSQL(strSQL);
            //分配金额；
            string strTemptablename1 = Global.GetTempTableName() + "jj";
            // Builds an average price for each drug from the drug source over the same date
            // filter: je totals ActualAmount, and sl totals quantity, counted as
            // ActualAmount/price only for rows with a positive price.
            strSQL = " select medicode , sum(ActualAmount) je ,sum(case when price >0 then ActualAmount /price else 0 end ) sl into " + strTemptablename1 + " from " +
                m_constr_his + "InsMedCountInterFace where " + date3 + " group by medicode";
            Global.ExecuteSQL(strSQL);
            // Turns je into the average unit price. Example: a row of 30 at price 10 and a row of
            // 20 at price 5 give je 50 and sl 3+4=7, so je becomes 50/7, about 7.14; a drug with
            // sl 0 gets 0.
            strSQL = " update " + strTemptablename1 + " set je=case when sl>0 then je /sl else 0 end ";
            Global.ExecuteSQL(strSQL);
            // For rows with flag '0' matched on hisxm = medicode, jj becomes quantity times that
            // average price; other rows keep jj at 0. Rows from /YPKJ and /YPEX have sl 0, so
            // their jj also ends at 0.
            strSQL = " update " + temptablename2 + " set jj=a.sl*b.je from " + temptablename2 + " a, " + strTemptablename1 + " b where a.flag='0' and a.hisxm=b.medicode ";
            Global.ExecuteSQL(strSQL);
            // Rows without a staff code get tempdocflag followed by the still-untranslated
            // department code, such as 'YS' plus zrzx. This runs before the staff mapping so these
            // built codes are translated too.
            strSQL = "update " + temptablename2 + " set rygh='" + tempdocflag + "'+zrzx where rygh is null or rygh=''";
            Global.ExecuteSQL(strSQL);
            // Replaces HIS staff codes found as ryjs_his in the period table _KHRYBMDZ with their
            // ryjs_cbhs value; codes with no match keep their HIS value.
            strSQL = "update " + temptablename2 + " set rygh=b.ryjs_cbhs from " + temptablename2 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHRYBMDZ b where a.rygh=b.ryjs_his";
            Global.ExecuteSQL(strSQL);
            // Same replacement for departments, from zrzx_his to zrzx_cbhs through _KHDYBMDZ.
            strSQL = "update " + temptablename2 + " set zrzx=b.zrzx_cbhs from " + temptablename2 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ b where a.zrzx=b.zrzx_his";
            Global.ExecuteSQL(strSQL);
            // Next, any rygh found as gh in _KHryDY takes that table's zrzx; this join depends on
            // rygh already being translated two steps above.
            strSQL = "update " + temptablename2 + " set zrzx=b.zrzx from " + temptablename2 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHryDY b where a.rygh=b.gh";
            Global.ExecuteSQL(strSQL);
            if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
            {
                // Split kinds translate zxks through the same department table, so the extra
                // column matches the zrzx codes.
                strSQL = "update " + temptablename2 + " set zxks=b.zrzx_cbhs from " + temptablename2 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ b where a.zxks=b.zrzx_his";
                Global.ExecuteSQL(strSQL);
            }
            //确定参保标志
            string tempcbbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + Global.m_strZT + "' and  mc='参保标志区分'");
            // An empty mode setting counts as "0", the shared-list mode; only "1" selects separate
            // lists for mzzy '0' and '1'.
            if (tempcbbz == "")
                tempcbbz = "0";
            // The shared list is read here; in "1" mode it is replaced by the two per-mzzy
            // settings.
            string tempyblx = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + Global.m_strZT + "' and  mc='参保标志'");
            if (tempcbbz == "1")        //门诊，住院分别设定参保标志
            {
                tempyblx = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + Global.m_strZT + "' and  mc='门诊参保标志'");
                // Each setting is a comma list; every entry has its quotes doubled and is placed
                // in an IN list. Example: a value a,b gives yblx in ('a','b'), and an empty
                // setting gives yblx in (''), which matches only an empty yblx.
                string[] listyblx = tempyblx.Split(',');
                string strWhere = "yblx in (";
                for (int i = 0; i < listyblx.Length; i++)
                {
                    if (i == 0)
                        strWhere = strWhere + "'" + listyblx[i].Replace("'", "''") + "'";
                    else strWhere = strWhere + ",'" + listyblx[i].Replace("'", "''") + "'";
                }
                strWhere = strWhere + ")";
                // Rows with mzzy '0' whose yblx is listed become 'T', then the rest of that mzzy
                // become 'F'. By standard SQL comparison, a null yblx matches neither update and
                // stays null, and in this mode rows with any other mzzy value are left unchanged.
                strSQL = " update " + temptablename2 + " set yblx='T' where " + strWhere + " and mzzy='0'";
                Global.ExecuteSQL(strSQL);
                strSQL = " update " + temptablename2 + " set yblx='F' where yblx <>'T'  and mzzy='0'";
                Global.ExecuteSQL(strSQL);
                // The same two steps for mzzy '1', using its own list.
                tempyblx = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + Global.m_strZT + "' and  mc='住院参保标志'");
                listyblx = tempyblx.Split(',');
                strWhere = "yblx in (";
                for (int i = 0; i < listyblx.Length; i++)
                {
                    if (i == 0)
                        strWhere = strWhere + "'" + listyblx[i].Replace("'", "''") + "'";
                    else strWhere = strWhere + ",'" + listyblx[i].Replace("'", "''") + "'";
                }
                strWhere = strWhere + ")";
                strSQL = " update " + temptablename2 + " set yblx='T' where " + strWhere + " and mzzy='1'";
                Global.ExecuteSQL(strSQL);
                strSQL = " update " + temptablename2 + " set yblx='F' where yblx <>'T'  and mzzy='1'";
                Global.ExecuteSQL(strSQL);

            }
            else        //统一设定参保标志
            {
                string[] listyblx = tempyblx.Split(',');
                string strWhere = "yblx in (";
                for (int i = 0; i < listyblx.Length; i++)
                {
                    if (i == 0)
                        strWhere = strWhere + "'" + listyblx[i].Replace("'", "''") + "'";
                    else strWhere = strWhere + ",'" + listyblx[i].Replace("'", "''") + "'";
                }
                strWhere = strWhere + ")";
                // Shared mode marks every row, whatever its mzzy.
                strSQL = " update " + temptablename2 + " set yblx='T' where " + strWhere + "";
                Global.ExecuteSQL(strSQL);
                strSQL = " update " + temptablename2 + " set yblx='F' where yblx <>'T'   ";
                Global.ExecuteSQL(strSQL);
            }
            //聚合数据
            strSQL = " insert into " + temptablename + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + file2 + "  from " + temptablename2 + " group by  hisxm,flag,mzzy,yblx,rygh,zrzx " + file2 + "";
            // Final grouping of staging rows into the target, with split kinds also grouping by
            // zxks so it survives. After the yblx rewrite, rows that differed only by insurance
            // type merge into at most one 'T' row and one 'F' row per key.
            if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
                strSQL = " insert into " + temptablename + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj),zxks  " + file2 + "  from " + temptablename2 + " group by  hisxm,flag,mzzy,yblx,rygh,zrzx,zxks " + file2 + "";
            Global.ExecuteSQL(strSQL);
            //找出部分医生
            if (gs.IndexOf("/KJ") == -1 && gs.IndexOf("/QRKJ") == -1 && gs.IndexOf("/YPKJ") == -1)
            {
                // Non-split kinds, /EX, /QREX and /YPEX included: a row whose rygh+zrzx
                // concatenation is absent from _khrydy takes its department from the staff lookup
                // matched on gh, which is m_strTT_mz for /MZ, m_strTT_zy for /ZY, or _khrydy
                // itself otherwise; rygh '$$$$' is skipped.
                if (gs.IndexOf("/MZ") != -1)
                {
                    strSQL = " update " + temptablename + " set zrzx=b.zrzx_code from " + temptablename + " a, " + m_strTT_mz + " b where  a.rygh<>'$$$$' and   a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                }
                else if (gs.IndexOf("/ZY") != -1)
                {
                    strSQL = " update " + temptablename + " set zrzx=b.zrzx_code from " + temptablename + " a, " + m_strTT_zy + " b where  a.rygh<>'$$$$' and  a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                }
                else
                    strSQL = " update " + temptablename + " set zrzx=b.zrzx from " + temptablename + " a, tb" + Global.m_strZT + Global.m_strDate + "_khrydy b where  a.rygh<>'$$$$' and  a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";

                Global.ExecuteSQL(strSQL);
            }
            else if (gs.IndexOf("/EX") == -1 && gs.IndexOf("/QREX") == -1 && gs.IndexOf("/YPEX") == -1)
            {
                // Reached for the split kinds when gs carries no /EX, /QREX or /YPEX; it does the
                // same reassignment without the '$$$$' exclusion.
                if (gs.IndexOf("/MZ") != -1)
                {
                    strSQL = " update " + temptablename + " set zrzx=b.zrzx_code from " + temptablename + " a, " + m_strTT_mz + " b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                }
                else if (gs.IndexOf("/ZY") != -1)
                {
                    strSQL = " update " + temptablename + " set zrzx=b.zrzx_code from " + temptablename + " a, " + m_strTT_zy + " b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                }
                else
                    strSQL = " update " + temptablename + " set zrzx=b.zrzx from " + temptablename + " a, tb" + Global.m_strZT + Global.m_strDate + "_khrydy b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";

                Global.ExecuteSQL(strSQL);
            }
            // The staging, scratch and price tables created above are left in place; the target
            // holds the finished rows.
            return true;
        }


    }
}
