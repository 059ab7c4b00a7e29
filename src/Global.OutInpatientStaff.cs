/*
 * Builds two lookup tables that give each staff number one responsibility center: one for the
 * outpatient side (the table named by mz) and one for the inpatient side (the table named by zy).
 * In "cbhs" mode the table names come from Global fields, and in "jxkh" mode they are built from
 * the account set and a six-character date prefix. The method drops and recreates both output
 * tables, then makes two passes over the same distinct staff list and inserts one row per staff
 * number in each table. Staff with a single assignment keep it, and staff with several get one
 * picked by a category priority that differs between the two passes. All SQL goes through the
 * shared Global helpers, with literals wrapped in SqlText.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using DevExpress.XtraEditors.Repository;
using ICSharpCode.SharpZipLib.Zip;
using System.Management;
namespace VELRETRO
{
    public partial class Global
    {

         /// <summary>
         /// zy and mz are output table names, not data; in "cbhs" mode the caller's values are
         /// ignored and replaced from m_strTT_zy and m_strTT_mz. Any type other than "cbhs" or
         /// "jxkh" returns before anything is dropped or read.
         /// </summary>
         public static void GetMZZYRY(string type, string zy, string mz)
        {
            //门诊或住院人员对应
            // type: cbhs 传入成本核算科室编码
            //　　   jxkh 传入绩效考核科室编码

            string sqlry, sqldy;


             // m_bsr_zrzx is only ever set to true here; when the setting is not "1", whatever
             // value it already held stays.
             if (GetSingValue("select sj from tbyyjbxx_zt where zt='" + SqlText(m_strZT) + "' and mc='HIS_SR_ZRZX'") == "1")
                m_bsr_zrzx = true;
            if (type == "cbhs")
            {
                // In this mode sqlry is the staff assignment table and sqldy is the center
                // definition table; both come from the str_t_rydy and str_t_zrzx fields.
                zy = m_strTT_zy;
                mz = m_strTT_mz;
                sqlry = str_t_rydy;
                sqldy = str_t_zrzx;
            }
            else if (type == "jxkh")
            {
                // The names follow the pattern "tb" + account set + first six characters of
                // m_strDate + suffix, so account set Z and prefix P give tbZP_khrydy and
                // tbZP_khdy. Substring throws if m_strDate has fewer than six characters.
                sqlry = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_khrydy";
                sqldy = "tb" + m_strZT + m_strDate.Substring(0, 6) + "_khdy";
                // In "jxkh" mode an inpatient table that already holds rows is kept as is, and the
                // whole rebuild is skipped.
                if (GetSingValueInt(" select count(*) from " + zy) > 0) return;

            }
            else
                return;

           
            // Both tables are dropped before being recreated, so a rebuild replaces the previous
            // contents entirely.
            ExecuteSQL(" drop table " + zy);
            ExecuteSQL(" drop table " + mz);
            // Stops before creating the tables when the table named by mz still reports
            // rows after the drops.
            if (GetTableCount(mz) > 0) return;

            // Both tables share one six-column layout, and the inserts below fill it by position
            // rather than by column name.
            ExecuteSQL("Create table " + zy + " ( gh varchar(30),xm varchar(30),zrzx_name varchar (100), zrzx_code varchar(100),rynm varchar(100),zrzxnm varchar(100))");
            ExecuteSQL("Create table " + mz + " ( gh varchar(30),xm varchar(30),zrzx_name varchar (100), zrzx_code varchar(100),rynm varchar(100),zrzxnm varchar(100))");
            ArrayList arr1 = new ArrayList();
            // arr1 holds each staff number once, and both passes below walk it in the same order.
            FillArrayList1(arr1, "select distinct gh from " + sqlry);

            Hashtable htzxnbbm = new Hashtable();
            Hashtable htbmzx = new Hashtable();

            // htzxnbbm is filled only in "cbhs" mode; in "jxkh" it stays empty, so every later
            // lookup in it finds no entry. In "cbhs" mode htbmzx is queried as (mc, bm), but in
            // "jxkh" mode the columns are swapped to (bm, mc).
            if (type == "cbhs")
            {
                FillHashTable(htzxnbbm, " select mc,nbbm from " + sqldy);
                FillHashTable(htbmzx, " select mc,bm from " + sqldy);

            }
            else
                FillHashTable(htbmzx, " select bm,mc from " + sqldy);


            Hashtable htmz = new Hashtable();
            Hashtable htzy = new Hashtable();
            Hashtable htyj = new Hashtable();
            Hashtable htyp = new Hashtable();
            Hashtable htqt = new Hashtable();


            // Each of the five tables holds the centers of one mzsx category. The two passes use
            // them as membership tests on the center name to rank a staff member's several
            // centers.
            FillHashTable(htmz, " select bm,mc from " + sqldy + " where mzsx='门诊'");
            FillHashTable(htzy, " select bm,mc from " + sqldy + " where mzsx='住院'");
            FillHashTable(htyj, " select bm,mc from " + sqldy + " where mzsx='医技'");
            FillHashTable(htyp, " select bm,mc from " + sqldy + " where mzsx='药品'");
            FillHashTable(htqt, " select bm,mc from " + sqldy + " where mzsx='其他'");


            // This is the outpatient pass, and it writes one row per staff number into the mz
            // table.
            for (int i = 0; i < arr1.Count; i++)
            {
                string strry = arr1[i].ToString();
                ArrayList arr2 = new ArrayList();
                // arr2 holds every center this staff member is assigned to. arr3 holds the subset
                // flagged jssx='0', and it is only read in "cbhs" mode.
                FillArrayList1(arr2, "select zrzx from " + sqlry + " where gh='" + SqlText(strry) + "'");
                ArrayList arr3 = new ArrayList();
                if (type == "cbhs")
                    FillArrayList1(arr3, "select zrzx from " + sqlry + " where gh='" + SqlText(strry) + "' and jssx='0'");
                string strzrzxbm, strzrzxmc, strnbbm,strrynm,strzrzxnm;
                ArrayList arrValue;
                bool bfind;
                // With a single assignment no ranking is needed, and that row's xm, zrzx and nbbm
                // are read directly. In "cbhs" mode zrzx is a code and the name is looked up; in
                // "jxkh" mode zrzx is used as the name and the code is looked up.
                if (arr2.Count == 1)
                {
                     arrValue = new ArrayList();
                    if (type == "cbhs")
                    {
                        GetMultiValue(" select xm,zrzx,nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "'", arrValue);
                        strzrzxbm = o2s(arrValue[1]);
                        strzrzxmc = o2s(htbmzx[strzrzxbm]);
                    }
                    else
                    {
                        // The literal ' ' stands in for nbbm so that arrValue still has three
                        // entries and arrValue[2] below can be read.
                        GetMultiValue(" select xm,zrzx,' ' nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "'", arrValue);
                        strzrzxmc = o2s(arrValue[1]);
                        strzrzxbm = o2s(htbmzx[strzrzxmc]);
                    }
                    strrynm = o2s(arrValue[0]);
                    strzrzxnm = o2s(arrValue[2]);
                    strnbbm = o2s(htzxnbbm[strzrzxmc]);


                }
                else
                {
                    // For several assignments the candidates are tried in this priority order: a
                    // 门诊 center, then a jssx='0' center (only in "cbhs" mode), then 医技, 药品 and
                    // finally 住院. The first match wins.
                    bfind = false;
                    strzrzxbm = null; strzrzxmc = null;
                    // Every loop reassigns strzrzxbm and strzrzxmc on each step. If no loop
                    // matches, the values left over from the last loop's final step are used,
                    // which is the last center in arr2.
                    for (int k = 0; k < arr2.Count; k++)
                    {
                        if (type == "cbhs")
                        {
                            strzrzxbm = o2s(arr2[k]);
                            strzrzxmc = o2s(htbmzx[strzrzxbm]);
                        }
                        else
                        {
                            strzrzxmc = o2s(arr2[k]);
                            strzrzxbm = o2s(htbmzx[strzrzxmc]);
                        }

                        if (htmz.Contains(strzrzxmc))
                        {
                            bfind = true;
                            break;
                        }
                    }

                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            // In "jxkh" mode, or when arr3 is empty, this loop never matches and
                            // just leaves the last center of arr2 assigned.
                            if (type == "cbhs" && arr3.Count > 0)
                            {
                                if (arr3.Contains(strzrzxbm))
                                {
                                    bfind = true;
                                    break;
                                }
                            }
                        }

                    }
                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            if (htyj.Contains(strzrzxmc))
                            {
                                bfind = true;
                                break;
                            }

                        }
                    }
                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            if (htyp.Contains(strzrzxmc))
                            {
                                bfind = true;
                                break;
                            }

                        }
                    }
                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            if (htzy.Contains(strzrzxmc))
                            {
                                bfind = true;
                                break;
                            }

                        }
                    }

                     // After the center is chosen, the assignment row for that exact staff and
                     // center pair is re-read to get its xm and nbbm. In "cbhs" mode it is matched
                     // by code, and in "jxkh" mode by name.
                     arrValue = new ArrayList();
                    if (type == "cbhs")
                        GetMultiValue(" select xm,nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "' and zrzx='" + SqlText(strzrzxbm) + "'", arrValue);
                    else
                        GetMultiValue(" select xm,' ' nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "' and zrzx='" + SqlText(strzrzxmc) + "'", arrValue);
                    
                    // This query has only two columns, so the second value sits at index 1 here,
                    // unlike index 2 in the single-assignment branch.
                    strrynm = o2s(arrValue[0]);
                    strzrzxnm = o2s(arrValue[1]);
                    strnbbm = o2s(htzxnbbm[strzrzxmc]);

                }
                // The six values go in by position: staff number, xm, then the code, the name, the
                // nbbm from the assignment row and the nbbm from htzxnbbm.
                ExecuteSQL(" insert into " + mz + " values('" + SqlText(strry) + "','" + SqlText(strrynm) + "','" + SqlText(strzrzxbm) + "','" + SqlText(strzrzxmc) + "','" + SqlText(strzrzxnm) + "','" + SqlText(strnbbm) + "')");

            }

            // This is the inpatient pass. It repeats the outpatient pass query for query but
            // writes into the zy table, and the only difference is the priority order of the
            // categories.
            for (int i = 0; i < arr1.Count; i++)
            {
                string strry = arr1[i].ToString();
                ArrayList arr2 = new ArrayList();
                FillArrayList1(arr2, "select zrzx from " + sqlry + " where gh='" + SqlText(strry) + "'");
                ArrayList arr3 = new ArrayList();
                if (type == "cbhs")
                    FillArrayList1(arr3, "select zrzx from " + sqlry + " where gh='" + SqlText(strry) + "' and jssx='0'");
                string strzrzxbm, strzrzxmc, strnbbm, strrynm, strzrzxnm;
                ArrayList arrValue;
                if (arr2.Count == 1)
                {
                    arrValue = new ArrayList();
                    if (type == "cbhs")
                    {
                        GetMultiValue(" select xm,zrzx,nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "'", arrValue);
                        strzrzxbm = o2s(arrValue[1]);
                        strzrzxmc = o2s(htbmzx[strzrzxbm]);
                    }
                    else
                    {
                        GetMultiValue(" select xm,zrzx,' ' nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "'", arrValue);
                        strzrzxmc = o2s(arrValue[1]);
                        strzrzxbm = o2s(htbmzx[strzrzxmc]);
                    }
                    strrynm = o2s(arrValue[0]);
                    strzrzxnm = o2s(arrValue[2]);
                    strnbbm = o2s(htzxnbbm[strzrzxmc]);


                }
                else
                {
                    // The inpatient ranking puts 住院 first, then jssx='0' (only in "cbhs" mode),
                    // then 医技 and 药品, with 门诊 last. This mirrors the outpatient order, so a staff
                    // member's center can differ between the two tables.
                    bool bfind = false;
                    strzrzxbm = null; strzrzxmc = null;
                    for (int k = 0; k < arr2.Count; k++)
                    {
                        if (type == "cbhs")
                        {
                            strzrzxbm = o2s(arr2[k]);
                            strzrzxmc = o2s(htbmzx[strzrzxbm]);
                        }
                        else
                        {
                            strzrzxmc = o2s(arr2[k]);
                            strzrzxbm = o2s(htbmzx[strzrzxmc]);
                        }
                        if (htzy.Contains(strzrzxmc))
                        {
                            bfind = true;
                            break;
                        }
                    }
                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            if (type == "cbhs" && arr3.Count > 0)
                            {
                                if (arr3.Contains(strzrzxbm))
                                {
                                    bfind = true;
                                    break;
                                }
                            }
                        }

                    }

                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            if (htyj.Contains(strzrzxmc))
                            {
                                bfind = true;
                                break;
                            }

                        }
                    }
                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            if (htyp.Contains(strzrzxmc))
                            {
                                bfind = true;
                                break;
                            }

                        }
                    }
                    if (!bfind)
                    {
                        for (int k = 0; k < arr2.Count; k++)
                        {
                            if (type == "cbhs")
                            {
                                strzrzxbm = o2s(arr2[k]);
                                strzrzxmc = o2s(htbmzx[strzrzxbm]);
                            }
                            else
                            {
                                strzrzxmc = o2s(arr2[k]);
                                strzrzxbm = o2s(htbmzx[strzrzxmc]);
                            }
                            // 门诊 is the last resort here; if it also misses, the last center in
                            // arr2 stays selected, just as in the outpatient pass.
                            if (htmz.Contains(strzrzxmc))
                            {
                                bfind = true;
                                break;
                            }

                        }
                    }

                     // The row is re-read by the chosen code or name in the same way as the
                     // outpatient pass, so both tables take xm and nbbm from the assignment row of
                     // the selected center.
                     arrValue = new ArrayList();
                    if (type == "cbhs")
                        GetMultiValue(" select xm,nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "' and zrzx='" + SqlText(strzrzxbm) + "'", arrValue);
                    else
                        GetMultiValue(" select xm,' ' nbbm from  " + sqlry + " where gh='" + SqlText(strry) + "' and zrzx='" + SqlText(strzrzxmc) + "'", arrValue);

                    strrynm = o2s(arrValue[0]);
                    strzrzxnm = o2s(arrValue[1]);
                    strnbbm = o2s(htzxnbbm[strzrzxmc]);

                }
                // This insert uses the same positional value order as the outpatient insert, which
                // keeps the two tables row-compatible for each staff number.
                ExecuteSQL(" insert into " + zy + " values('" + SqlText(strry) + "','" + SqlText(strrynm) + "','" + SqlText(strzrzxbm) + "','" + SqlText(strzrzxmc) + "','" + SqlText(strzrzxnm) + "','" + SqlText(strnbbm) + "')");
                
            }

          
            
        }


      

       

    }

}
