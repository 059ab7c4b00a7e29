/*
 * Builds one work table of HIS charge data per category code found in gs, covering the month given
 * by the first six characters of date. The code picks a target table and a HIS source table,
 * creates the target once, and fills it through a staging table named target plus "1". For the
 * non-"/ZX" codes the staging rows are grouped from HIS, then drug unit costs, code mappings and a
 * T/F insured flag are applied to them. The staged rows are then summed into the target, whose
 * responsibility centre is finally corrected from staff assignments. "/ZX" instead merges the
 * tables for "/KD", "/YJ", "/HL" and "/YP", which it fills first through GetHISData.
 */
using System;
using System.Windows.Forms;

//统筹基金预算分析提数
namespace VELRETRO
{
    public partial class ClassYSCacu
    {       
        /// <summary>
        /// Returns false only when gs holds none of the listed codes and true otherwise. date must
        /// have at least six characters, because Substring(0, 6) below throws on a shorter string.
        /// </summary>
        static bool GetHISData_date(string gs,string date)
        {
            // The HIS connection string is loaded once and cached in m_constr_his. It is then
            // prepended directly to the HIS table names in the FROM clauses, so it works as a
            // table prefix.
            if (m_constr_his == null) m_constr_his = Global.GetHISConnstr();           
            string str_tb = "";
            string str_tbhis = "";
            // The first match wins, so the longer codes must be tested first: "/QRKJ" also
            // contains "/KJ", "/YPKJ" contains "/YP" and "/KJ", and "/QREX" contains "/EX".
            if (gs.IndexOf("/QRKJ") != -1)
            {
                str_tb = m_str_tbQRKJ;
                str_tbhis = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/QREX") != -1)
            {
                str_tb = m_str_tbQREX;
                str_tbhis = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/YPKJ") != -1)
            {
                str_tb = m_str_tbYPKJ;
                str_tbhis = "InsMedCountInterFace";
            }
            else if (gs.IndexOf("/YPEX") != -1)
            {
                str_tb = m_str_tbYPEX;
                str_tbhis = "InsMedCountInterFace";
            }
            else if (gs.IndexOf("/KJ") != -1)
            {
                str_tb = m_str_tbKJ;
                str_tbhis = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/EX") != -1)
            {
                str_tb = m_str_tbEX;
                str_tbhis = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/KD") != -1)
            {
                str_tb = m_str_tbKD;
                str_tbhis = "InsIncomeInterFace_Doc";
            }
            else if (gs.IndexOf("/YJ") != -1)
            {
                str_tb = m_str_tbYJ;
                str_tbhis = "InsIncomeInterFace_Tech";
            }
            else if (gs.IndexOf("/HL") != -1)
            {
                str_tb = m_str_tbHL;
                str_tbhis = "InsIncomeInterFace_Nur";
            }
            else if (gs.IndexOf("/YP") != -1)
            {
                str_tb = m_str_tbYP;
                str_tbhis = "InsIncomeInterFace_Med";
            }
            else if (gs.IndexOf("/ZX") != -1)
                str_tb = m_str_tbZX;
            if (str_tb == "") return false;          
               
            // A table listed in saTemptableCreated is treated as already filled, whatever date is
            // passed this time.
            if (saTemptableCreated.Contains(str_tb)) return true;

            // Every work table and staging table uses this column layout. The insert-selects below
            // fill it by position: date, item, flag, mzzy, yblx, staff, centre, then the sums je,
            // sl, fz and jj.
            string str_sql = " create table " + str_tb + " (date varchar(50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 )";
            Global.ExecuteSQL(str_sql);
            // The name is recorded right after creation and before any filling, so from this point
            // on the check above returns true for it.
            saTemptableCreated.Add(str_tb);
            // The four calls are needed before the merge, because the merge reads m_str_tbKD,
            // m_str_tbYJ, m_str_tbHL and m_str_tbYP.
            if (gs.IndexOf("/ZX") != -1)
            {
                GetHISData("/KD", date);
                GetHISData("/YJ", date);
                GetHISData("/HL", date);
                GetHISData("/YP", date);

               string str_tb1 = str_tb + "1";
                str_sql = " create table " + str_tb1 + " (date varchar (50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0)";
                Global.ExecuteSQL(str_sql);
                str_sql = " insert into " + str_tb1 + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbKD + " group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(str_sql);
                str_sql = " insert into " + str_tb1 + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbYJ + " group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";               
                Global.ExecuteSQL(str_sql);
                 str_sql = " insert into " + str_tb1 + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbHL + " group by date , hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(str_sql);

                 str_sql = " insert into " + str_tb1 + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbYP + " group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";                
                Global.ExecuteSQL(str_sql);
                
                // Grouping the staged union again adds up rows that share all seven key columns
                // across the four source tables.
                str_sql = " insert into " + str_tb + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + str_tb1 + " group by date , hisxm,flag,mzzy,yblx,rygh,zrzx";              
                Global.ExecuteSQL(str_sql);
            }
            else
            {
                string str_tb1 = str_tb + "1";
                str_sql = " create table " + str_tb1 + " (date varchar(50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0)";
                Global.ExecuteSQL(str_sql);
               // Quotes are doubled because the month is placed inside a SQL string literal.
               string str_month = date.Substring(0, 6).Replace("'", "''");
               // The filter runs from day 01 to day 31 of that month, so it compares CountDate as
               // text in the same year-month-day form.
               string str_date = " CountDate >='" + str_month + "01' and CountDate <='" + str_month + "31' ";
                bool blKHCheckNumber=false;
                // This probes whether the source table has a checknumber column. The probe counts
                // as a success when ExecuteSQL does not return -1, and only then is
                // sum(checknumber) loaded into fz; otherwise fz is 0.
                if (Global.ExecuteSQL(" select top 1 checknumber from " + m_constr_his + str_tbhis) != -1) blKHCheckNumber = true;
                // Each branch maps the same HIS columns, except for the operator code that goes
                // into rygh and the department that goes into zrzx. "/EX" is tested first, so
                // "/QREX" and "/YPEX" also take the "/EX" query.
                if (gs.IndexOf("/EX") != -1)
                {
                    // The "/EX" query takes its centre from ZXKS and drops rows where ZXKS is null
                    // or empty.
                    if (blKHCheckNumber)
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,ZXKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + str_tbhis +" where " + str_date+ " and zxks is not null and zxks <>'' group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,ZXKS ";
                    else
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,ZXKS ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + str_tbhis + " where " + str_date + " and zxks is not null and zxks <>''  group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,ZXKS ";
                }
                else if (gs.IndexOf("/KD") != -1)
                {
                    if (blKHCheckNumber)
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + str_tbhis + " where " + str_date + " group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode ";
                    else
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + str_tbhis + " where " + str_date + " group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode ";
                }
                else if (gs.IndexOf("/YJ") != -1)
                {
                    if (blKHCheckNumber)
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + str_tbhis + " where " + str_date +" group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
                    else
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + str_tbhis + " where " + str_date + " group by CountDate, itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
                }
                else if (gs.IndexOf("/HL") != -1)
                {
                    if (blKHCheckNumber)
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,sum(checknumber),0 from " + m_constr_his + str_tbhis + " where " + str_date + " group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
                    else
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,0,0 from " + m_constr_his + str_tbhis + " where " + str_date + " group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
                }
                else if (gs.IndexOf("/YP") != -1)
                {
                    if (blKHCheckNumber)
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + str_tbhis + " where "+ str_date +" group by CountDate, itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
                    else
                        str_sql = " insert into " + str_tb1 + " select CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + str_tbhis + " where " + str_date + " group by  CountDate,itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
                }
                Global.ExecuteSQL(str_sql);
                
                // The suffix "jj" marks the per-day drug price table built from the temp name.
                string strJJSQLName = Global.GetTempTableName()+"jj";
                //填充金额在药品及其他且是统筹的记录的 金额
                str_sql = " select CountDate,medicode , sum(ActualAmount) je ,sum(case when price >0 then ActualAmount /price else 0 end ) sl into " + strJJSQLName +" from " + m_constr_his  + "InsMedCountInterFace where "+ str_date  +" group by CountDate,medicode";
                Global.ExecuteSQL(str_sql);                
                // This turns je into an average unit price. For example, amounts 20 at price 10
                // and 15 at price 5 give sl = 2 + 3 = 5 and je = 35, so je becomes 7. A code with
                // sl of 0 gets a price of 0.
                str_sql=" update "+strJJSQLName+" set je=case when sl>0 then je /sl else 0 end ";
                Global.ExecuteSQL(str_sql);
                         
                // jj is set only for rows with flag '0', as quantity times that day's unit price.
                str_sql = " update " + str_tb1 + " set jj=a.sl*b.je from " + str_tb1 + " a, "+strJJSQLName+" b where a.flag='0' and a.hisxm=b.medicode and a.date=b.CountDate ";
                Global.ExecuteSQL(str_sql);
                 //iscomfrom=0为HIS，=1为本中心

                str_sql = "update " + str_tb1 + " set rygh=b.ryjs_cbhs from " + str_tb1 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHRYBMDZ b where a.rygh=b.ryjs_his";
                Global.ExecuteSQL(str_sql);
                // Centre codes are mapped the same way through the KHDYBMDZ table, and unmatched
                // rows also keep their HIS value.
                str_sql = "update " + str_tb1 + " set zrzx=b.zrzx_cbhs from " + str_tb1 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ b where a.zrzx=b.zrzx_his";
                Global.ExecuteSQL(str_sql);
                              
                     // An empty setting is treated as "0", which selects the single combined
                     // insured-flag list in the else branch.
                     string str_iscomfrom = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='参保标志区分'");
                    if (str_iscomfrom == "") str_iscomfrom = "0";

                    string str_czbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='参保标志'");                       
                    
                    // When the setting is "1", outpatient rows (mzzy '0') and inpatient rows (mzzy
                    // '1') are each checked against their own configured list.
                    if (str_iscomfrom == "1")
                     {
                      str_czbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='门诊参保标志'");
                      // A comma-separated setting such as "A,B" becomes yblx in ('A','B'). An
                      // empty setting gives yblx in (''), which matches only empty fee types.
                      string[] saczbz = str_czbz.Split(',');
                      string str_in="yblx in (";
                      for (int i = 0; i < saczbz.Length; i++)
                      {
                          if (i == 0) str_in = str_in + "'" + saczbz[i].Replace("'", "''") + "'";
                          else str_in = str_in + ",'" + saczbz[i].Replace("'", "''") + "'";
                      }
                      str_in += ")";
                      // The 'T' update must run before the 'F' update, because the 'F' update
                      // picks rows by yblx <>'T'. Under standard SQL null comparison, rows whose
                      // yblx is NULL match neither update.
                      str_sql = " update " +  str_tb1 + " set yblx='T' where " + str_in + " and mzzy='0'";
                      Global.ExecuteSQL(str_sql);
                      str_sql = " update " +  str_tb1 + " set yblx='F' where yblx <>'T'  and mzzy='0'";
                      Global.ExecuteSQL(str_sql);


                      str_czbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='住院参保标志'");
                      saczbz = str_czbz.Split(',');
                      str_in="yblx in (";
                      for (int i = 0; i < saczbz.Length; i++)
                      {
                          if (i == 0) str_in = str_in + "'" + saczbz[i].Replace("'", "''") + "'";
                          else str_in = str_in + ",'" + saczbz[i].Replace("'", "''") + "'";
                      }
                      str_in += ")";
                      str_sql = " update " +  str_tb1 + " set yblx='T' where " + str_in + " and mzzy='1'";
                      Global.ExecuteSQL(str_sql);
                      str_sql = " update " +  str_tb1 + " set yblx='F' where yblx <>'T'  and mzzy='1'";
                      Global.ExecuteSQL(str_sql);
                     }
                     else
                     {
                       // Here one list from '参保标志' is applied to all rows, whatever their mzzy
                       // value.
                       string[] saczbz = str_czbz.Split(',');
                      string str_in="yblx in (";
                      for (int i = 0; i < saczbz.Length; i++)
                      {
                          if (i == 0) str_in = str_in + "'" + saczbz[i].Replace("'", "''") + "'";
                          else str_in = str_in + ",'" + saczbz[i].Replace("'", "''") + "'";
                      }
                      str_in += ")";
                      str_sql = " update " + str_tb1 + " set yblx='T' where " + str_in ;
                      Global.ExecuteSQL(str_sql);
                      str_sql = " update " + str_tb1 + " set yblx='F' where yblx <>'T'   ";
                      Global.ExecuteSQL(str_sql);
                     }

                     

                     // yblx now holds only 'T' or 'F', so this grouping merges rows whose fee
                     // types differ but whose insured flag is the same.
                     str_sql = " insert into " + str_tb + " select date,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + str_tb1 + " group by date,hisxm,flag,mzzy,yblx,rygh,zrzx";
                     Global.ExecuteSQL(str_sql);

                     // The centre correction is skipped for "/EX", whose centre already comes from
                     // ZXKS.
                     if (gs.IndexOf("/EX") == -1)
                     {
                         // When a row's staff-and-centre pair is not listed in the khrydy table,
                         // the centre is replaced. The "/MZ" and "/ZY" codes take it from the
                         // outpatient or inpatient staff table, and other codes take it from
                         // khrydy itself. The pair test joins the two values as one string
                         // (gh+zrzx).
                         if (gs.IndexOf("/MZ") != -1)
                         {
                             str_sql = " update " + str_tb + " set zrzx=b.zrzx_code from " + str_tb + " a, " + m_strTT_mz + " b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                         }
                         else if (gs.IndexOf("/ZY") != -1)
                         {
                             str_sql = " update " + str_tb + " set zrzx=b.zrzx_code from " + str_tb + " a, " + m_strTT_zy + " b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                         }
                         else
                         {
                             str_sql = " update " + str_tb + " set zrzx=b.zrzx from " + str_tb + " a, tb" + Global.m_strZT + Global.m_strDate + "_khrydy b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                         }
                         Global.ExecuteSQL(str_sql);
                     }
        }               
            // Returns true after the table has been built and filled.
            return true;            
        }
    }
}
