/*
 * Sums monthly source amounts for one item code into a shared result table, split by
 * responsibility center and, in the personal mode, by staff member. CBXM first resolves the data
 * source prefix and fills a temporary code table from the item's formula lines or from a whole
 * source list. It then walks the rule list: rules of other items with the same stype take codes
 * away through /H, and each rule for this item selects centers (/K), staff (/R) and codes (/H or
 * the code table). Amounts taken by a rule are zeroed in the month-loaded table, so later rules
 * cannot count them again. SqlText escapes each value that is spliced into the SQL text.
 */
namespace VELRETRO
{
    using System;
    using System.Collections;

    public partial class ClassYSCacu
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' SQL literal: O'Neil
        /// becomes O''Neil. A null value stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns false after showing a message on the first setup or formula error, and true once
        /// all rules are applied. progress may be null, and every message is then skipped. saGJGZ
        /// may gain a default rule, so the caller's list is changed. date is either a single period
        /// or a four-character year.
        /// </summary>
        private static bool CBXM(string xmbm, string stype, FormProgressNew progress, ArrayList saGJGZ, string m_strFPFS, string date)
        {
            string strZF = "";
            // A "_Z" suffix marks a variant of the item. The suffix is kept in strZF so results
            // are stored under the full code, while the lookups below use the base code.
            if (xmbm.IndexOf("_Z") != -1)
            {
                strZF = "_Z";
                xmbm = xmbm.Substring(0, xmbm.IndexOf("_Z"));
            }
            // tb is the data source prefix. Each monthly source table is named "tb" + tb + yyyyMM
            // + a suffix, so without tb no month can be read.
            string tb = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt = '" + SqlText(Global.m_strZT) + "' and  mc = '预算经营数据来源'");
            if (tb == "")
            {
                if (progress != null)
                {
                    progress.ShowText("#########错误: 没有设置预算经营数据来源");
                }
                return false;
            }
            // Formula lines of the base code, in line order. Each line adds codes to tb_cbxm.
            string sql = " select gs from " + Global.str_ys_yszbdy + " where bm='" + SqlText(xmbm) + "' and type='Y' order by line";
            ArrayList saLine = new ArrayList();
            Global.FillArrayList1(saLine, sql);
            // The primary key on xmbm keeps each code only once. The explicit inserts below delete
            // a code before they add it again for this reason.
            string tb_cbxm = Global.GetTempTableName() + "_cbxm";
            sql = " create table " + tb_cbxm + " (xmbm varchar(50) primary key (xmbm) )";
            Global.ExecuteSQL(sql);
            int i = 0;
            // With no item formula, every code of the source list for this type is taken. For a
            // stype outside 0, 1, 2 and 5, sql still holds the create statement, so the call
            // below runs that statement a second time.
            if (saLine.Count <= 0)
            {
                // stype '0' or '1' takes the whole str_t_sr_xm list, '2' takes str_t_zc_xm, and
                // exactly "5" takes str_t_fpyj.
                if ((stype[0] != '0') && (stype[0] != '1'))
                {
                    if (stype[0] == '2')
                    {
                        sql = " insert into " + tb_cbxm + " select dm from " + Global.str_t_zc_xm;
                    }
                    else if (stype == "5")
                    {
                        sql = " insert into " + tb_cbxm + " select dm from " + Global.str_t_fpyj;
                    }
                }
                else
                {
                    sql = " insert into " + tb_cbxm + " select dm from " + Global.str_t_sr_xm;
                }
                Global.ExecuteSQL(sql);
            }
            else
            {
                for (; i < saLine.Count; i++)
                {
                    string lv;
                    string vt;
                    int j;
                    string[] saTmp;
                    string s = saLine[i].ToString();
                    s = s.Trim();
                    if (s == "")
                    {
                        continue;
                    }
                    // A full-width exclamation mark is treated like '!', and all text after it is
                    // dropped. For example, "5101,5102 ! note" leaves "5101,5102".
                    s = s.Replace("！", "!");
                    if (s.IndexOf("!") != -1)
                    {
                        s = s.Substring(0, s.IndexOf("!"));
                    }
                    s = s.Trim();
                    if (s == "")
                    {
                        continue;
                    }
                    if (progress != null)
                    {
                        progress.ShowText("    处理:" + s);
                    }
                    // Lowercase switches are raised to upper case so that the /L and /V checks
                    // below also match them.
                    s = s.Replace("/l", "/L");
                    s = s.Replace("/v", "/V");
                    if (s.IndexOf("/L") != -1)
                    {
                        lv = "";
                        vt = "";
                        // GetLV splits a /L line into the two parts that GetSubSql needs. A line
                        // without a /V part stops the whole call.
                        Global.GetLV(s, ref lv, ref vt);
                        if (vt == "")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:公式中缺少 /V");
                            }
                            return false;
                        }
                        if (stype[0] == '2')
                        {
                            sql = Global.GetSubSql("支出项目", lv, vt, "");
                        }
                        else if ((stype[0] == '0') || (stype[0] == '1'))
                        {
                            sql = Global.GetSubSql("收入项目", lv, vt, "");
                        }
                        else if (stype == "5")
                        {
                            sql = Global.GetSubSql("分配依据", lv, vt, "");
                        }
                        // A result of "(1=1" means GetSubSql built no condition for this category,
                        // so the formula line cannot be used.
                        if (sql.Trim() == "(1=1")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:该类型没有被支持,请与我联系");
                            }
                            return false;
                        }
                        if ((stype[0] == '0') || (stype[0] == '1'))
                        {
                            sql = " insert into " + tb_cbxm + " select dm from " + Global.str_t_sr_xm + " where  " + sql;
                        }
                        else if (stype[0] == '2')
                        {
                            sql = " insert into " + tb_cbxm + " select dm from " + Global.str_t_zc_xm + " where  " + sql;
                        }
                        else if (stype == "5")
                        {
                            sql = " insert into " + tb_cbxm + " select dm from " + Global.str_t_fpyj + " where  " + sql;
                        }
                        Global.ExecuteSQL(sql);
                        continue;
                    }
                    // A plain line is a comma list of codes. "A, ,A" yields one row for A, because
                    // blanks are skipped and each code is deleted before it is inserted.
                    saTmp = s.Split(new char[] { ',' });
                    for (j = 0; j < saTmp.GetLength(0); j++)
                    {
                        s = saTmp[j].Trim();
                        if (s == "")
                        {
                            continue;
                        }
                        sql = " delete from " + tb_cbxm + " where xmbm ='" + SqlText(s) + "'";
                        Global.ExecuteSQL(sql);
                        sql = " insert into " + tb_cbxm + " values('" + SqlText(s) + "')";
                        Global.ExecuteSQL(sql);
                    }
                }
            }
            // This table holds the month-loaded amounts. It is created by the first month that is
            // loaded and is found again through saTemptableCreated.
            string tb_tbkd = Global.GetTempTableName() + "_tbkd";
            bool ruleFound = false;
            // Checks whether any rule applies to the full code. If none does, a default rule
            // "/X<code>;=" is added. Its empty sides select all centers, all staff and the codes
            // in tb_cbxm.
            for (i = 0; i < saGJGZ.Count; i++)
            {
                string s = saGJGZ[i].ToString();
                if (Global.IsRuleFor(s, xmbm + strZF))
                {
                    ruleFound = true;
                }
            }
            if (!ruleFound)
            {
                saGJGZ.Add("/X" + xmbm + strZF + ";=");
            }
            bool resultCleared = false;
            for (i = 0; i < saGJGZ.Count; i++)
            {
                ArrayList saBGLY;
                string hisType;
                DateTime d1;
                DateTime d2;
                DateTime t;
                string lv;
                string vt;
                string strBGLY;
                string strZB;
                string tb_hssj_r;
                string tb_hssj_k;
                string tb_sr_r;
                bool tbkdExists;
                string[] ss;
                string[] saTmp;
                int j;
                int k;
                string s1;
                string yf;
                string tb_zc_r;
                string s = saGJGZ[i].ToString();
                ArrayList saBM = new ArrayList();
                // The /X part names the item that the rule belongs to. Rules with no /X part or
                // with several are skipped.
                Global.GetFormulaPart(s, "/X", ";", saBM);
                if (saBM.Count != 1)
                {
                    continue;
                }
                string bm = saBM[0].ToString().Trim();
                if (bm.IndexOf("_Z") != -1)
                {
                    bm = bm.Substring(0, bm.IndexOf("_Z"));
                }
                // Only rules whose item has the same sjlx as stype are used. This holds both for
                // taking codes away and for computing.
                string ruleSql = " select sjlx from " + Global.str_ys_yszb + " where bm='" + SqlText(bm) + "'";
                if (Global.GetSingValue(ruleSql) != stype)
                {
                    continue;
                }
                // A rule of another item with a /H list claims those code prefixes, so they are
                // removed from this item's code set. For example, a /H entry of 51 removes 5101
                // and 5102.
                if ((s.IndexOf("/H") != -1) && (bm != xmbm))
                {
                    s = s.Substring(s.IndexOf("/H") + 2);
                    if (s.IndexOf(";") != -1)
                    {
                        s = s.Substring(0, s.IndexOf(";"));
                    }
                    s = s.Trim();
                    if (s == "")
                    {
                        continue;
                    }
                    ss = s.Split(new char[] { ',' });
                    for (j = 0; j < ss.GetLength(0); j++)
                    {
                        s = ss[j].Trim();
                        if (s == "")
                        {
                            continue;
                        }
                        hisType = "";
                        // GetHisVT strips the entry down to a code and a history type. Only the
                        // code is used here.
                        Global.GetHisVT(s, ref s, ref hisType);
                        if (s == "")
                        {
                            continue;
                        }
                        ruleSql = " delete from " + tb_cbxm + " where xmbm like '" + SqlText(s) + "%' ";
                        Global.ExecuteSQL(ruleSql);
                    }
                }
                // Past this point only rules for this exact item, including its "_Z" suffix, go
                // on. s still holds the full rule text here.
                if (saBM[0].ToString().Trim() != xmbm + strZF)
                {
                    continue;
                }
                // Without a /B part, no condition is placed on bgly.
                strBGLY = " 1=1 ";
                if (s.IndexOf("/B") != -1)
                {
                    saBGLY = new ArrayList();
                    Global.GetFormulaPart(s, "/B", ";", saBGLY);
                    if (saBGLY.Count == 1)
                    {
                        ss = saBGLY[0].ToString().Split(new char[] { ',' });
                        // The list starts with '' so it is never empty. "/BX,Y" gives " bgly in
                        // ('','X','Y')".
                        strBGLY = " bgly in (''";
                        for (j = 0; j < ss.GetLength(0); j++)
                        {
                            strBGLY = strBGLY + ",'" + SqlText(ss[j]) + "'";
                        }
                        strBGLY = strBGLY + ")";
                    }
                }
                d1 = Global.s2t(date);
                d2 = Global.s2t(date);
                // For a four-character year, d2 is moved to the end of that year, so the loop
                // covers each month from d1 to December. For any other date only that one month is
                // read.
                if (date.Length == 4)
                {
                    d2 = Global.s2t(date + "1231");
                }
                // The source months are loaded once per call, by the first rule of this item, so
                // later rules draw only on the amounts that earlier rules left.
                bool tbkdLoaded = saTemptableCreated.Contains(tb_tbkd);
                for (t = d1; t <= d2 && !tbkdLoaded; t = t.AddMonths(1))
                {
                    yf = t.ToString("yyyyMM");
                    strZB = " 1=1 ";
                    tb_hssj_r = "tb" + tb + yf + "_hssj_r";
                    tb_hssj_k = "tb" + tb + yf + "_hssj_k";
                    tb_sr_r = "tb" + tb + yf + "_sr_r";
                    tb_zc_r = "tb" + tb + yf + "_zc_r";
                    // Months without an _hssj_r table are skipped, even for stype values that read
                    // other tables.
                    if (!Global.IsTableExist(tb_hssj_r))
                    {
                        continue;
                    }
                    tbkdExists = true;
                    // Only the first month that reaches this point creates the _tbkd table with
                    // SELECT INTO; every later one appends to it.
                    if (!saTemptableCreated.Contains(tb_tbkd))
                    {
                        tbkdExists = false;
                        saTemptableCreated.Add(tb_tbkd);
                    }
                    // stype "0", "2" and "5" read both the staff table (_r) and the center table
                    // (_k) with a type filter. Rows from _k carry a rygh of two spaces, because _k
                    // has no staff column.
                    if (stype == "0")
                    {
                        if (!tbkdExists)
                        {
                            sql = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_hssj_r + " with(nolock) where type='收入' and " + strBGLY + " and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            sql = " insert into " + tb_tbkd + "  select zrzx,rygh,xmbm,sum(sj) sj from " + tb_hssj_r + " with(nolock) where type='收入' and " + strBGLY + " and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(sql);
                        // Center-level rows from _k. The two-space rygh is matched later by the
                        // center rows that are added to tb_ry.
                        sql = " insert into " + tb_tbkd + " select zrzx,'  ',xmbm,sum(sj) from " + tb_hssj_k + " with(nolock) where type='收入' and " + strBGLY + "  and " + strZB + " group by zrzx,xmbm";
                        Global.ExecuteSQL(sql);
                    }
                    else if (stype == "2")
                    {
                        if (!tbkdExists)
                        {
                            sql = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_hssj_r + " with(nolock) where type='支出' and " + strBGLY + "  and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            sql = " insert into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj from " + tb_hssj_r + " with(nolock) where type='支出' and " + strBGLY + "  and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(sql);
                        sql = " insert into " + tb_tbkd + " select zrzx,'  ',xmbm,sum(sj) from " + tb_hssj_k + " with(nolock) where type='支出' and " + strBGLY + "  and " + strZB + " group by zrzx,xmbm";
                        Global.ExecuteSQL(sql);
                    }
                    else if (stype == "1")
                    {
                        if (!tbkdExists)
                        {
                            sql = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_sr_r + " with(nolock)  where  " + strBGLY + "  and " + strZB + "   group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            sql = "insert into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj  from " + tb_sr_r + " with(nolock)  where  " + strBGLY + "  and " + strZB + "   group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(sql);
                    }
                    else if (stype == "3")
                    {
                        if (!tbkdExists)
                        {
                            sql = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_zc_r + " with(nolock)  where " + strBGLY + "  and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            sql = "insert  into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj from " + tb_zc_r + " with(nolock)  where " + strBGLY + "  and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(sql);
                    }
                    else if (stype == "5")
                    {
                        if (!tbkdExists)
                        {
                            sql = " select zrzx,rygh,xmbm,sum(sj) sj into " + tb_tbkd + " from " + tb_hssj_r + " with(nolock) where type like '%分配依据' and " + strBGLY + "  and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            sql = " insert into " + tb_tbkd + " select zrzx,rygh,xmbm,sum(sj) sj  from " + tb_hssj_r + " with(nolock) where type like '%分配依据' and " + strBGLY + "  and " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(sql);
                        sql = " insert into " + tb_tbkd + " select zrzx,'  ',xmbm,sum(sj) from " + tb_hssj_k + " with(nolock) where type like '%分配依据' and " + strBGLY + "   and " + strZB + " group by zrzx,xmbm";
                        Global.ExecuteSQL(sql);
                    }
                    else if (stype == "8")
                    {
                        if (!tbkdExists)
                        {
                            sql = " select zrzx,rygh,xmbm,sum(sl) sj into " + tb_tbkd + " from tb" + tb + yf + "_fycfs  with(nolock)  where " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        else
                        {
                            sql = "insert into " + tb_tbkd + "  select zrzx,rygh,xmbm,sum(sl) sj from tb" + tb + yf + "_fycfs  with(nolock)  where " + strZB + " group by zrzx,rygh,xmbm";
                        }
                        Global.ExecuteSQL(sql);
                    }
                    // Staff and center codes are mapped through this month's mapping tables. The
                    // update covers all rows of tb_tbkd, including rows of earlier months.
                    sql = "update " + tb_tbkd + " set rygh=b.ryjs_cbhs from " + tb_tbkd + " a, tb" + tb + yf + "_KHRYBMDZ b where a.rygh=b.ryjs_his";
                    Global.ExecuteSQL(sql);
                    sql = "update " + tb_tbkd + " set zrzx=b.zrzx_cbhs from " + tb_tbkd + " a, tb" + tb + yf + "_KHDYBMDZ b where a.zrzx=b.zrzx_his";
                    Global.ExecuteSQL(sql);
                }
                if (progress != null)
                {
                    progress.ShowText("    分解归集公式:" + s);
                }
                if (s.IndexOf("=") == -1)
                {
                    if (progress != null)
                    {
                        progress.ShowText("*****错误:公式中必须有 = ");
                    }
                    return false;
                }
                // The rule text is uppercased before it is split. "A=B=C" gives three parts and
                // stops the call.
                s = s.ToUpper();
                string[] sides = s.Split(new char[] { '=' });
                if (sides.GetLength(0) != 2)
                {
                    if (progress != null)
                    {
                        progress.ShowText("*****错误:公式中只能有一个“＝”");
                    }
                    return false;
                }
                string sleft = sides[0];
                string sright = sides[1];
                ArrayList saLeft = new ArrayList();
                // /K entries pick centers for tb_ks. With no /K part, one empty entry is added,
                // and that entry selects every center.
                Global.GetFormulaPart(sleft, "/K", ";", saLeft);
                if (saLeft.Count <= 0)
                {
                    saLeft.Add("");
                }
                string tb_ks = Global.GetTempTableName() + "_ks";
                sql = " create table " + tb_ks + " ( zrzx varchar(50))";
                Global.ExecuteSQL(sql);
                for (k = 0; k < saLeft.Count; k++)
                {
                    s1 = saLeft[k].ToString().Trim();
                    if (s1 == "")
                    {
                        // An empty entry resets tb_ks to the full center list.
                        sql = " delete from " + tb_ks;
                        Global.ExecuteSQL(sql);
                        sql = " insert into " + tb_ks + " select bm from " + Global.str_ys_zrzx;
                        Global.ExecuteSQL(sql);
                        continue;
                    }
                    if (s1.IndexOf("/L") != -1)
                    {
                        lv = "";
                        vt = "";
                        Global.GetLV(s1, ref lv, ref vt);
                        if (vt == "")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:公式中缺少 /V");
                            }
                            return false;
                        }
                        sql = Global.GetSubSql("责任中心", lv, vt, "");
                        if (sql.Trim() == "(1=1")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:该类型没有被支持,请与我联系");
                            }
                            return false;
                        }
                        sql = " select bm from " + Global.str_ys_zrzx + " where " + sql;
                        // Centers that are already listed are deleted before the insert, so each
                        // center appears only once.
                        Global.ExecuteSQL(" delete from " + tb_ks + " where zrzx in (" + sql + ") ");
                        Global.ExecuteSQL(" insert into " + tb_ks + " " + sql + " ");
                        continue;
                    }
                    saTmp = s1.Split(new char[] { ',' });
                    for (j = 0; j < saTmp.GetLength(0); j++)
                    {
                        s1 = saTmp[j].Trim();
                        if (s1 == "")
                        {
                            continue;
                        }
                        sql = " delete from " + tb_ks + " where zrzx ='" + SqlText(s1) + "'";
                        Global.ExecuteSQL(sql);
                        sql = " insert into " + tb_ks + " values('" + SqlText(s1) + "')";
                        Global.ExecuteSQL(sql);
                    }
                }
                // saLeft is reused here. If GetFormulaPart appends rather than clears, the /K
                // entries are also handled as staff entries.
                Global.GetFormulaPart(sleft, "/R", ";", saLeft);
                if (saLeft.Count <= 0)
                {
                    saLeft.Add("");
                }
                string tb_ry = Global.GetTempTableName() + "_ry";
                // tb_ry holds center and staff pairs. The selection below is filtered by tb_ks.
                sql = " create table " + tb_ry + " ( zrzx varchar(50),rygh varchar(50))";
                Global.ExecuteSQL(sql);
                for (k = 0; k < saLeft.Count; k++)
                {
                    s1 = saLeft[k].ToString().Trim();
                    if (s1 == "")
                    {
                        // An empty entry resets tb_ry to all staff in str_t_khry, each with their
                        // center.
                        sql = " delete from " + tb_ry;
                        Global.ExecuteSQL(sql);
                        sql = " insert into " + tb_ry + " select zrzx,gh from " + Global.str_t_khry;
                        Global.ExecuteSQL(sql);
                        continue;
                    }
                    if (s1.IndexOf("/L") != -1)
                    {
                        lv = "";
                        vt = "";
                        Global.GetLV(s1, ref lv, ref vt);
                        if (vt == "")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:公式中缺少 /V");
                            }
                            return false;
                        }
                        sql = Global.GetSubSql("责任个人", lv, vt, "");
                        if (sql.Trim() == "(1=1")
                        {
                            if (progress != null)
                            {
                                progress.ShowText("*****错误:该类型没有被支持,请与我联系");
                            }
                            return false;
                        }
                        // Pairs are compared as zrzx + ' ' + rygh, so one staff code can appear
                        // under more than one center.
                        Global.ExecuteSQL(" delete from " + tb_ry + " where zrzx+' '+rygh in (select zrzx+' '+gh from " + Global.str_t_khry + " where " + sql + " )");
                        Global.ExecuteSQL(" insert into " + tb_ry + " select zrzx,gh from " + Global.str_t_khry + " where " + sql);
                        continue;
                    }
                    saTmp = s1.Split(new char[] { ',' });
                    for (j = 0; j < saTmp.GetLength(0); j++)
                    {
                        s1 = saTmp[j].Trim();
                        if (s1 == "")
                        {
                            continue;
                        }
                        // A staff code is deleted under every center, and then every str_t_khry
                        // row with that gh is added back.
                        sql = " delete from " + tb_ry + " where rygh ='" + SqlText(s1) + "'";
                        Global.ExecuteSQL(sql);
                        sql = " insert into " + tb_ry + " select zrzx,gh from " + Global.str_t_khry + " where gh='" + SqlText(s1) + "'";
                        Global.ExecuteSQL(sql);
                    }
                }
                // Staff outside the chosen centers are dropped.
                sql = " delete from " + tb_ry + " where zrzx not in (select zrzx from " + tb_ks + " )";
                Global.ExecuteSQL(sql);
                // One row with a two-space rygh is added for each remaining center, so
                // center-level amounts from _k match the pair filter in the personal mode.
                sql = " insert into " + tb_ry + " select distinct zrzx ,'  ' from " + tb_ry;
                Global.ExecuteSQL(sql);
                string strExceptXMBM = "";
                s = sright;
                // A /H part on the right side replaces tb_cbxm as the code filter for this rule.
                if (s.IndexOf("/H") != -1)
                {
                    s = s.Substring(s.IndexOf("/H") + 2);
                    if (s.IndexOf(";") != -1)
                    {
                        s = s.Substring(0, s.IndexOf(";"));
                    }
                    s = s.Trim();
                    if (s != "")
                    {
                        // Starting with " 1<>1 " lets each code be added with "or". "/H5101,5102"
                        // yields " 1<>1  or ( xmbm like '5101%' ) or ( xmbm like '5102%' ) ". If
                        // every entry is blank, the condition matches nothing.
                        strExceptXMBM = " 1<>1 ";
                        saTmp = s.Split(new char[] { ',' });
                        for (k = 0; k < saTmp.GetLength(0); k++)
                        {
                            s = saTmp[k].Trim();
                            if (s == "")
                            {
                                continue;
                            }
                            hisType = "";
                            Global.GetHisVT(s, ref s, ref hisType);
                            if (s != "")
                            {
                                strExceptXMBM = strExceptXMBM + " or ( xmbm like '" + SqlText(s) + "%' ";
                                strExceptXMBM = strExceptXMBM + ") ";
                            }
                        }
                    }
                }
                // The result table is created on first use and registered in the shared list.
                // Otherwise this item's old rows are deleted once per call, before the first rule
                // writes to it, so later rules add to those rows.
                if (!saTemptableCreated.Contains(m_str_tbResult))
                {
                    sql = " create table " + m_str_tbResult + " ( xmbm varchar(50),zrzx varchar(50),rygh varchar(50),sj float ) ";
                    Global.ExecuteSQL(sql);
                    saTemptableCreated.Add(m_str_tbResult);
                }
                else if (!resultCleared)
                {
                    sql = " delete from " + m_str_tbResult + " where xmbm ='" + SqlText(xmbm + strZF) + "'";
                    Global.ExecuteSQL(sql);
                }
                resultCleared = true;
                if (strExceptXMBM == "")
                {
                    // If m_strFPFS contains "个人", results keep the staff code and are filtered by
                    // the pairs in tb_ry. Otherwise they are filtered by the centers in tb_ks and
                    // stored with an empty rygh.
                    if (m_strFPFS.IndexOf("个人") != -1)
                    {
                        sql = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + strZF) + "',zrzx,rygh,sum(sj) from " + tb_tbkd + " where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry + ") and xmbm in ( select xmbm   from " + tb_cbxm + ") group by zrzx,rygh ";
                        Global.ExecuteSQL(sql);
                        // The amounts just written are set to zero in tb_tbkd, so a later rule of
                        // this item cannot take them again.
                        sql = " update " + tb_tbkd + " set sj=0  where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry + ") and xmbm in ( select xmbm   from " + tb_cbxm + ")  ";
                        Global.ExecuteSQL(sql);
                    }
                    else
                    {
                        sql = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + strZF) + "',zrzx,'',sum(sj) from " + tb_tbkd + " where   zrzx  in (select zrzx  from " + tb_ks + ") and xmbm in ( select xmbm   from " + tb_cbxm + ") group by zrzx,rygh ";
                        Global.ExecuteSQL(sql);
                        sql = " update " + tb_tbkd + " set sj=0  where   zrzx  in (select zrzx   from " + tb_ks + ") and xmbm in ( select xmbm   from " + tb_cbxm + ")  ";
                        Global.ExecuteSQL(sql);
                    }
                }
                else if (m_strFPFS.IndexOf("个人") != -1)
                {
                    sql = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + strZF) + "',zrzx,rygh,sum(sj) from " + tb_tbkd + " where   zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry + ") and ( " + strExceptXMBM + " ) group by zrzx,rygh ";
                    Global.ExecuteSQL(sql);
                    sql = " update " + tb_tbkd + " set sj=0  where  zrzx + ' '+rygh in (select zrzx +' '+rygh from " + tb_ry + ") and ( " + strExceptXMBM + " )   ";
                    Global.ExecuteSQL(sql);
                }
                else
                {
                    sql = " insert into " + m_str_tbResult + " select '" + SqlText(xmbm + strZF) + "',zrzx,'',sum(sj) from " + tb_tbkd + " where   zrzx   in (select zrzx   from " + tb_ks + ") and ( " + strExceptXMBM + " ) group by zrzx,rygh ";
                    Global.ExecuteSQL(sql);
                    sql = " update " + tb_tbkd + " set sj=0  where  zrzx   in (select zrzx   from " + tb_ks + ") and ( " + strExceptXMBM + " )   ";
                    Global.ExecuteSQL(sql);
                }
            }
            // Reached after every rule has run. m_str_tbResult now holds this item's rows under
            // the full code.
            return true;
        }
    }
}
