/*
 * Allocates a period's expense and cost figures to individual drug items and writes the per-item
 * cost shares into per-period tables. Income rows are read from an HIS interface table and summed
 * per item and department, and department codes are mapped into costing codes. Each formula string
 * in saKD is then parsed into a department filter and either a purchase-cost rule or an
 * expense-item rule. In the purchase-cost case, unit prices go into the _ypwc_cb table. Otherwise
 * expenses go into the _ypcb_ks table in proportion to each item's share of income. The temporary
 * tables hold state shared across the steps and are created before they are filled.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data.SqlClient;
namespace VELRETRO 
{
	public partial class Global
	{
		/// <summary>
		/// When non-empty, income rows are further restricted to those whose ztxx equals this
		/// value.
		/// </summary>
		public static string m_hiszt="";
		/// <summary>
		/// Names of the tables the costing SQL reads from: allocated auxiliary costs, direct costs,
		/// the department list (bm column), the expense item list (dm column) and the settings
		/// table (mc/sj columns).
		/// </summary>
		public static string str_t_zc_r_fxfz,str_t_zc_R,str_t_zrzx,str_t_zc_xm,str_t_rwxx;

		/// <summary>
		/// 药品成本计算
		/// </summary>
        public static void PrcessYPCB_(FormProgressNew progress, string bgly, string mzzytype, ArrayList saKD, string m_constr_his)
        {
			// Each entry of saKD is processed as an independent formula in turn; a malformed
			// department or expense term ends the whole method, so later formulas are not
			// processed.
			string sql,a,temp2,zrzxfrom;
			string tempzrzx;
			string tempZCXM;
			string tempfield;
			string tempks;
			string hod = "";
			string gslx = "";
			
			// These two work tables are created once and then truncated at the start of each
			// formula pass, so one formula's selection never carries into the next.
			tempzrzx = Global.GetTempTableName()+"_zrzx";
			sql= " create table "+tempzrzx+" ( zrzx varchar(250))";
			Global.ExecuteSQL(sql);

			tempZCXM = Global.GetTempTableName()+"_zcxm";
			sql= " create table "+tempZCXM+" ( zcxm varchar(250))";
			Global.ExecuteSQL(sql);

			string txsrfrom="";
            // Any bgly other than "KD" or "YP" leaves txsrfrom empty, so every income query would
            // have no source table.
            if (bgly == "KD")     //从表格设置获取的
                txsrfrom = m_constr_his + "InsIncomeInterFace_Doc";
            else if (bgly == "YP")
                txsrfrom = m_constr_his + "InsIncomeInterFace_med";
			
			string srstatement;
            // The date range runs from day "01" to day "31" of the period given by the first six
            // characters of m_strDate, compared as strings.
            srstatement = " CountDate between '" + m_strDate.Substring(0, 6) + "01' and  '" + m_strDate.Substring(0, 6) + "31' ";
			// A mzzytype of "2" means no InnerOuterFlag filter; any other value keeps only rows
			// whose flag equals it.
			if (mzzytype!="2")
				srstatement= srstatement+" and InnerOuterFlag='"+mzzytype+"' ";
			srstatement = srstatement+" and MedItemFlag='0' ";
			if (m_hiszt!="")
				srstatement= srstatement+" and ztxx='"+m_hiszt+"' ";
			// Rows whose quantity is within 0.001 of zero or whose unit amount is not positive are
			// left out of every income total.
			srstatement = srstatement+" and  abs(OutQuan)>0.001 and amount/outquan>0 ";

			progress.ShowText("正在处理收入归集[此过程需要几分钟]:  ......\n");

			//药品成本中 作如下变通，ProviceItemCode 表示药品代码
			
			string temp1 = Global.GetTempTableName()+"_total";
			
			// Income and quantity are summed per item code and HIS department.
			sql = 
					" select ItemCode ProviceItemCode,checkdepCode,cast(sum(Amount) as float) Amount,cast(sum(OutQuan) as float) OutQuan into "+temp1
					+" from "+txsrfrom+"  where "+srstatement+" group by ItemCode,checkdepCode";
			Global.ExecuteSQL(sql);
			//将院内收入编码 置换为物价统计编码
			sql = " update "+temp1+" set checkdepCode=b.zrzx_cbhs from "+temp1+" a, tb"+m_strZT+m_strDate.Substring(0,6)
				+"_zrzxbmdz b where a.checkdepCode=b.zrzx_his";
			// Departments with no entry in the _zrzxbmdz mapping table keep their HIS code.
			Global.ExecuteSQL(sql);
			//删除 出库数为0的记录
			sql = "delete from "+temp1+" where abs(OutQuan)<=0.001 ";
			// The 0.001 tolerance is the same one used in the income filter.
			Global.ExecuteSQL(sql);

			// A second grouping is needed because the mapping can send several HIS departments to
			// one costing code. For example, if 101 and 102 both map to A, two rows for the same
			// item become one.
			sql = " select ProviceItemCode,checkdepCode,sum(Amount) Amount,sum(OutQuan) OutQuan into "
				+temp1+"1 from "+temp1+" group by ProviceItemCode,checkdepCode ";
			Global.ExecuteSQL(sql);
			// From here on temp1 names the merged table, so all later income lookups see costing
			// department codes.
			temp1 = temp1+"1";
			
			bool KS;
			string ypcb_xmcb =  "tb"+m_strZT+m_strDate.Substring(0,6)+"_ypcb_yj";
			// Every expense allocation below is written into this per-account-set, per-period
			// table.
			string ypcb_ks =  "tb"+m_strZT+m_strDate.Substring(0,6)+"_ypcb_ks";
            for (int i = 0; i < saKD.Count; i++)
            {
                a = saKD[i].ToString();
                CXMCBFormula XMCB=new CXMCBFormula();
                // A formula marked "(NSR)" still gets costed, but its income rows are not copied
                // into _xmcb_sr.
                if (a.IndexOf("(NSR)") == -1)
                {
                    sql = " insert into tb" + m_strZT + m_strDate.Substring(0, 6) + "_xmcb_sr select ProviceItemCode,'0','"
                        + mzzytype + "',checkdepCode,OutQuan,Amount from " + temp1;
                    Global.ExecuteSQL(sql);
                }

				// XMCB.zrzx and XMCB.formula, which the code below uses, are read only after this
				// call has processed the formula string.
				CheckGS_XMCB(a,ref gslx,XMCB);

				zrzxfrom = XMCB.zrzx; //分解zrzx的方法，同zcxm;
				//zrzx
				sql = " truncate table  "+tempzrzx;
				Global.ExecuteSQL(sql);

				sql = " truncate table "+tempZCXM;
				Global.ExecuteSQL(sql);

				progress.ShowText("正在处理公式: "+a+" ......\n");

				//分解责任中心
				progress.ShowText("1.分解责任中心  ......\n");

				// a is reused here: from this point it holds the department part of the formula,
				// not the whole formula.
				a = ("" + zrzxfrom).Trim();

				// An empty department part selects every department in str_t_zrzx.
				if (a=="" )
				{
					sql = " insert into "+tempzrzx+" select bm from "+str_t_zrzx;
					ExecuteSQL(sql);
				}
				else
				{
					string [] sw;
					// Terms are joined by '&'. Each term has the form [/E]/L<field>/V<value>, and
					// a leading /E turns its condition into "not". Empty terms and terms without
					// /L add nothing.
					sw = a.Split('&');
					sql = " 1=1 ";
					for(int co=0;co<sw.GetLength(0);co++)
					{
						a = sw[co].Trim();
						if (a=="" )
						{
						}
						else
						{						
							if (a.IndexOf("/E") != -1) 
							{
								temp2 = "not";
								a = a.Substring(a.IndexOf("/E")+2);
							}
							else
								temp2 = "";

							if (a.IndexOf("/L") != -1) 
							{
								tempfield = a.Substring(a.IndexOf("/L")+2);
								
								if (a.IndexOf("/V") == -1)
								{
									progress.ShowText("公式定义错误 : "+sw[co]+" 中没有定义 /V ");
									// Returning here abandons this and every remaining formula,
									// and the temporary tables created above stay in place.
									return;
								}

								string tempvaluezrzx = tempfield.Substring(tempfield.IndexOf("/V")+2);
								tempfield =tempfield.Substring(0,tempfield.IndexOf("/V"));

								sql = sql +" and "+GetSubSql("责任中心", tempfield, tempvaluezrzx, temp2);
							}
						}
					}
					// Conditions are ANDed after "1=1", so a part with no usable terms selects all
					// departments.
					sql = " insert into "+tempzrzx+" select bm from "+str_t_zrzx
						+ " where "+sql;
					Global.ExecuteSQL(sql);
				}

				//分解支出项目
				progress.ShowText("2.分解支出项目  ......\n");
				a = XMCB.formula.Trim();
				
				// "/CB" asks for unit purchase cost per drug instead of an expense allocation.
				if (a == "/CB")  //采购药品成本
				{
					//将采购药品单价 入库
					progress.ShowText("3.计算采购成本  ......\n");
					string temptable1 = "tb"+m_strZT+m_strDate.Substring(0,6)+"_ypwc_cb";
					//判断药品成本价是否启用
					string ypcbj_used =GetSingValue(" select sj from tbyyjbxx_zt where zt='"+m_strZT+"' and mc = '药品成本价计算'");
					string xy_cjl  = GetSingValue(" select sj from " + str_t_rwxx + " where mc='西药差价率'").Trim();
					string zcy_cjl = GetSingValue(" select sj from " + str_t_rwxx + " where mc='中成药差价率'").Trim();
					string zcy2_cjl= GetSingValue(" select sj from " + str_t_rwxx + " where mc='中草药差价率'").Trim();

					// A missing markup rate falls back to 30 percent, which gives a divisor of
					// 1.3.
					if (xy_cjl=="") xy_cjl="30";
					if (zcy_cjl=="") zcy_cjl="30";
					if (zcy2_cjl=="") zcy2_cjl="30";

					ArrayList saZCYPPM = new ArrayList();
					// The sub_flag values are sorted. A value's position decides its rate: the
					// first takes the western-drug rate, the second the patent-medicine rate, the
					// third the herbal rate, and any further value divides by 1.
					FillArrayList1(saZCYPPM, " select distinct sub_flag from "+m_constr_his +"his_srxm where flag='0' and sub_flag <>'' order by sub_flag ");
					if (ypcbj_used == "0" || ypcbj_used =="")
					{
						for (int kk = 0; kk < saZCYPPM.Count; kk++) //按项目分别计算
						{
							double tempcjl=1; //差价 
							if (kk==0) tempcjl = 1 + O2D(xy_cjl)/100;
							if (kk==1) tempcjl = 1 + O2D(zcy_cjl)/100;
						    if (kk==2) tempcjl = 1 + O2D(zcy2_cjl) / 100;
							//药品成本=结算购入金额 除以 结算数量
                            sql = " select ItemCode ProviceItemCode,cast(sum(Amount) as float) /cast(1e-9+sum(OutQuan) as float)/"+ tempcjl.ToString()
								+ " price from " + txsrfrom + " where "+srstatement
								+ " and ItemCode in ( select code from "+m_constr_his +"his_srxm where sub_flag='"+saZCYPPM[kk].ToString()+"' and flag='0')"
								+ " group by ItemCode";
							// srlx '0' marks these rows as drug costs; the else branch relies on
							// that marker to find drugs still without a price.
							sql = "insert into "+temptable1+" select  ProviceItemCode,'0',price  from (" + sql + ") as a ";
							Global.ExecuteSQL(sql);
						}
					}
					else
					{
						string tempzcyptemp1, tempzcyptemp2;

						tempzcyptemp1 = GetTempTableName()+"a";
						tempzcyptemp2 = GetTempTableName()+"b";

						//药品成本=药品分配总金额/药品出库数量

						sql = " select ItemCode ProviceItemCode,cast (sum(OutQuan) as float) sl into "
							+ tempzcyptemp1 + " from " + txsrfrom + " where "+srstatement
							+ " group by ItemCode";
						// Sold quantity per item, using the same income filter.
						Global.ExecuteSQL(sql);
						//药品总金额
						string tempytwc_cb = " CountDate between '" + m_strDate.Substring(0, 6) + "01' and  '" + m_strDate.Substring(0, 6) + "31' ";

						if (mzzytype!="2")
							tempytwc_cb = tempytwc_cb+" and InnerOuterFlag='"+mzzytype+"' ";
						
						// Allocated totals come from InsMedCountInterFace, filtered only by date
						// range and inner/outer flag.
						sql = " select medicode ProviceItemCode,cast(sum(ActualAmount) as float) je into "
							+ tempzcyptemp2 + " from "+m_constr_his +"InsMedCountInterFace where "
							+tempytwc_cb+ " group by medicode";
						Global.ExecuteSQL(sql);
						// je becomes the allocated amount per unit sold. Items with no quantity
						// row keep their total, but the insert below skips them.
						sql= " update "+tempzcyptemp2+" set je = je /(1e-9+sl) from "+tempzcyptemp2
							+" a , "+tempzcyptemp1+" b where a.ProviceItemCode=b.ProviceItemCode";
						Global.ExecuteSQL(sql);

						sql = "insert into "+temptable1+" select  ProviceItemCode,'0',je  from " + tempzcyptemp2
							+ " where ProviceItemCode in (select ProviceItemCode from " + tempzcyptemp1 + ")";
						Global.ExecuteSQL(sql);

						// The tables are dropped here because tempzcyptemp1 is created again by
						// the SELECT INTO below, which needs the name to be free.
						Global.ExecuteSQL(" drop table "+tempzcyptemp2);
						Global.ExecuteSQL(" drop table "+tempzcyptemp1);

						//药品无属性重新计算，按普通成本计算
                        sql = " select * into " + tempzcyptemp1 + " from " + txsrfrom + " where " + srstatement
							+ " and ItemCode not in ( select srxm from "+temptable1+" where srlx='0') ";
						Global.ExecuteSQL(sql);

						// Same markup rule as the disabled-setting branch, but applied only to the
						// leftover items.
						for (int kk = 0; kk < saZCYPPM.Count; kk++) //按项目分别计算
						{
							double tempcjl=1; //差价 
							if (kk==0) tempcjl = 1 + O2D(xy_cjl)/100;
							if (kk==1) tempcjl = 1 + O2D(zcy_cjl)/100;
                            if (kk == 2) tempcjl = 1 + O2D(zcy2_cjl) / 100;
							//药品成本=结算购入金额 除以 结算数量
                            sql = " select ItemCode ProviceItemCode,cast(sum(Amount) as float)/cast(1e-9+sum(OutQuan) as float)/"+ tempcjl.ToString()
								+ " price from " + tempzcyptemp1 + " where "
								+ " ItemCode in ( select Code from "+m_constr_his +"his_srxm where sub_flag='"+saZCYPPM[kk].ToString()+"' and flag='0')"
								+ " group by ItemCode";
							sql = "insert into "+temptable1+" select  ProviceItemCode,'0',price  from (" + sql + ") as a ";
							Global.ExecuteSQL(sql);
						}
						Global.ExecuteSQL(" drop table "+tempzcyptemp1);
					}
				}
				else
				{

					//处理end 为 后选之意
					string XMCB_end = "*1";
					// Any text after the first '}' is pasted inside each sum() as a multiplier
					// expression. For example, "{/Z}*0.8" gives sum([SJ]*0.8); with no '}' the
					// default "*1" leaves values unchanged.
					string [] sw1=a.Split('}'); 
					if ( sw1.GetLength(0)>1)
						XMCB_end = sw1[1];
					XMCB_end = XMCB_end.Trim();

					KS=false;
					// This table holds the departments listed after /K, the departments whose
					// expenses are spread.
					string temptable1 = Global.GetTempTableName()+"_kszc";
					string tempzrzx1;
					string [] sw2;

					sql = " create table "+temptable1+" (zrzx varchar(50))";
					Global.ExecuteSQL(sql);
			
					if (a.IndexOf("/K") != -1) 
					{
						
						KS=true;
						//没有后选则 循环取得
						if (a.IndexOf("/Z") != -1) 
						{
							// Everything before /Z is the /K part; a is rebuilt as "{" plus the /Z
							// part so it parses like a standalone expense clause.
							tempks = a.Substring(0,a.IndexOf("/Z"));
							a = "{"+a.Substring(a.IndexOf("/Z")).Trim();
						}
						else
						{
							tempks = a;
							a = "";
						}
						// Trace for "{/K01,02}{/Z}": the /K part is "{/K01,02}{". Dropping the
						// first character and taking the text after /K gives "01,02}{", and the
						// text before '}' is "01,02", which yields departments 01 and 02.
						tempks = tempks.Substring(1);

						tempks = tempks.Substring(tempks.IndexOf("/K")+2);
						tempks = tempks.Split('}')[0];
						sw2 = tempks.Split(',');
						for(int co=0;co<sw2.GetLength(0);co++)
						{
							tempzrzx1 = sw2[co].Trim();
							// Listed entries containing /L are ignored instead of being evaluated
							// as conditions.
							if (tempzrzx1.IndexOf("/L") == -1)
							{
								sql = " insert into "+temptable1+" values('"+tempzrzx1+"')";
								Global.ExecuteSQL(sql);
							}
						}
					}
					//支出项目
					if (a.IndexOf("/Z")==-1 && a.IndexOf("/ZH")==-1 )
					{
						// With no /Z clause, every expense item is used in after-allocation mode.
						sql = " insert into "+tempZCXM+" select dm from "+str_t_zc_xm;
						Global.ExecuteSQL(sql);
						hod="ZH";
					}							
					else
					{
						// For "{/Z}", sw1[0] is "{/Z" and dropping the brace leaves "/Z". XMCB_end
						// is read again from whatever follows this '}'.
						sw1 = a.Split('}');
						if (sw1.GetLength(0)>1)
							XMCB_end = sw1[1];
						a = sw1[0].Substring(1).Trim();

						// "/ZH" also contains "/Z", so the ZH test must come first.
						if (a.IndexOf("/ZH") != -1) 
							hod="ZH";
						else
							hod="Z";

						if (a=="/Z" || a=="/ZH")
						{
							sql = " insert into "+tempZCXM+" select dm from "+str_t_zc_xm;
							Global.ExecuteSQL(sql);
						}
						else
						{
							string [] sw;
							// Same term grammar and ANDing as the department part, applied to
							// columns of the expense item list.
							sw = a.Split('&');
							sql = " 1=1 ";
							for(int co=0;co<sw.GetLength(0);co++)
							{
								a = sw[co].Trim();
								if (a=="" )
								{
								}
								else
								{						
									if (a.IndexOf("/E") != -1) 
									{
										temp2 = "not";
										a = a.Substring(a.IndexOf("/E")+2);
									}
									else
										temp2 = "";

									if (a.IndexOf("/L") != -1) 
									{
										tempfield = a.Substring(a.IndexOf("/L")+2);
										if (a.IndexOf("/V") == -1)
										{
											progress.ShowText("公式定义错误 : "+sw[co]+" 中没有定义 /V ");
											// As with the department terms, this return stops all
											// remaining formulas.
											return;
										}

										string tempvalueZCXM = tempfield.Substring(tempfield.IndexOf("/V")+2);
										tempfield =tempfield.Substring(0,tempfield.IndexOf("/V"));

										sql = sql +" and "+GetSubSql("支出项目", tempfield, tempvalueZCXM, temp2);
									}
								}
							}
							sql = " insert into "+tempZCXM+" select dm from "+str_t_zc_xm
								+ " where "+sql;

							Global.ExecuteSQL(sql);
						}
					}

					//支出处理
					progress.ShowText("3.开始处理支出: "+m_strDate+"  .....\n");

					string tempzc = Global.GetTempTableName()+"_zc";
					// zrzx_from defaults to '' because direct-cost rows have no source department.
					sql = " create table "+tempzc+" (xmbm varchar(50),zrzx_from varchar(50) default '' ,zrzx varchar(50),sj float default 0 )";
					Global.ExecuteSQL(sql);
					
					// After-allocation cost combines two inputs: auxiliary costs received from
					// other departments, and direct spending less the part recorded in fzcb_zc_sj.
					if (hod=="ZH")  //分配后成本
					{
						progress.ShowText("处理分配后支出: "+m_strDate+"  .....\n");
					
						progress.ShowText("正在处理间接成本[需要几分钟] .....\n");	
						if (!KS)
						{
							// Without /K, expenses are taken from the departments picked by the
							// department part; with /K, from the listed departments.
							sql = "insert  into "+tempzc+ 
								"  select [XMBM],  [ZRZX_FROM], [ZRZX], sum([SJ]"+XMCB_end+")  from "+str_t_zc_r_fxfz+" where xmlx ='辅助' and xmbm in (select zcxm from "
								+tempZCXM+") and zrzx in ( select zrzx from "+tempzrzx
								+") group by [XMBM],  [ZRZX_FROM], [ZRZX]";
						}
						else
						{
							sql = "insert  into "+tempzc+ 
								"  select [XMBM],  [ZRZX_FROM], [ZRZX], sum([SJ]"+XMCB_end+")  from "+str_t_zc_r_fxfz+" where xmlx ='辅助' and xmbm in (select zcxm from "
								+tempZCXM+") and zrzx in ( select zrzx from "+temptable1
								+") group by [XMBM],  [ZRZX_FROM], [ZRZX]";
						}

						Global.ExecuteSQL(sql);

						progress.ShowText("正在处理直接成本 .....\n");
						if (!KS)
						{
							// Subtracting fzcb_zc_sj keeps direct cost from being counted twice
							// alongside the auxiliary rows above.
							sql = "insert  into "+tempzc+ 
								" ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum((SJ-fzcb_zc_sj)"+XMCB_end+")  from "+str_t_zc_R+" where xmlx ='支出' and xmbm in (select zcxm from "
								+tempZCXM+") and zrzx in ( select zrzx from "+tempzrzx
								+") group by [XMBM],   [ZRZX]";
						}
						else
						{
							sql = "insert  into "+tempzc+ 
								" ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum((SJ-fzcb_zc_sj)"+XMCB_end+")  from "+str_t_zc_R+" where xmlx ='支出' and xmbm in (select zcxm from "
								+tempZCXM+") and zrzx in ( select zrzx from "+temptable1
								+") group by [XMBM],   [ZRZX]";
						}

						Global.ExecuteSQL(sql);
					}

					// Before-allocation mode takes raw direct SJ only, with no auxiliary rows.
					if (hod=="Z") //分配前直接支出
					{
						//取直接支出 产生 所有未分配成本 和 空白收入
						progress.ShowText("处理分配前直接支出: "+m_strDate+"  .....\n");

						if (!KS)
						{
							sql = "insert  into "+tempzc+ 
								" ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum( SJ "+XMCB_end+")  from "+str_t_zc_R+" where xmlx ='支出' and xmbm in (select zcxm from "
								+tempZCXM+") and zrzx in ( select zrzx from "+tempzrzx
								+") group by [XMBM],   [ZRZX]";
						}
						else
						{
							sql = "insert  into "+tempzc+ 
								" ([XMBM],  [ZRZX],sj)  select [XMBM], [ZRZX], sum( SJ "+XMCB_end+")  from "+str_t_zc_R+" where xmlx ='支出' and xmbm in (select zcxm from "
								+tempZCXM+") and zrzx in ( select zrzx from "+temptable1
								+") group by [XMBM],   [ZRZX]";
						}
						Global.ExecuteSQL(sql);
					}

					//计算院级成本
					if (!KS)
					{
						progress.ShowText("正在处理全院级分摊....");	
						//计算院级分摊,先计算出院级分摊的总成本。

						string tempyjsr = Global.GetTempTableName()+"_yjsr";

						// Income per item across the selected departments; its sum decides whether
						// anything can be spread.
						sql = " select ProviceItemCode,sum(Amount) Amount,sum(OutQuan) OutQuan into "+tempyjsr
							+ " from "+temp1+" where checkdepcode in (select zrzx from "+tempzrzx+") group by ProviceItemCode";
						Global.ExecuteSQL(sql);

						sql = " select sum(Amount) from "+tempyjsr;
						double total = GetSingValueDouble(sql);
						if (total <=0 ) 
						{
							// With no positive income the formula writes nothing to ypcb_ks and
							// the loop moves on to the next formula.
							continue;
						}
						
						//sum支出
						string tempsum = Global.GetTempTableName()+"_zc_yj";

						sql = " select xmbm,zrzx_from,sum(sj) sj into "+tempsum+" from "+tempzc+" group by xmbm,zrzx_from";
						Global.ExecuteSQL(sql);

                        progress.ShowText("正在处理科室级分摊....");
                        //分配科室成本
                        string tempsrzrzxtotal = GetTempTableName() + "_srzrzxtotal";
                        // Income per department is the divisor for that department's own spread.
                        sql = " select checkdepCode,sum(Amount) amounttotal into " + tempsrzrzxtotal + " from " + temp1 + " group by checkdepCode";
                        ExecuteSQL(sql);

                        ArrayList saTEMP1 = new ArrayList();

                        sql = " select zrzx from " + tempzrzx + " order by zrzx";
                        FillArrayList1(saTEMP1, sql);

                        for (int co = 0; co < saTEMP1.Count; co++)
                        {
                            zrzxfrom = saTEMP1[co].ToString();
                            progress.ShowText("正在处理科室:" + zrzxfrom + "....");
                            sql = "select amounttotal from " + tempsrzrzxtotal + " where checkdepCode='" + zrzxfrom + "'";
                            // total is reused here as the department's own income, so each
                            // department splits its costs only over its own items.
                            total = GetSingValueDouble(sql);
                            if (total <= 0)
                            {
                                continue;
                            }
                            // Every income row of the department is paired with every cost row of
                            // it, and each item gets Amount*sj/total. For example, department
                            // income 1000, item amount 250 and cost 400 give 100.
                            sql = " insert into " + ypcb_ks + " select ProviceItemCode,zrzx_from,'" + zrzxfrom + "' ,xmbm,Amount*sj/" + total.ToString() + " sj  from " +
                            "(select * from " + temp1 + " where checkdepCode='" + zrzxfrom + "') as  a," +
                             "(select * from  " + tempzc + " where zrzx='" + zrzxfrom + "') as  b ";
                            ExecuteSQL(sql);
                        }
                    }
                    else
                    {
						
						//计算科室级分摊,先计算出科级分摊的总成本。
						progress.ShowText("正在处理全院级分摊....");
						string tempyjsr = Global.GetTempTableName()+"_yjsr";
						// With /K the divisor is the income of all departments chosen by the
						// department part, not of each listed department.
						sql = " select ProviceItemCode,sum(Amount) Amount,sum(OutQuan) OutQuan into "+tempyjsr
							+ " from "+temp1+" where checkdepcode in (select zrzx from "+tempzrzx+") group by ProviceItemCode";
						Global.ExecuteSQL(sql);
						sql = " select sum(Amount) from "+tempyjsr;
						double total = GetSingValueDouble(sql);
						if (total <=0 ) 
						{
							continue;
						}

						//sum支出
					
						string tempsum = Global.GetTempTableName()+"_zc_yj";
						sql = " select xmbm,zrzx_from,sum(sj) sj into "+tempsum+" from "+tempzc
							+ " where zrzx in (select zrzx from "+temptable1+") group by xmbm,zrzx_from";
						Global.ExecuteSQL(sql);
						
						progress.ShowText("正在处理科室级分摊....");
						//分配科室成本
						ArrayList saTEMP1 = new ArrayList();
						// Each listed department's costs are spread over items by their share of
						// that combined income.
						sql = " select zrzx from "+temptable1+" order by zrzx";
						FillArrayList1(saTEMP1,sql);
						for (int co=0;co<saTEMP1.Count;co++)
						{
							zrzxfrom = saTEMP1[co].ToString();

							progress.ShowText("正在处理科室:"+zrzxfrom+"....");
						
							// Trace: combined income 2000, item amount 500 and listed department
							// cost 800 give 500*800/2000 = 200 for that item.
							sql = " insert into "+ypcb_ks+" select ProviceItemCode,zrzx_from,'"+zrzxfrom+"' "
								+ ",xmbm,Amount*sj/"+total.ToString()+" sj  from  "+
								"(select * from "+temp1+" where checkdepcode in (select zrzx from "+tempzrzx+")) as  a,(select * from  "+tempzc+" where zrzx='"+zrzxfrom+"') as  b ";
							ExecuteSQL(sql);
						}

                    }//处理支出end
                }//处理流程end
			}
        }// PrcessYPCB_进程处理结束
    }
}
