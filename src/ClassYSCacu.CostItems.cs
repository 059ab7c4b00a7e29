namespace VELRETRO
{
    using System;
    using System.Collections;

    public partial class ClassYSCacu
    {
        private static string SqlText(string value)
        {
            // Doubles every single quote so the value can sit inside a quoted SQL literal; a null
            // input stays null rather than throwing.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds the figures of one budget item (xmbm) for the period in date and writes them to
        /// m_str_tbResult. stype selects the source: "0" income, "2" expense, "1" income detail,
        /// "3" expense detail, "5" allocation basis, "8" the _fycfs quantity table. Returns false
        /// at the first formula error, after reporting it through progress when one is given.
        /// </summary>
        private static bool CBXM(string xmbm, string stype, FormProgressNew progress, ArrayList saGJGZ, string m_strFPFS, string date)
        {
            string str17 = "";
            // A "_Z" suffix marks a variant of the item. The suffix is kept in str17 so results
            // are stored under the full code, while the lookups below use the base code.
            if (xmbm.IndexOf("_Z") != -1)
            {
                str17 = "_Z";
                xmbm = xmbm.Substring(0, xmbm.IndexOf("_Z"));
            }
            string str2 = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + SqlText(Global.m_strZT) + "' and  mc = '预算经营数据来源'");
            // Every monthly source table name is built from this value, so nothing can be computed
            // without it.
            if (str2 == "")
            {
                if (progress != null)
                {
                    progress.ShowText("#########错误: 没有设置预算经营数据来源");
                }
                return false;
            }
            string str23 = " select gs from " + Global.str_ys_yszbdy + " where bm='" + SqlText(xmbm) + "' and type='Y' order by line";
            ArrayList saTemp = new ArrayList();
            Global.FillArrayList1(saTemp, str23);
            string tableName = Global.GetTempTableName() + "_cbxm";
            str23 = " create table " + tableName + " (xmbm varchar(50) primary key (xmbm) )";
            Global.ExecuteSQL(str23);
            int num4 = 0;
            // With no item formula, every code of the source list for this type is taken. For a
            // stype outside 0, 1, 2 and 5, str23 still holds the create statement, so the call
            // below runs that statement a second time.
            if (saTemp.Count <= 0)
            {
                if ((stype[0] != '0') && (stype[0] != '1'))
                {
                    if (stype[0] == '2')
                    {
                        str23 = " insert into " + tableName + " select dm from " + Global.str_t_zc_xm;
                    }
                    else if (stype == "5")
                    {
                        str23 = " insert into " + tableName + " select dm from " + Global.str_t_fpyj;
                    }
                }
                else
                {
                    str23 = " insert into " + tableName + " select dm from " + Global.str_t_sr_xm;
                }
                Global.ExecuteSQL(str23);
            }
            else
            {
                // Each formula line adds codes to the set, either through a /L.../V selection or
                // as a comma list. Text after "!" (full-width or ASCII) is dropped, so it can
                // carry a remark.
                for (; num4 < saTemp.Count; num4++)
                {
                    string str24;
                    string str25;
                    int num5;
                    string[] strArray;
                    string str13 = saTemp[num4].ToString();
                    str13 = str13.Trim();
                    if (str13 == "")
                    {
                        continue;
                    }
                    str13 = str13.Replace("！", "!");
                    if (str13.IndexOf("!") != -1)
                    {
                        str13 = str13.Substring(0, str13.IndexOf("!"));
                    }
                    str13 = str13.Trim();
                    if (str13 == "")
                    {
                        continue;
                    }
                    if (progress != null)
                    {
                        progress.ShowText("    处理:" + str13);
                    }
                    // Lower-case markers are made upper case so GetLV finds them whatever case was
                    // typed.
                    str13 = str13.Replace("/l", "/L");
                    str13 = str13.Replace("/v", "/V");
                    if (str13.IndexOf("/L") != -1)
                    {
                        str24 = "";
                        str25 = "";
                        Global.GetLV(str13, ref str24, ref str25);
                        if (str25 == "")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:公式中缺少 /V");
                            }
                            return false;
                        }
                        if (stype[0] == '2')
                        {
                            str23 = Global.GetSubSql("支出项目", str24, str25, "");
                        }
                        else if ((stype[0] == '0') || (stype[0] == '1'))
                        {
                            str23 = Global.GetSubSql("收入项目", str24, str25, "");
                        }
                        else if (stype == "5")
                        {
                            str23 = Global.GetSubSql("分配依据", str24, str25, "");
                        }
                        // GetSubSql yields "(1=1" when it cannot build a condition for the given
                        // kind. Stopping here keeps the insert below from taking every row.
                        if (str23.Trim() == "(1=1")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:该类型没有被支持,请与我联系");
                            }
                            return false;
                        }
                        if ((stype[0] == '0') || (stype[0] == '1'))
                        {
                            str23 = " insert into " + tableName + " select dm from " + Global.str_t_sr_xm + " where  " + str23;
                        }
                        else if (stype[0] == '2')
                        {
                            str23 = " insert into " + tableName + " select dm from " + Global.str_t_zc_xm + " where  " + str23;
                        }
                        else if (stype == "5")
                        {
                            str23 = " insert into " + tableName + " select dm from " + Global.str_t_fpyj + " where  " + str23;
                        }
                        Global.ExecuteSQL(str23);
                        continue;
                    }
                    strArray = str13.Split(new char[] { ',' });
                    for (num5 = 0; num5 < strArray.GetLength(0); num5++)
                    {
                        str13 = strArray[num5].Trim();
                        if (str13 == "")
                        {
                            continue;
                        }
                        // Deleting before inserting keeps a repeated code from breaking the
                        // primary key on xmbm.
                        str23 = " delete from " + tableName + " where xmbm ='" + SqlText(str13) + "'";
                        Global.ExecuteSQL(str23);
                        str23 = " insert into " + tableName + " values('" + SqlText(str13) + "')";
                        Global.ExecuteSQL(str23);
                    }
                }
            }
            string str3 = Global.GetTempTableName() + "_tbkd";
            bool flag = false;
            for (num4 = 0; num4 < saGJGZ.Count; num4++)
            {
                string str13 = saGJGZ[num4].ToString();
                // If no collection rule names this item, a bare "/X<item>;=" rule is added. The
                // item then still goes through the loop below with no /K, /R or /H part, so it
                // covers all units and staff.
                if (Global.IsRuleFor(str13, xmbm + str17))
                {
                    flag = true;
                }
            }
            if (!flag)
            {
                saGJGZ.Add("/X" + xmbm + str17 + ";=");
            }
            bool resultCleared = false;
            // The rules run in list order. A rule for another item that carries /H first removes
            // the matching codes from this item's set. Results written by a rule then zero the
            // amounts it used, so a later rule cannot count the same amounts again.
            for (num4 = 0; num4 < saGJGZ.Count; num4++)
            {
                ArrayList arrayList;
                string str19;
                DateTime time;
                DateTime time2;
                DateTime time3;
                string str24;
                string str25;
                string str26;
                string str27;
                string str28;
                string str29;
                string str30;
                bool flag2;
                string[] strArray;
                string[] strArray2;
                int num5;
                int num7;
                string str34;
                string str36;
                string str37;
                string str13 = saGJGZ[num4].ToString();
                ArrayList arrayList4 = new ArrayList();
                Global.GetFormulaPart(str13, "/X", ";", arrayList4);
                if (arrayList4.Count != 1)
                {
                    continue;
                }
                string str38 = arrayList4[0].ToString().Trim();
                if (str38.IndexOf("_Z") != -1)
                {
                    str38 = str38.Substring(0, str38.IndexOf("_Z"));
                }
                string str39 = " select sjlx from " + Global.str_ys_yszb + " where bm='" + SqlText(str38) + "'";
                // Only rules whose item has the same data type (sjlx) as the current run are
                // handled.
                if (Global.GetSingValue(str39) != stype)
                {
                    continue;
                }
                // The prefix delete runs only when the rule does not name this item, so a rule
                // never takes codes away from its own item.
                if ((str13.IndexOf("/H") != -1) && (str38 != xmbm))
                {
                    str13 = str13.Substring(str13.IndexOf("/H") + 2);
                    if (str13.IndexOf(";") != -1)
                    {
                        str13 = str13.Substring(0, str13.IndexOf(";"));
                    }
                    str13 = str13.Trim();
                    if (str13 == "")
                    {
                        continue;
                    }
                    strArray = str13.Split(new char[] { ',' });
                    for (num5 = 0; num5 < strArray.GetLength(0); num5++)
                    {
                        str13 = strArray[num5].Trim();
                        if (str13 == "")
                        {
                            continue;
                        }
                        str19 = "";
                        Global.GetHisVT(str13, ref str13, ref str19);
                        if (str13 == "")
                        {
                            continue;
                        }
                        str39 = " delete from " + tableName + " where xmbm like '" + SqlText(str13) + "%' ";
                        Global.ExecuteSQL(str39);
                    }
                }
                // Past this point only rules for this exact item, including its "_Z" suffix, go
                // on. str13 still holds the full rule text here.
                if (arrayList4[0].ToString().Trim() != xmbm + str17)
                {
                    continue;
                }
                str26 = " 1=1 ";
                if (str13.IndexOf("/B") != -1)
                {
                    arrayList = new ArrayList();
                    Global.GetFormulaPart(str13, "/B", ";", arrayList);
                    if (arrayList.Count == 1)
                    {
                        strArray = arrayList[0].ToString().Split(new char[] { ',' });
                        // The leading '' keeps the IN list valid in SQL. /B limits the source rows
                        // to the listed bgly values.
                        str26 = " bgly in (''";
                        for (num5 = 0; num5 < strArray.GetLength(0); num5++)
                        {
                            str26 = str26 + ",'" + SqlText(strArray[num5]) + "'";
                        }
                        str26 = str26 + ")";
                    }
                }
                time = Global.s2t(date);
                time2 = Global.s2t(date);
                // A four-digit date means a whole year: months are walked from the start of that
                // year to its December, for example "2023" runs 202301 through 202312. Any other
                // date gives a single month.
                if (date.Length == 4)
                {
                    time2 = Global.s2t(date + "1231");
                }
                for (time3 = time; time3 <= time2; time3 = time3.AddMonths(1))
                {
                    str36 = time3.ToString("yyyyMM");
                    str27 = " 1=1 ";
                    str28 = "tb" + str2 + str36 + "_hssj_r";
                    str29 = "tb" + str2 + str36 + "_hssj_k";
                    str30 = "tb" + str2 + str36 + "_sr_r";
                    str37 = "tb" + str2 + str36 + "_zc_r";
                    // Months whose _hssj_r table is missing are skipped, even for stype "1", "3"
                    // and "8", which read other tables.
                    if (!Global.IsTableExist(str28))
                    {
                        continue;
                    }
                    flag2 = true;
                    // saTemptableCreated is shared across calls. Only the first month that reaches
                    // this point creates the _tbkd table with SELECT INTO; every later one appends
                    // to it.
                    if (!saTemptableCreated.Contains(str3))
                    {
                        flag2 = false;
                        saTemptableCreated.Add(str3);
                    }
                    if (stype == "0")
                    {
                        if (!flag2)
                        {
                            str23 = " select zrzx,rygh,xmbm,sum(sj) sj into " + str3 + " from " + str28 + " with(nolock) where type='收入' and " + str26 + " and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            str23 = " insert into " + str3 + "  select zrzx,rygh,xmbm,sum(sj) sj from " + str28 + " with(nolock) where type='收入' and " + str26 + " and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(str23);
                        // The _k table has no staff column. Its rows are stored with a two-space
                        // rygh, so unit-level amounts stay apart from amounts per person.
                        str23 = " insert into " + str3 + " select zrzx,'  ',xmbm,sum(sj) from " + str29 + " with(nolock) where type='收入' and " + str26 + "  and " + str27 + " group by zrzx,xmbm";
                        Global.ExecuteSQL(str23);
                    }
                    else if (stype == "2")
                    {
                        if (!flag2)
                        {
                            str23 = " select zrzx,rygh,xmbm,sum(sj) sj into " + str3 + " from " + str28 + " with(nolock) where type='支出' and " + str26 + "  and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            str23 = " insert into " + str3 + " select zrzx,rygh,xmbm,sum(sj) sj from " + str28 + " with(nolock) where type='支出' and " + str26 + "  and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(str23);
                        str23 = " insert into " + str3 + " select zrzx,'  ',xmbm,sum(sj) from " + str29 + " with(nolock) where type='支出' and " + str26 + "  and " + str27 + " group by zrzx,xmbm";
                        Global.ExecuteSQL(str23);
                    }
                    else if (stype == "1")
                    {
                        if (!flag2)
                        {
                            str23 = " select zrzx,rygh,xmbm,sum(sj) sj into " + str3 + " from " + str30 + " with(nolock)  where  " + str26 + "  and " + str27 + "   group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            str23 = "insert into " + str3 + " select zrzx,rygh,xmbm,sum(sj) sj  from " + str30 + " with(nolock)  where  " + str26 + "  and " + str27 + "   group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(str23);
                    }
                    else if (stype == "3")
                    {
                        if (!flag2)
                        {
                            str23 = " select zrzx,rygh,xmbm,sum(sj) sj into " + str3 + " from " + str37 + " with(nolock)  where " + str26 + "  and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            str23 = "insert  into " + str3 + " select zrzx,rygh,xmbm,sum(sj) sj from " + str37 + " with(nolock)  where " + str26 + "  and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(str23);
                    }
                    else if (stype == "5")
                    {
                        if (!flag2)
                        {
                            str23 = " select zrzx,rygh,xmbm,sum(sj) sj into " + str3 + " from " + str28 + " with(nolock) where type like '%分配依据' and " + str26 + "  and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            str23 = " insert into " + str3 + " select zrzx,rygh,xmbm,sum(sj) sj  from " + str28 + " with(nolock) where type like '%分配依据' and " + str26 + "  and " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(str23);
                        str23 = " insert into " + str3 + " select zrzx,'  ',xmbm,sum(sj) from " + str29 + " with(nolock) where type like '%分配依据' and " + str26 + "   and " + str27 + " group by zrzx,xmbm";
                        Global.ExecuteSQL(str23);
                    }
                    else if (stype == "8")
                    {
                        if (!flag2)
                        {
                            str23 = " select zrzx,rygh,xmbm,sum(sl) sj into " + str3 + " from tb" + str2 + str36 + "_fycfs  with(nolock)  where " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            str23 = "insert into " + str3 + "  select zrzx,rygh,xmbm,sum(sl) sj from tb" + str2 + str36 + "_fycfs  with(nolock)  where " + str27 + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(str23);
                    }
                    // Local staff and unit codes are mapped to the costing codes of that month.
                    // Rows without a mapping keep their original code.
                    str23 = "update " + str3 + " set rygh=b.ryjs_cbhs from " + str3 + " a, tb" + str2 + str36 + "_KHRYBMDZ b where a.rygh=b.ryjs_his";
                    Global.ExecuteSQL(str23);
                    str23 = "update " + str3 + " set zrzx=b.zrzx_cbhs from " + str3 + " a, tb" + str2 + str36 + "_KHDYBMDZ b where a.zrzx=b.zrzx_his";
                    Global.ExecuteSQL(str23);
                }
                if (progress != null)
                {
                    progress.ShowText("    分解归集公式:" + str13);
                }
                if (str13.IndexOf("=") == -1)
                {
                    if (progress != null)
                    {
                        progress.ShowText("*****错误:公式中必须有 = ");
                    }
                    return false;
                }
                str13 = str13.ToUpper();
                // The part left of "=" holds the unit (/K) and staff (/R) scope. The part right of
                // "=" may hold /H code prefixes. The text is made upper case first, so the splits
                // and markers match without regard to case.
                string[] strArray3 = str13.Split(new char[] { '=' });
                if (strArray3.GetLength(0) != 2)
                {
                    if (progress != null)
                    {
                        progress.ShowText("*****错误:公式中只能有一个“＝”");
                    }
                    return false;
                }
                string str40 = strArray3[0];
                string str41 = strArray3[1];
                ArrayList strings = new ArrayList();
                Global.GetFormulaPart(str40, "/K", ";", strings);
                // An empty entry stands for "no /K given" and makes the set hold every
                // responsibility unit.
                if (strings.Count <= 0)
                {
                    strings.Add("");
                }
                string str = Global.GetTempTableName() + "_ks";
                str23 = " create table " + str + " ( zrzx varchar(50))";
                Global.ExecuteSQL(str23);
                for (num7 = 0; num7 < strings.Count; num7++)
                {
                    str34 = strings[num7].ToString().Trim();
                    if (str34 == "")
                    {
                        // An empty scope clears the table first, so the set is all units and not a
                        // mix with earlier entries.
                        str23 = " delete from " + str;
                        Global.ExecuteSQL(str23);
                        str23 = " insert into " + str + " select bm from " + Global.str_ys_zrzx;
                        Global.ExecuteSQL(str23);
                        continue;
                    }
                    if (str34.IndexOf("/L") != -1)
                    {
                        str24 = "";
                        str25 = "";
                        Global.GetLV(str34, ref str24, ref str25);
                        if (str25 == "")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:公式中缺少 /V");
                            }
                            return false;
                        }
                        str23 = Global.GetSubSql("责任中心", str24, str25, "");
                        if (str23.Trim() == "(1=1")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:该类型没有被支持,请与我联系");
                            }
                            return false;
                        }
                        str23 = " select bm from " + Global.str_ys_zrzx + " where " + str23;
                        Global.ExecuteSQL(" delete from " + str + " where zrzx in (" + str23 + ") ");
                        Global.ExecuteSQL(" insert into " + str + " " + str23 + " ");
                        continue;
                    }
                    strArray2 = str34.Split(new char[] { ',' });
                    for (num5 = 0; num5 < strArray2.GetLength(0); num5++)
                    {
                        str34 = strArray2[num5].Trim();
                        if (str34 == "")
                        {
                            continue;
                        }
                        str23 = " delete from " + str + " where zrzx ='" + SqlText(str34) + "'";
                        Global.ExecuteSQL(str23);
                        str23 = " insert into " + str + " values('" + SqlText(str34) + "')";
                        Global.ExecuteSQL(str23);
                    }
                }
                // strings is reused here. If GetFormulaPart appends rather than clears, the /K
                // entries are also handled as staff entries.
                Global.GetFormulaPart(str40, "/R", ";", strings);
                if (strings.Count <= 0)
                {
                    strings.Add("");
                }
                string str4 = Global.GetTempTableName() + "_ry";
                str23 = " create table " + str4 + " ( zrzx varchar(50),rygh varchar(50))";
                Global.ExecuteSQL(str23);
                for (num7 = 0; num7 < strings.Count; num7++)
                {
                    str34 = strings[num7].ToString().Trim();
                    if (str34 == "")
                    {
                        str23 = " delete from " + str4;
                        Global.ExecuteSQL(str23);
                        str23 = " insert into " + str4 + " select zrzx,gh from " + Global.str_t_khry;
                        Global.ExecuteSQL(str23);
                        continue;
                    }
                    if (str34.IndexOf("/L") != -1)
                    {
                        str24 = "";
                        str25 = "";
                        Global.GetLV(str34, ref str24, ref str25);
                        if (str25 == "")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:公式中缺少 /V");
                            }
                            return false;
                        }
                        str23 = Global.GetSubSql("责任个人", str24, str25, "");
                        if (str23.Trim() == "(1=1")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:该类型没有被支持,请与我联系");
                            }
                            return false;
                        }
                        Global.ExecuteSQL(" delete from " + str4 + " where zrzx+' '+rygh in (select zrzx+' '+gh from " + Global.str_t_khry + " where " + str23 + " )");
                        Global.ExecuteSQL(" insert into " + str4 + " select zrzx,gh from " + Global.str_t_khry + " where " + str23);
                        continue;
                    }
                    strArray2 = str34.Split(new char[] { ',' });
                    for (num5 = 0; num5 < strArray2.GetLength(0); num5++)
                    {
                        str34 = strArray2[num5].Trim();
                        if (str34 == "")
                        {
                            continue;
                        }
                        str23 = " delete from " + str4 + " where rygh ='" + SqlText(str34) + "'";
                        Global.ExecuteSQL(str23);
                        str23 = " insert into " + str4 + " select zrzx,gh from " + Global.str_t_khry + " where gh='" + SqlText(str34) + "'";
                        Global.ExecuteSQL(str23);
                    }
                }
                // Staff are limited to the chosen units. A two-space row is then added for each
                // unit, so the unit-level amounts from the _k tables match too.
                str23 = " delete from " + str4 + " where zrzx not in (select zrzx from " + str + " )";
                Global.ExecuteSQL(str23);
                str23 = " insert into " + str4 + " select distinct zrzx ,'  ' from " + str4;
                Global.ExecuteSQL(str23);
                string str8 = "";
                str13 = str41;
                if (str13.IndexOf("/H") != -1)
                {
                    str13 = str13.Substring(str13.IndexOf("/H") + 2);
                    if (str13.IndexOf(";") != -1)
                    {
                        str13 = str13.Substring(0, str13.IndexOf(";"));
                    }
                    str13 = str13.Trim();
                    if (str13 != "")
                    {
                        // Starting from "1<>1" lets each /H prefix be added with OR. When /H is
                        // given, it takes the place of the item's code set.
                        str8 = " 1<>1 ";
                        strArray2 = str13.Split(new char[] { ',' });
                        for (num7 = 0; num7 < strArray2.GetLength(0); num7++)
                        {
                            str13 = strArray2[num7].Trim();
                            if (str13 == "")
                            {
                                continue;
                            }
                            str19 = "";
                            Global.GetHisVT(str13, ref str13, ref str19);
                            if (str13 != "")
                            {
                                str8 = str8 + " or ( xmbm like '" + SqlText(str13) + "%' ";
                                str8 = str8 + ") ";
                            }
                        }
                    }
                }
                // Results from earlier items stay in the shared table. Only this item's own
                // earlier rows are removed before it is written again.
                if (!saTemptableCreated.Contains(m_str_tbResult))
                {
                    str23 = " create table " + m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
                    Global.ExecuteSQL(str23);
                    saTemptableCreated.Add(m_str_tbResult);
                }
                else if (!resultCleared)
                {
                    str23 = " delete from " + m_str_tbResult + " where xmbm ='" + SqlText(xmbm + str17) + "'";
                    Global.ExecuteSQL(str23);
                }
                resultCleared = true;
                if (str8 == "")
                {
                    // A "个人" allocation keeps per-person rows. Otherwise only units are kept and
                    // rygh is stored as an empty string, yet the rows are still grouped by rygh.
                    if (m_strFPFS.IndexOf("个人") != -1)
                    {
                        str23 = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + str17) + "',zrzx,rygh,sum(sj) from " + str3 + " where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + str4 + ") and xmbm in ( select xmbm   from " + tableName + ") group by zrzx,rygh ";
                        Global.ExecuteSQL(str23);
                        // The amounts just written are set to zero, so a later rule for this item
                        // or for another item cannot take them a second time.
                        str23 = " update " + str3 + " set sj=0  where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + str4 + ") and xmbm in ( select xmbm   from " + tableName + ")  ";
                        Global.ExecuteSQL(str23);
                    }
                    else
                    {
                        str23 = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + str17) + "',zrzx,'',sum(sj) from " + str3 + " where   zrzx  in (select zrzx  from " + str + ") and xmbm in ( select xmbm   from " + tableName + ") group by zrzx,rygh ";
                        Global.ExecuteSQL(str23);
                        str23 = " update " + str3 + " set sj=0  where   zrzx  in (select zrzx   from " + str + ") and xmbm in ( select xmbm   from " + tableName + ")  ";
                        Global.ExecuteSQL(str23);
                    }
                }
                else if (m_strFPFS.IndexOf("个人") != -1)
                {
                    str23 = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + str17) + "',zrzx,rygh,sum(sj) from " + str3 + " where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + str4 + ") and ( " + str8 + " ) group by zrzx,rygh ";
                    Global.ExecuteSQL(str23);
                    str23 = " update " + str3 + " set sj=0  where  zrzx + ' '+rygh in (select zrzx +' '+rygh from " + str4 + ") and ( " + str8 + " )   ";
                    Global.ExecuteSQL(str23);
                }
                else
                {
                    str23 = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + str17) + "',zrzx,'',sum(sj) from " + str3 + " where   zrzx   in (select zrzx   from " + str + ") and ( " + str8 + " ) group by zrzx,rygh ";
                    Global.ExecuteSQL(str23);
                    str23 = " update " + str3 + " set sj=0  where  zrzx   in (select zrzx   from " + str + ") and ( " + str8 + " )   ";
                    Global.ExecuteSQL(str23);
                }
            }
            return true;
        }
    }
}
