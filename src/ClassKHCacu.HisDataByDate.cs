/*
 * Builds a one-month summary table of HIS charge rows, once per target table, with the table
 * chosen by markers found in gs. The marker picks the target table name and the HIS source table.
 * It creates the target and fills it through a staging table named target+"1": source rows are
 * grouped, priced with an averaged drug unit price, remapped to local staff and centre codes,
 * flagged T or F by insurance type, then regrouped into the target. The "/ZX" marker instead calls
 * GetHISData for four other markers and merges their tables. The static set saTemptableCreated
 * records each created target, so later calls for it return at once.
 */
using System;
using System.Windows.Forms;


namespace VELRETRO
{
   public partial class ClassKHCacu
   {
       private static bool GetHISData_date(string gs, string date)
       {
           // Read once and kept for all later calls; the value is placed directly in front of each
           // HIS table name in the queries below.
           if (m_constr_his == null)
               m_constr_his = Global.GetHISConnstr();
           string stb = "";
           string sHISEXtb = "";
         
           // Markers are tested in order and the first match wins. "/YPKJ" and "/YPEX" are tested
           // before "/YP" because both strings contain it. "/ZX" sets only stb and leaves sHISEXtb
           // empty.
           if (gs.IndexOf("/QRKJ") != -1)
           {
               stb = m_str_tbQRKJ;
               sHISEXtb = "InsIncomeInterFace_Doc"; //取药科室
           }
           else            
           if (gs.IndexOf("/QREX") != -1)
           {
               stb = m_str_tbQREX;
               sHISEXtb = "InsIncomeInterFace_Doc"; //取药科室
           }
           else if (gs.IndexOf("/YPKJ") != -1)
           {
               stb = m_str_tbYPKJ;
               sHISEXtb = "InsMedCountInterFace"; //药品有科室
           }
           else
           if (gs.IndexOf("/YPEX") != -1)
           {
               stb = m_str_tbYPEX;
               sHISEXtb = "InsMedCountInterFace"; //药品有科室
           }
           else
           if (gs.IndexOf("/KJ") != -1)
           {
               stb = m_str_tbKJ;
               sHISEXtb = "InsIncomeInterFace_Doc"; //有科室
           }
           else 
           if (gs.IndexOf("/EX") != -1)
           {
               stb = m_str_tbEX;
               sHISEXtb = "InsIncomeInterFace_Doc"; //不涉及科室
           }
           else
               if (gs.IndexOf("/KD") != -1)
               {
                   stb = m_str_tbKD;
                   sHISEXtb = "InsIncomeInterFace_Doc";
               }
               else
                   if (gs.IndexOf("/YJ") != -1)
                   {
                       stb = m_str_tbYJ;
                       sHISEXtb = "InsIncomeInterFace_Tech"; //医技

                   }
                   else
                       if (gs.IndexOf("/HL") != -1)
                       {
                           stb = m_str_tbHL;
                           sHISEXtb = "InsIncomeInterFace_Nur"; //护理                          
                       }
                       else
                           if (gs.IndexOf("/YP") != -1)
                           {
                               stb = m_str_tbYP;
                               sHISEXtb = "InsIncomeInterFace_Med"; //药品                            
                           }
                           else
                               if (gs.IndexOf("/ZX") != -1) 
                                   stb = m_str_tbZX;
           
           // With no matching marker, nothing is created and the caller gets false.
           if (stb == "")
               return false;

           // The check is by table name only, so a second call with the same gs and a different
           // date reuses the rows loaded for the first date.
           if (saTemptableCreated.Contains(stb))
               return true;
           // Column order date, hisxm, flag, mzzy, yblx, rygh, zrzx, je, sl, fz, jj is what every
           // insert below relies on. The name is recorded right after creation, before any rows
           // are loaded.
           string sSql =" create table " + stb+" (date varchar(50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0 )";
           Global.ExecuteSQL(sSql);
           saTemptableCreated.Add(stb);

           // "/ZX" combines the KD, YJ, HL and YP tables, passing the same date to GetHISData for
           // each of them.
           if (gs.IndexOf("/ZX") != -1)
           {
               GetHISData("/KD", date);
               GetHISData("/YJ", date);
               GetHISData("/HL", date);
               GetHISData("/YP", date);

               string sztmp = stb + "1";
               sSql = " create table " + sztmp + " (date varchar (50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0)";
               Global.ExecuteSQL(sSql);
               
               sSql = " insert into " + sztmp + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbKD + " group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";
               Global.ExecuteSQL(sSql);

               sSql = " insert into " + sztmp + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbYJ + " group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";
               Global.ExecuteSQL(sSql);
               
               sSql = " insert into " + sztmp + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbHL + " group by date , hisxm,flag,mzzy,yblx,rygh,zrzx";
               Global.ExecuteSQL(sSql);
               
               sSql = " insert into " + sztmp + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + m_str_tbYP + " group by date ,hisxm,flag,mzzy,yblx,rygh,zrzx";
               Global.ExecuteSQL(sSql);

               sSql = " insert into " + stb + " select date ,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + sztmp + " group by date , hisxm,flag,mzzy,yblx,rygh,zrzx";
               Global.ExecuteSQL(sSql);

               
               return true;
           }
           // Staging table for a single-source load; it is created without checking whether it
           // already exists.
           string sztmp2 = stb + "1";
           sSql = " create table " + sztmp2 + " (date varchar(50),hisxm varchar(50),flag varchar (50),mzzy varchar(50),yblx varchar(50),rygh varchar(50),zrzx varchar(50),je float default 0, sl float default 0,fz float default 0,jj float default 0)";
           Global.ExecuteSQL(sSql);

           
           // The month filter runs on CountDate unless gs also contains "/QF", which switches it
           // to SFRQ.
           string szDatatime = " CountDate ";
           if (gs.IndexOf("/QF") != -1)
           {
               szDatatime = " SFRQ ";
           }
           // date must have at least six characters, or Substring throws. With a prefix P, the
           // filter becomes column >= 'P01' and column <= 'P31'. Single quotes are doubled first,
           // to keep the literal intact.
           string szMonth = date.Substring(0, 6).Replace("'", "''");
           string szWhere = szDatatime  + " >='" + szMonth + "01' and " + szDatatime  + " <='" + szMonth + "31' ";
           //判断原始数据是否存在分票
           bool bflp = false;
           // A probe for checknumber: any result other than -1 counts as the column existing. In
           // that case fz gets sum(checknumber); otherwise fz is 0.
           if (Global.ExecuteSQL(" select top 1 checknumber from " + m_constr_his + sHISEXtb) != -1)
               bflp = true;
           if (gs.IndexOf("/EX") != -1)
           {
               if (bflp)
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,ZXKS ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " and zxks is not null and zxks <>'' group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,ZXKS ";
               }
               else
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,ZXKS ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " and zxks is not null and zxks <>''  group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,ZXKS ";
               }
           }
           else            
           if (gs.IndexOf("/KD") != -1)
           {
               // As in the "/EX" case, rygh takes DocOprCode, but zrzx takes CheckDepCode and rows
               // are not filtered on it.
               if (bflp)
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode ";
               }
               else
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,DocOprCode ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,DocOprCode ,CheckDepCode ";
               }

           }
           else
           if (gs.IndexOf("/YJ") != -1)
           {
               // rygh takes CheckOprCode.
               if (bflp)
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
               }
               else
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,CheckOprCode  ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by " + szDatatime + ", itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,CheckOprCode  ,CheckDepCode ";
               }
           }
           else
           if (gs.IndexOf("/HL") != -1)
           {
               // rygh takes NurOprCode.
               if (bflp)
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,sum(checknumber),0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
               }
               else
               {
                   sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,NurOprCode    ,CheckDepCode ,sum(Amount  ),sum(OutQuan ) ,0,0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,NurOprCode    ,CheckDepCode ";
               }

           }
           else
               if (gs.IndexOf("/YP") != -1)
               {
                   // rygh takes MedOprCode. "/YPKJ" and "/YPEX" reach this branch because they
                   // contain "/YP".
                   if (bflp)
                   {
                       sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),sum(checknumber),0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by " + szDatatime + ", itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
                   }
                   else
                   {

                       sSql = " insert into " + sztmp2 + " select " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode  ,MedOprCode     ,CheckDepCode ,sum(Amount  ),sum(OutQuan ),0,0 from " + m_constr_his + sHISEXtb + " where " + szWhere + " group by  " + szDatatime + ",itemcode ,MedItemFlag   ,InnerOuterFlag ,FeeTypeCode ,MedOprCode     ,CheckDepCode ";
                   }
               }
                      
           // Runs the insert chosen above into the staging table.
           Global.ExecuteSQL(sSql);

           // Per CountDate and medicode, je sums ActualAmount and sl sums ActualAmount/price. Rows
           // whose price is zero or negative add to je but not to sl.
           string sqj = Global.GetTempTableName() + "jj";
           sSql = " select CountDate,medicode , sum(ActualAmount) je ,sum(case when price >0 then ActualAmount /price else 0 end ) sl into " + sqj + " from " + m_constr_his + "InsMedCountInterFace where " + szWhere + " group by CountDate,medicode";
           Global.ExecuteSQL(sSql);
           // Turns je into an average unit price. For example, 100 at price 10 and 60 at price 20
           // give sl = 10 + 3 = 13 and je = 160/13 ≈ 12.31. A group with sl 0 gets 0.
           sSql = " update " + sqj + " set je=case when sl>0 then je /sl else 0 end ";
           Global.ExecuteSQL(sSql);
           // Only rows with flag '0' get jj = quantity × average price. The join is on hisxm =
           // medicode alone, not on date. Unmatched rows keep 0.
           sSql = " update " + sztmp2 + " set jj=a.sl*b.je from " + sztmp2 + " a, " + sqj +" b where a.flag='0' and a.hisxm=b.medicode ";
           Global.ExecuteSQL(sSql);


           // Replaces the HIS staff code with ryjs_cbhs where the mapping table, named from
           // m_strZT and m_strDate, has a row for it. Codes without a mapping stay unchanged.
           sSql = "update " + sztmp2 + " set rygh=b.ryjs_cbhs from " + sztmp2 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHRYBMDZ b where a.rygh=b.ryjs_his";
           Global.ExecuteSQL(sSql);

           // The same replacement for zrzx, using the zrzx_his to zrzx_cbhs mapping.
           sSql = "update " + sztmp2 + " set zrzx=b.zrzx_cbhs from " + sztmp2 + " a, tb" + Global.m_strZT + Global.m_strDate + "_KHDYBMDZ b where a.zrzx=b.zrzx_his";
           Global.ExecuteSQL(sSql);

           // A null m_strZT is treated as empty. Quotes are doubled before the value is used in
           // the lookups below.
           string szZT = (Global.m_strZT ?? "").Replace("'", "''");
           // An empty setting counts as "0"; only the value "1" turns on separate lists for mzzy
           // '0' and mzzy '1'.
           string szSBBZ = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + szZT + "' and  mc='参保标志区分'");
           if (szSBBZ == "")
               szSBBZ = "0";

           // Read in both modes, but replaced by the mzzy-specific lists when the split is on.
           string sytype = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + szZT + "' and  mc='参保标志'");
           if (szSBBZ == "1")
           {
               sytype = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + szZT + "' and  mc='门诊参保标志'");
               // A comma list such as "A,B" becomes yblx in ('A','B'). An empty setting gives yblx
               // in (''), so no row is flagged T.
               string[] sa = sytype.Split(',');
               string sWhere = "yblx in (";
               for (int i = 0; i < sa.Length; i++)
               {
                   if (i == 0)
                       sWhere = sWhere + "'" + sa[i].Replace("'", "''") + "'";
                   else
                       sWhere = sWhere + ",'" + sa[i].Replace("'", "''") + "'";
               }
               sWhere = sWhere + ")";
               // 'T' must be set before the 'F' update, which then skips T rows. Rows with a NULL
               // yblx stay NULL, because <> 'T' is not true for NULL.
               sSql = " update " + sztmp2 + " set yblx='T' where " + sWhere + " and mzzy='0'";
               Global.ExecuteSQL(sSql);
               sSql = " update " + sztmp2 + " set yblx='F' where yblx <>'T'  and mzzy='0'";
               Global.ExecuteSQL(sSql);

               sytype = Global.GetSingValue("select sj from tbyyjbxx_zt where zt='" + szZT + "' and  mc='住院参保标志'");
               sa = sytype.Split(',');
               sWhere = "yblx in (";
               for (int i = 0; i < sa.Length; i++)
               {
                   if (i == 0)
                       sWhere = sWhere + "'" + sa[i].Replace("'", "''") + "'";
                   else
                       sWhere = sWhere + ",'" + sa[i].Replace("'", "''") + "'";
               }
               sWhere = sWhere + ")";
               // The same two steps for mzzy '1'. In split mode, rows with any other mzzy value
               // keep their original yblx.
               sSql = " update " + sztmp2 + " set yblx='T' where " + sWhere + " and mzzy='1'";
               Global.ExecuteSQL(sSql);
               sSql = " update " + sztmp2 + " set yblx='F' where yblx <>'T'  and mzzy='1'";
               Global.ExecuteSQL(sSql);
           }
           else
           {
               string[] sa = sytype.Split(',');
               string sWhere = "yblx in (";
               for (int i = 0; i < sa.Length; i++)
               {
                   if (i == 0)
                       sWhere = sWhere + "'" + sa[i].Replace("'", "''") + "'";
                   else
                       sWhere = sWhere + ",'" + sa[i].Replace("'", "''") + "'";
               }
               sWhere = sWhere + ")";
               // Without the split, one list applies to every row, whatever its mzzy.
               sSql = " update " + sztmp2 + " set yblx='T' where " + sWhere;
               Global.ExecuteSQL(sSql);
               sSql = " update " + sztmp2 + " set yblx='F' where yblx <>'T'   ";
               Global.ExecuteSQL(sSql);
           }
           // After the codes are remapped and yblx is reduced to T/F, rows that now share a key
           // merge. For example, two rows differing only in FeeTypeCode, both in the list, become
           // one T row with summed measures.
           sSql = " insert into " + stb + " select date,hisxm,flag,mzzy,yblx,rygh,zrzx, sum(je),sum(sl),sum(fz),sum(jj) from " + sztmp2 + " group by date,hisxm,flag,mzzy,yblx,rygh,zrzx";
           Global.ExecuteSQL(sSql);

           // "/EX" loads keep their execution-department zrzx. Other loads reassign zrzx for rows
           // whose rygh+zrzx string is not among the gh+zrzx pairs in _khrydy.
           if (gs.IndexOf("/EX") == -1)
           {
               if (gs.IndexOf("/MZ") != -1)
               {
                   // "/MZ" takes the new centre from zrzx_code in m_strTT_mz, matched on rygh =
                   // gh.
                   sSql = " update " + stb + " set zrzx=b.zrzx_code from " + stb + " a, " + m_strTT_mz + " b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
               }
               else
                   if (gs.IndexOf("/ZY") != -1)
                   {
                       // "/ZY" does the same with m_strTT_zy.
                       sSql = " update " + stb + " set zrzx=b.zrzx_code from " + stb + " a, "+m_strTT_zy+" b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
                   }

                   else 
               sSql = " update " + stb + " set zrzx=b.zrzx from " + stb + " a, tb" + Global.m_strZT + Global.m_strDate + "_khrydy b where a.rygh=b.gh and a.rygh+a.zrzx not in ( select gh+zrzx from tb" + Global.m_strZT + Global.m_strDate + "_khrydy)";
               // Without "/MZ" or "/ZY", the zrzx from _khrydy itself is used, matched on gh.
               Global.ExecuteSQL(sSql);
           }
           // The result is true whether or not the statements above affected any rows.
           return true;

       }

   }
}
