/*
 * Builds a summary table of HIS charge or drug data for one period, for the report kind picked by
 * a slash token in gs, and fills it at most once while its name is recorded in saTemptableCreated.
 * GetHISData maps the token to a target table name and a HIS source table. It creates the target
 * and a staging table named with a trailing "1", and inserts grouped sums from the HIS source into
 * the staging table. It then adds average-price drug costs, code mappings and insured flags to the
 * staging rows and copies grouped totals into the target. The /ZX kind has no source of its own;
 * it recursively builds the /KD, /YJ, /HL and /YP targets and sums them. All SQL runs through
 * Global.ExecuteSQL and Global.GetSingValue, and every insert is positional, so select lists must
 * follow the column order of the matching CREATE statement.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data.Odbc;
using ICSharpCode.SharpZipLib.Zip;


namespace VELRETRO
{
    public partial class ClassYYBB
    {
        /// <summary>
        /// Returns false only when gs carries none of the recognised tokens; otherwise it returns
        /// true, whether the table is built now or was built by an earlier call. date must have at
        /// least six characters, because the period filter takes its first six. With exactly eight
        /// characters the filter matches that single CountDate. Side effects are tables created in
        /// the database, named from the m_str_tb fields and from Global.GetTempTableName.
        /// </summary>
        static bool GetHISData(string gs,string date)
        {
            // BBLX is the target table name and HISTable the HIS source table. Both stay empty
            // unless a token matches, and the /ZX kind sets only BBLX.
            string BBLX = "";
            string HISTable = "";

            // Loaded on the first call and reused by every later call. It is concatenated directly
            // in front of HIS table names, so any separator must be part of the value itself.
            if (m_constr_his == null) m_constr_his = Global.GetHISConnstr();


            // The chain takes the first token found, so order matters where one token contains
            // another. /YPKJ and /YPEX both contain /YP and are tested before it; for example gs
            // "/YPKJ/ZY" selects m_str_tbYPKJ, not m_str_tbYP. Extra tokens such as /MZ or /ZY are
            // ignored here and only steer later steps.
            if (gs.IndexOf("/QRKJ") != -1)
            {
                BBLX = m_str_tbQRKJ;
                HISTable = "InsIncomeInterFace_Doc";

            }
            else
                if (gs.IndexOf("/QREX") != -1)
                {
                    BBLX = m_str_tbQREX;
                    HISTable = "InsIncomeInterFace_Doc";
                }
                else
                    if (gs.IndexOf("/YPKJ") != -1)
                    {
                        BBLX = m_str_tbYPKJ;
                        HISTable = "InsMedCountInterFace";

                    }
                    else
                        if (gs.IndexOf("/YPEX") != -1)
                        {
                            BBLX = m_str_tbYPEX;
                            HISTable = "InsMedCountInterFace";
                        }
                        else
                            if (gs.IndexOf("/KJ") != -1)
                            {
                                BBLX = m_str_tbKJ;
                                HISTable = "InsIncomeInterFace_Doc";
                            }
                            else
                                if (gs.IndexOf("/EX") != -1)
                                {
                                    BBLX = m_str_tbEX;
                                    HISTable = "InsIncomeInterFace_Doc"; 
                                }
                                else
                                    if (gs.IndexOf("/KD") != -1)
                                    {
                                        BBLX = m_str_tbKD;
                                        HISTable = "InsIncomeInterFace_Doc"; 
                                    }
                                    else
                                        if (gs.IndexOf("/YJ") != -1)
                                        {
                                            BBLX = m_str_tbYJ;
                                            HISTable = "InsIncomeInterFace_Tech";
                                        }
                                        else
                                            if (gs.IndexOf("/HL") != -1)
                                            {
                                                BBLX = m_str_tbHL;
                                                HISTable = "InsIncomeInterFace_Nur";
                                            }
                                            else
                                                if (gs.IndexOf("/YP") != -1)
                                                {
                                                    BBLX = m_str_tbYP;
                                                    HISTable = "InsIncomeInterFace_Med";
                                                }
                                                else
                                                    if (gs.IndexOf("/ZX") != -1) 
                                                        BBLX = m_str_tbZX;

            // No recognised token, so nothing is created.
            if (BBLX == "") return false;
                     

            // A target already recorded is not rebuilt. This also stops the /ZX recursion from
            // rebuilding the /KD, /YJ, /HL or /YP tables made by earlier calls.
            if (saTemptableCreated.Contains(BBLX)) return true;


            bool Rebulid = false ;
            // HIS_KBQ setting for the current Global.m_strZT. Empty or "0" leaves Rebulid false;
            // any other value makes the /KD and KJ-family branches work on a period copy of the
            // source instead of the source itself.
            string ss = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='HIS_KBQ'");
            if (ss=="" || ss=="0") 
                    Rebulid = false;
            else
                    Rebulid = true;


            bool HaveZhxm = false;

            // Checks whether the HIS document table has a zhxm column: any ExecuteSQL result other
            // than -1 counts as success. The answer decides whether every table created below gets
            // a zhxm column.
            if (Global.ExecuteSQL(" select top 1 zhxm from " + m_constr_his + "InsIncomeInterFace_Doc") != -1) HaveZhxm = true;


            // Three matching fragments: the column definition, the column name used in select and
            // group by for sources that carry zhxm, and a constant '0' for sources that do not.
            // All three are blanked together, so column counts stay equal between each CREATE and
            // the positional INSERTs.
            string addzhxmdef = ",zhxm varchar(50) ";
            string addzhxmfield = " ,zhxm ";
            string addzhxmvalue = ",'0'";

        
            if (!HaveZhxm)
            {
                         addzhxmdef = "";
                         addzhxmfield = "";
                         addzhxmvalue = "";
            }

            // Target column order is hisxm, flag, mzzy, yblx, rygh, zrzx, je, sl, fz, jj, then
            // zxks for the KJ family only, then zhxm when present. Every insert below relies on
            // this order.
            String tb;
            //数据结构
            tb = " create table " + BBLX + " ( hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 " + addzhxmdef + ")";


            // The KJ family (/KJ, /QRKJ, /YPKJ) keeps the executing or confirming department in an
            // extra zxks column, placed before zhxm.
            if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
                  tb = " create table " + BBLX + " ( hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 ,zxks varchar(50) " + addzhxmdef + " )";

        
            // The name is recorded right after CREATE, before any data goes in. If a later step
            // fails, the target is still marked as built, and a later call with the same token
            // returns true without refilling it.
            Global.ExecuteSQL(tb);
            saTemptableCreated.Add(BBLX);

            string Tjsql = "";
            string tb1;
            // /ZX has no HIS source; HISTable stays empty and is not used on this path.
            if (gs.IndexOf("/ZX") != -1) 
            {
                // Makes sure the four source targets exist before they are merged. Their return
                // values are ignored, and targets built earlier are used as they are.
                GetHISData("/KD",date);
                GetHISData("/YJ",date);
                GetHISData("/HL",date);
                GetHISData("/YP",date);

                //自动调用基础数据
                //保存的大统计表
                tb1 = BBLX + "1";
                //数据结构
                tb = " create table " + tb1 + " (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 " + addzhxmdef + " )";
                // This staging table has no zxks column, matching the /ZX target, which is never a
                // KJ-family table.
                Global.ExecuteSQL(tb);
                    

                // Only the /KD target copies zhxm through. The /YJ, /HL and /YP rows get the
                // constant '0', the same value those targets were filled with. Rows with the same
                // key from different sources stay separate in staging until the final grouping.
                Tjsql = " insert into " + tb1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + addzhxmfield + "  from " + m_str_tbKD + " group by hisxm,flag,mzzy,yblx,rygh,zrzx " +addzhxmfield ;
                Global.ExecuteSQL(Tjsql);
                
                Tjsql = " insert into " + tb1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + addzhxmvalue + " from " + m_str_tbYJ + " group by hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(Tjsql);

                Tjsql = " insert into " + tb1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + addzhxmvalue + " from " + m_str_tbHL + " group by  hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(Tjsql);

                Tjsql = " insert into " + tb1 + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + addzhxmvalue + " from " + m_str_tbYP + " group by hisxm,flag,mzzy,yblx,rygh,zrzx";
                Global.ExecuteSQL(Tjsql);

                //求和到最终的表
                Tjsql = " insert into " + BBLX + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " +  addzhxmfield + "  from " + tb1 + " group by  hisxm,flag,mzzy,yblx,rygh,zrzx " + addzhxmfield ;
                // The final grouping adds up rows that share a key across the four sources. For
                // example, a key with je 100 from /KD and je 40 from /HL becomes one row with je
                // 140.
                Global.ExecuteSQL(Tjsql);
            }
            else
            {
                // Per-kind staging table. It receives raw grouped rows, is corrected in place by
                // the updates below, and is then regrouped into BBLX at the end.
                tb1 = BBLX + "1";

                tb = @" create table " + tb1 + " (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 " + addzhxmdef + ")";
               

                 if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
                    tb = @" create table " + tb1 + " (hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0,zxks varchar(50) " + addzhxmdef + ")";

                
                 Global.ExecuteSQL(tb);

                //期间
                string datesql = " CountDate >='" + date.Substring(0, 6).Replace("'", "''") + "01' and CountDate <='" + date.Substring(0, 6).Replace("'", "''") + "31' " ;

                // By default the range takes the first six characters of date and appends "01" and
                // "31" as the lower and upper bounds on CountDate. An eight-character date
                // replaces the range with an exact match. Single quotes are doubled before the
                // value is embedded.
                if (date.Length == 8) datesql = " CountDate ='" + date.Replace("'", "''")  + "' ";

                string tb2;

                bool NewKJQRTable = false;
                // Same check as for zhxm, here for a checknumber column in the chosen HIS source.
                // When the column is present its sum fills fz; otherwise fz is inserted as 0.
                if (Global.ExecuteSQL(" select top 1 checknumber from " + m_constr_his + HISTable) != -1) NewKJQRTable = true;


                //如果是科室转入的话
                string his_str_ks = "";



                // In the KJ family the positive part keeps the ordering staff and department. The
                // negative part books the same amounts, negated, on a staff code made of 'YJ' or
                // 'YP' plus the executing department, with that department as zrzx. his_str_ks,
                // set in every branch, is the prefix later used to fill empty rygh.
                if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
                {
                    // Reads from the HIS source directly unless Rebulid asks for a working copy.
                    tb2 = m_constr_his + HISTable;
                    if (Rebulid)
                    {
                            // The working copy holds only the period's rows, so the DocOprCode
                            // rewrite below never touches the HIS source. Its _temp1 suffix keeps
                            // it apart from the _temp copy made in the /KD branch.
                            tb2 = Global.GetTempTableName() + "_temp1";


                            Tjsql = " select * into " + tb2 + " from " + m_constr_his + HISTable + "  where " + datesql ; 
                            Global.ExecuteSQL(Tjsql);


                            // For /ZY with /KJ or /QRKJ only. A row whose checkdepcode plus
                            // seccode pair is not listed in his_sxdy under the given dxlx and
                            // sxlx, and whose seccode is non-empty, gets DocOprCode 'YS' + seccode
                            // + '_' + checkdepcode. For example, seccode G1 and checkdepcode 10
                            // give YSG1_10.
                            if ((gs.IndexOf("/ZY") != -1) && (gs.IndexOf("/YPKJ") == -1))
                            {
                                //住院科室转独立出来
                               Tjsql = " Update " + tb2 + "  set DocOprCode= 'YS'+seccode+'_'+checkdepcode where checkdepcode+seccode not in ( select DM+sjbm from " + m_constr_his + "his_sxdy where dxlx='医疗小组' and sxlx='病区对照' ) and  seccode is not null and seccode <>''";
                               Global.ExecuteSQL(Tjsql);
                            }
                    }

                    // Positive part for /KJ: grouped by ordering staff, department and zxks,
                    // skipping rows with a null or empty zxks. This statement runs at once.
                    if (gs.IndexOf("/KJ") != -1)
                    {
                        if (NewKJQRTable)
                        {
                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 ,zxks " + addzhxmfield + " from " + tb2 + " where " + datesql + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,zxks " + addzhxmfield;
                        }
                        else
                        {
                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),0,0,zxks  " + addzhxmfield + "  from " + tb2 + " where " + datesql + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,zxks " + addzhxmfield;
                        }

                        Global.ExecuteSQL(Tjsql);

                        // The negative part always reads the HIS source, not the working copy.
                        // Amount, quantity and fz are negated and booked on staff 'YJ'+zxks with
                        // zrzx set to zxks. The statement is only built here and runs at the
                        // shared ExecuteSQL after the branches. For example, a total of 50 across
                        // doctors for zxks 20 becomes one row of -50 on staff YJ20.
                        if (NewKJQRTable)
                        {
                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,zxks ,-sum(Amount  ),-sum(OutQuan ),-sum(checknumber),0 ,zxks  " + addzhxmfield + "  from " + m_constr_his + HISTable + " where " + datesql + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,zxks " + addzhxmfield;
                        }
                        else
                        {
                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,zxks ,-sum(Amount  ),-sum(OutQuan ),0,0,zxks  " + addzhxmfield + "  from " + m_constr_his + HISTable + " where " + datesql + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,zxks " + addzhxmfield;
                        }

                        his_str_ks = "YS";
                    }
                    else
                    {
                        // /QRKJ mirrors /KJ, using the qrks column in place of zxks for filtering,
                        // for the negative part's staff code and department, and for the zxks
                        // column.
                        if (gs.IndexOf("/QRKJ") != -1)
                        {
                            if (NewKJQRTable)
                            {
                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 ,qrks  " + addzhxmfield + " from " + tb2 + " where " + datesql + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,qrks " + addzhxmfield;
                            }
                            else
                            {
                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode  ,checkdepcode ,sum(Amount  ),sum(OutQuan ),0,0,qrks  " + addzhxmfield + " from " + tb2 + " where " + datesql + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode  ,checkdepcode,qrks " + addzhxmfield;
                            }
                            Global.ExecuteSQL(Tjsql);

                            if (NewKJQRTable)
                            {
                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,qrks ,-sum(Amount  ),-sum(OutQuan ),-sum(checknumber),0 ,qrks  " + addzhxmfield + "  from " + m_constr_his + HISTable + " where " + datesql + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,qrks " + addzhxmfield;
                            }
                            else
                            {
                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,qrks ,-sum(Amount  ),-sum(OutQuan ),0,0,qrks  " + addzhxmfield + " from " + m_constr_his + HISTable + " where " + datesql + " and qrks is not null and qrks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,qrks " + addzhxmfield;
                            }

                            his_str_ks = "YS";
                        }
                        else
                        {
                            // /YPKJ reads drug rows. MediCode becomes hisxm, flag is fixed at '0',
                            // FeeCode goes to yblx, and only ActualAmount is summed, with sl and
                            // fz inserted as 0. zhxm always gets the constant.
                            if (gs.IndexOf("/YPKJ") != -1)
                            {
                                if (NewKJQRTable)
                                {
                                    Tjsql = " insert into " + tb1 + " select MediCode ,'0' MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode ,sum(ActualAmount  ),0,0,0 ,qrks " + addzhxmvalue + " from " + tb2 + " where " + datesql + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
                                }
                                else
                                {
                                    Tjsql = " insert into " + tb1 + " select MediCode ,'0' MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode ,sum(ActualAmount  ),0,0,0,qrks " + addzhxmvalue + " from " + tb2 + " where " + datesql + " and qrks is not null and qrks <> '' group by   MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
                                }
                                Global.ExecuteSQL(Tjsql);

                                // The negative part is booked on staff 'YP'+qrks. It groups by the
                                // same columns as the positive part, which takes no DocOprCode
                                // rewrite for /YPKJ, so each positive row meets one negative row.
                                // It runs after the branches.
                                if (NewKJQRTable)
                                {
                                    Tjsql = " insert into " + tb1 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,-sum(ActualAmount  ),0,0,0 ,qrks " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
                                }
                                else
                                {
                                    Tjsql = " insert into " + tb1 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,-sum(ActualAmount  ),0,0,0,qrks " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";

                                }

                                his_str_ks = "YP";
                            }
                        }
                    }
                }
                else
                {
                    // Each non-KJ kind builds a single statement, run after the branches. /EX
                    // books the full amount on staff 'YJ'+zxks in department zxks, with no
                    // negative counterpart.
                    if (gs.IndexOf("/EX") != -1)
                    {
                        if (NewKJQRTable)
                        {
                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,ZXKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + addzhxmfield + " from " + m_constr_his + HISTable + " where " + datesql + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,zxks " + addzhxmfield;
                        }
                        else
                        {
                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+ZXKS  ,ZXKS ,sum(Amount  ),sum(OutQuan ),0,0  " + addzhxmfield + " from " + m_constr_his + HISTable + " where " + datesql + " and zxks is not null and zxks <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,zxks " + addzhxmfield;
                        }
                        his_str_ks = "YJ";
                    }
                    else
                    {
                        // /QREX works like /EX, keyed on QRKS.
                        if (gs.IndexOf("/QREX") != -1)
                        {
                            if (NewKJQRTable)
                            {
                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,QRKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + addzhxmfield + " from " + m_constr_his + HISTable + " where " + datesql + " and QRKS is not null and QRKS <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,QRKS " + addzhxmfield;
                            }
                            else
                            {
                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,'YJ'+QRKS  ,QRKS ,sum(Amount  ),sum(OutQuan ),0,0  " + addzhxmfield + " from " + m_constr_his + HISTable + " where " + datesql + " and QRKS is not null and QRKS <> '' group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode   ,QRKS " + addzhxmfield;
                            }
                            his_str_ks = "YJ";
                        }
                        else
                        {
                            // /YPEX puts drug amounts on staff 'YP'+qrks. Unlike /YPKJ, it has no
                            // zxks column to fill.
                            if (gs.IndexOf("/YPEX") != -1)
                            {
                                if (NewKJQRTable)
                                {
                                    Tjsql = " insert into " + tb1 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,sum(ActualAmount  ),0,0,0 " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
                                }
                                else
                                {
                                    Tjsql = " insert into " + tb1 + " select MediCode ,'0'   ,InnerOuterFlag ,FeeCode  ,'YP'+QRKS  ,qrks ,sum(ActualAmount  ),0,0,0 " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " and qrks is not null and qrks <> '' group by  MediCode , MedItemFlag   ,InnerOuterFlag ,FeeCode  ,MedOprCode  ,CheckDepCode,qrks ";
                                }
                                his_str_ks = "YP";
                            }
                            else
                                //开单的话
                                if (gs.IndexOf("/KD") != -1)
                                {



                                    // /KD reads the document table, or its working copy when
                                    // Rebulid is set, and keeps the ordering staff DocOprCode. It
                                    // is the only non-KJ kind that copies zhxm from the source.
                                    tb2 = m_constr_his + HISTable;

                                    if (Rebulid)
                                    {
                                        // The _temp copy holds the period's rows, so the
                                        // DocOprCode rewrite leaves the HIS source unchanged.
                                        tb2 = Global.GetTempTableName() + "_temp";
                                        //初次调整,将数据存入内存表
                                        //InsIncomeInterFace_Doc
                                        //不可以用临时表,会占用ZT,全局统计时影响
                                        //删除再创建方式
                                     

                                            Tjsql = " select * into " + tb2 + " from " + m_constr_his + HISTable + "  where " + datesql;
                                            Global.ExecuteSQL(Tjsql);

                                        // Same group rewrite as in the KJ branch, applied here
                                        // only when gs contains /ZY.
                                        if (gs.IndexOf("/ZY") != -1)
                                        {
                                            //住院科室转独立出来
                                            Tjsql = " Update " + tb2 + "  set DocOprCode= 'YS'+seccode+'_'+checkdepcode where checkdepcode+seccode not in ( select DM+sjbm from " + m_constr_his + "his_sxdy where dxlx='医疗小组' and sxlx='病区对照' ) and  seccode is not null and seccode <>''";
                                            Global.ExecuteSQL(Tjsql);
                                        }
                                    }


                                    //根据控制的不同表头操作
                                    if (NewKJQRTable)
                                    {
                                        Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + addzhxmfield + " from " + tb2 + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode " + addzhxmfield;
                                    }
                                    else
                                    {
                                             Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + addzhxmfield + " from " + tb2 + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode " + addzhxmfield;
                                    }
                                    his_str_ks = "YS";
                                }
                                else
                                    //检验标本的话
                                    if (gs.IndexOf("/YJ") != -1)
                                    {
                                        // /YJ credits CheckOprCode, /HL NurOprCode and /YP
                                        // MedOprCode. All three read their HIS source directly and
                                        // insert zhxm as the constant.
                                        if (NewKJQRTable)
                                        {
                                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
                                        }
                                        else
                                        {
                                            Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
                                        }
                                        his_str_ks = "YJ";
                                    }
                                    else
                                        if (gs.IndexOf("/HL") != -1)
                                        {
                                            if (NewKJQRTable)
                                            {
                                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,sum(checknumber),0  " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
                                            }
                                            else
                                            {
                                                Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,0,0  "  + addzhxmvalue+ " from " + m_constr_his + HISTable + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
                                            }
                                            his_str_ks = "HL";
                                        }
                                        else
                                            if (gs.IndexOf("/YP") != -1)
                                            {

                                                if (NewKJQRTable)
                                                {
                                                    Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0  " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
                                                }
                                                else
                                                {
                                                    Tjsql = " insert into " + tb1 + " select itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0  " + addzhxmvalue + " from " + m_constr_his + HISTable + " where " + datesql + " group by  itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
                                                }
                                                his_str_ks = "YP";
                                            }
                        }
                    }
                }

                // Runs the single statement of a non-KJ kind, or the pending negative part of a KJ
                // kind.
                Global.ExecuteSQL(Tjsql);


                

                // Computes an average unit price per drug for the period. je is total ActualAmount
                // and sl is the total of ActualAmount/price over rows with a positive price; then
                // je is replaced by je/sl. For rows of 10 at price 2 and 30 at price 3, sl is 15
                // and the average is 40/15.
                string tempT = Global.GetTempTableName() + "jj";
                Tjsql = " select medicode , sum(ActualAmount) je ,sum(case when price >0 then ActualAmount /price else 0 end ) sl into " + tempT + " from " + m_constr_his + "InsMedCountInterFace where " + datesql + " group by medicode";
           
                Global.ExecuteSQL(Tjsql);

                Tjsql = " update "+ tempT +" set je=case when sl>0 then je /sl else 0 end ";

                Global.ExecuteSQL(Tjsql);


                // jj becomes quantity times that average price, only for rows with flag '0' whose
                // hisxm is a drug code. A row with sl 3 and average 40/15 gets jj 8. Rows that do
                // not match keep the 0 inserted earlier.
                Tjsql = " update " + tb1 + " set jj=a.sl*b.je from " + tb1 + " a, " + tempT + " b where a.flag='0' and a.hisxm=b.medicode ";
                Global.ExecuteSQL(Tjsql);


                // Rows without a staff code get his_str_ks + zrzx; for example, prefix HL and
                // department 30 give HL30. This runs before the mapping so filled codes are mapped
                // too.
                Tjsql = "update " + tb1 + " set rygh='" + his_str_ks + "'+zrzx where rygh is null or rygh=''";
                Global.ExecuteSQL(Tjsql);


                //对照
                Tjsql = "update " + tb1 + " set rygh=b.ryjs_cbhs from " + tb1 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHRYBMDZ b where a.rygh=b.ryjs_his";
                Global.ExecuteSQL(Tjsql);

                Tjsql = "update " + tb1 + " set zrzx=b.zrzx_cbhs from " + tb1 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ b where a.zrzx=b.zrzx_his";
                Global.ExecuteSQL(Tjsql);

                //对照
                if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
                {
                    // The KJ family also maps zxks through the same department table.
                    Tjsql = "update " + tb1 + " set zxks=b.zrzx_cbhs from " + tb1 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ b where a.zxks=b.zrzx_his";
                    Global.ExecuteSQL(Tjsql);
                }

                //参保判斷
                string sql;

                // From here yblx is replaced by 'T' when its value is in a configured comma list
                // and by 'F' otherwise. A 参保标志区分 value of "1" selects separate lists for mzzy '0'
                // and mzzy '1'. Any other value, or none, uses the single 参保标志 list for all rows.
                string dd = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '"+Global.m_strZT +"' and  mc='参保标志区分'");

                if (dd == "") dd = "0";

                string cbbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='参保标志'");
                 

                if (dd=="1")
                {
                    cbbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='门诊参保标志'");
                
                 
                    // Each comma-separated entry becomes a quoted literal with quotes doubled, so
                    // "A,B" gives yblx in ('A','B'). An empty setting gives yblx in (''), so only
                    // rows with an empty yblx become T.
                    string[] sa = cbbz.Split(',');

                    string str1 = "yblx in (";
                    for (int i = 0; i < sa.Length; ++i)
                    {
                        if (i == 0)
                            str1 += "'" + sa[i].Replace("'", "''") + "'";
                        else
                            str1 += ",'" + sa[i].Replace("'", "''") + "'";
                    }

                    str1 += ")";

                    // The T update must come first, because the F update then marks every other
                    // row of the same mzzy. Rows whose mzzy is neither '0' nor '1' are left as
                    // they were in this mode.
                    sql = " update " + tb1 + " set yblx='T' where " + str1 + " and mzzy='0'" ;
                   

                    Global.ExecuteSQL(sql);

                    sql = " update " + tb1 + " set yblx='F' where yblx <>'T'  and mzzy='0'" ;



                    Global.ExecuteSQL(sql);



                    // Same steps for mzzy '1', using the 住院参保标志 list.
                    cbbz = Global.GetSingValue("select sj from tbyyjbxx_zt where zt = '" + Global.m_strZT + "' and  mc='住院参保标志'");

                 
                    string[] sa1 = cbbz.Split(',');

                    string str2 = "yblx in (";
                    for (int i = 0; i < sa1.Length; ++i)
                    {
                        if (i == 0)
                            str2 += "'" + sa1[i].Replace("'", "''") + "'";
                        else
                            str2 += ",'" + sa1[i].Replace("'", "''") + "'";
                    }

                    str2 += ")";

                    sql = " update " + tb1 + " set yblx='T' where " + str2 + " and mzzy='1'";
                    

                    Global.ExecuteSQL(sql);

                    sql = " update " + tb1 + " set yblx='F' where yblx <>'T'  and mzzy='1'";

                    Global.ExecuteSQL(sql);
                }
                else
                {
            

                // Single-list mode: the same T-then-F updates run over all rows, regardless of
                // mzzy.
                string[] sa = cbbz.Split(',');

                string str = "yblx in (";
                for (int i = 0; i < sa.Length; ++i)
                {
                    if (i == 0)
                        str += "'" + sa[i].Replace("'", "''") + "'";
                    else
                        str += ",'" + sa[i].Replace("'", "''") + "'";
                }

                str += ")";

                sql = " update " + tb1 + " set yblx='T' where " + str;

                Global.ExecuteSQL(sql);

                sql = " update " + tb1 + " set yblx='F' where yblx <>'T'   " ;



                    Global.ExecuteSQL(sql);
 
                }


                //然后和HIS的数据往不对照数据库里拷贝
                Tjsql = " insert into " + BBLX + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) " + addzhxmfield + " from " + tb1 + " group by hisxm,flag,mzzy,yblx,rygh,zrzx " +addzhxmfield;
                
                // Copies staging into the target grouped on all key columns. This merges rows that
                // became equal after mapping, for example two HIS staff codes mapped to one
                // internal code. The KJ form adds zxks to both select and group by, placed before
                // zhxm to follow the target's column order.
                if (gs.IndexOf("/KJ") != -1 || gs.IndexOf("/QRKJ") != -1 || gs.IndexOf("/YPKJ") != -1)
                {
                    Tjsql = " insert into " + BBLX + " select hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj),zxks  " +  addzhxmfield + "  from " + tb1 + " group by hisxm,flag,mzzy,yblx,rygh,zrzx,zxks " +  addzhxmfield ;
                }
                Global.ExecuteSQL(Tjsql);

                //科室转诊从中不收集
                if (gs.IndexOf("/KJ") == -1 && gs.IndexOf("/QRKJ") == -1 && gs.IndexOf("/YPKJ") == -1)
                {


                    // For non-KJ kinds, a row whose staff code plus department pair is not listed
                    // in the per-ZT, per-date _khrydy table gets its department from a staff
                    // lookup. The lookup is m_strTT_mz for /MZ, m_strTT_zy for /ZY, otherwise
                    // _khrydy itself. Staff code '$$$$' is excluded, and staff with no lookup
                    // entry keep their department.
                    if (gs.IndexOf("/MZ") != -1)                              
                        Tjsql = " update " + BBLX + " set zrzx=b.zrzx_code from " + BBLX + " a, " + m_strTT_mz + " b where  a.rygh<>'$$$$' and   a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                    else
                        if (gs.IndexOf("/ZY") != -1)
                            Tjsql = " update " + BBLX + " set zrzx=b.zrzx_code from " + BBLX + " a, " + m_strTT_zy + " b where  a.rygh<>'$$$$' and  a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                        else
                            Tjsql = " update " + BBLX + " set zrzx=b.zrzx from " + BBLX + " a, tb" + Global.m_strZT + Global.m_strDate + "_khrydy b where  a.rygh<>'$$$$' and  a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                    Global.ExecuteSQL(Tjsql);
                }
                else
                    if (gs.IndexOf("/EX") == -1 && gs.IndexOf("/QREX") == -1  && gs.IndexOf("/YPEX") == -1)
                {
                    if (gs.IndexOf("/MZ") != -1)                              
                        Tjsql = " update " + BBLX + " set zrzx=b.zrzx_code from " + BBLX + " a, " + m_strTT_mz + " b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                    else
                        if (gs.IndexOf("/ZY") != -1)
                        Tjsql = " update " + BBLX + " set zrzx=b.zrzx_code from " + BBLX + " a, " + m_strTT_zy + " b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                    else
                        Tjsql = " update " + BBLX + " set zrzx=b.zrzx from " + BBLX + " a, tb" + Global.m_strZT + Global.m_strDate + "_khrydy b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                    Global.ExecuteSQL(Tjsql);
                }
            }

            // Reached for every recognised token, including /ZX. The return value does not reflect
            // whether the SQL statements succeeded, since ExecuteSQL results are not checked.
            return true;
        }


    }
}
