/*
 * Builds SQL SUBSTRING conditions that test one attribute segment of a structured object code. It
 * also registers linked servers and returns table-name prefixes for the HIS and voucher-transfer
 * databases. GetSubString reads the per-category length rules for the account set, then walks the
 * segments of the chosen object type in a fixed order. It adds each segment's width to a running
 * 1-based start until it reaches the requested attribute. The two connection helpers link the
 * local server and a remote server in both directions, then return a "[server].database.owner."
 * prefix. All table names come from the shared Global.m_strZT and, for the attribute table,
 * Global.m_strDate, so both must be set before any call.
 */
using System;
using System.Data;
using System.Security.Cryptography;

namespace VELRETRO
{
	/// <summary>
	/// 公共类
	/// </summary>
	public partial class Global
	{
		/// <summary>
		/// 获取对象编码子串
		/// </summary>
		/// <param name="strLX">对象类型，目前收入项目、支出项目和责任中心</param>
		/// <param name="strSX">对象属性，目前核算分类、统计分类、业务分类、管理分类、医学分类、控制性态、成本分类、会计分类、行政分类、医学分类、分配方式、资本化属性、变动性态</param>
		/// <param name="strSXZ">属性值，对于有名称属性返回的是名称，否则返回的是编码</param>
		public static string GetSubString(string strLX, string strSX, string strSXZ)
		{
			// A new connection is opened on every call. Each normal return path closes it, so any
			// new early return must close it too.
			System.Data.OleDb.OleDbConnection dbConnection = ConnectDB();
			System.Data.OleDb.OleDbCommand dbCommand = dbConnection.CreateCommand();
			System.Data.OleDb.OleDbDataAdapter dbAdapter = new System.Data.OleDb.OleDbDataAdapter();
			dbAdapter.SelectCommand = dbCommand;
			System.Data.DataSet dsObj = new System.Data.DataSet();
			System.Data.DataTable dtObj = null;
			// The attribute-definition table depends on both the account set and the period. The
			// encoding-rule table on the next line depends only on the account set.
			string strTbYSKM = "tb" + Global.m_strZT + Global.m_strDate + "_SXDY";
			string strTbGZ    = "tb" + Global.m_strZT + "_CSFLBMGZ";
			dbCommand.CommandText = "SELECT * FROM " + strTbGZ;
			dbAdapter.Fill(dsObj, "tbBMGZ");
			dtObj = dsObj.Tables["tbBMGZ"];
			// Keying the rule table on DXLB lets Rows.Find look up a category row by its name. If
			// a category such as 统计分类 has no row, Find yields null and the indexer after it
			// throws. A ZMCD or SZCD value that is not an integer makes Int32.Parse throw.
			System.Data.DataColumn[] nColumns = new System.Data.DataColumn[1];
			nColumns[0] = dtObj.Columns["DXLB"];
			dtObj.PrimaryKey = nColumns;
			string strReturn = null;
			// Positions follow SQL SUBSTRING, which counts from 1. nSecondStart always points at
			// the first character of the segment being examined.
			int nSecondStart = 1;
			int nSecondLen = 0;
			// Each case lists that object type's segments in the order they sit in the code. If
			// strSX names an attribute that the chosen case does not list, strReturn stays null
			// and is returned with no message.
			switch(strLX)
			{
				case "收入项目":
				{
					// Each 核算分类 row defined for income items owns one character of the code. The
					// row count therefore sets the width of the first region.
					dbCommand.CommandText = "SELECT * FROM " + strTbYSKM + " WHERE DXLX = '收入项目' AND SXLX = '核算分类'";
					dbAdapter.Fill(dsObj, "tbHSFL");
					if(strSX == "核算分类")
					{
						// The matching row's position in the result set becomes its character
						// position. With rows A, B, C and strSXZ equal to B's MC, the result is
						// SUBSTRING(NBBM, 2, 1) = '<strSXZ>'. If several rows share that MC, the
						// last one wins, because later matches overwrite strReturn.
						foreach(DataRow dr in dsObj.Tables["tbHSFL"].Rows)
						{
							if(dr["MC"].ToString() == strSXZ)
								strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", 1) = '" + QuoteSqlText(strSXZ) + "'";
							nSecondStart++;
						}
						
						// A classification name with no matching row is reported to the user, and
						// the call ends with null after closing the connection.
						if(strReturn == null)
						{
							System.Windows.Forms.MessageBox.Show("在收入项目中不存在" + strSXZ + "属性");
							dbConnection.Close();
							return null;
						}
					}
					else
					{
						// When a different attribute is requested, the whole 核算分类 region is
						// skipped. With 3 rows, the next segment starts at 1 + 3 = 4.
						nSecondStart += dsObj.Tables["tbHSFL"].Rows.Count;
					}
					dsObj.Tables.Remove("tbHSFL");
					// A segment's width is its rule row's ZMCD plus its SZCD. For example, ZMCD 1
					// and SZCD 2 give a 3-character 统计分类 segment. Starting at 4, it covers
					// positions 4 to 6, and 业务分类 then starts at 7.
					nSecondLen = Int32.Parse(dtObj.Rows.Find("统计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("统计分类")["SZCD"].ToString());
					if(strSX == "统计分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					// The start must advance after every segment, even when it is not the
					// requested one. Otherwise each later attribute would be read from the wrong
					// offset.
					nSecondStart += nSecondLen;

					nSecondLen = Int32.Parse(dtObj.Rows.Find("业务分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("业务分类")["SZCD"].ToString());
					if(strSX == "业务分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;

					nSecondLen = Int32.Parse(dtObj.Rows.Find("管理分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("管理分类")["SZCD"].ToString());
					if(strSX == "管理分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;

					nSecondLen = Int32.Parse(dtObj.Rows.Find("医学分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("医学分类")["SZCD"].ToString());
					if(strSX == "医学分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;

					nSecondLen = Int32.Parse(dtObj.Rows.Find("控制性态")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("控制性态")["SZCD"].ToString());
					if(strSX == "控制性态")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					// 控制性态 is the last income segment, so the start is not advanced past it.
					break;
				}
				case "支出项目":
				{
					nSecondStart = 1;
					dbCommand.CommandText = "SELECT * FROM " + strTbYSKM + " WHERE DXLX = '支出项目' AND SXLX = '核算分类'";
					dbAdapter.Fill(dsObj, "tbHSFL");
					if(strSX == "核算分类")
					{
						foreach(DataRow dr in dsObj.Tables["tbHSFL"].Rows)
						{
							if(dr["MC"].ToString() == strSXZ)
								strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", 1) = '" + QuoteSqlText(strSXZ) + "'";
							nSecondStart++;
						}
						
						if(strReturn == null)
						{
							System.Windows.Forms.MessageBox.Show("在收入项目中不存在" + strSXZ + "属性");
							dbConnection.Close();
							return null;
						}
					}
					else
					{
						nSecondStart += dsObj.Tables["tbHSFL"].Rows.Count;
					}
					dsObj.Tables.Remove("tbHSFL");
					nSecondLen = Int32.Parse(dtObj.Rows.Find("统计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("统计分类")["SZCD"].ToString());
					if(strSX == "统计分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					// Expense codes carry a fixed one-character 分配方式 segment right after 统计分类, and
					// it has no rule row. The unconditional increment that follows skips it for
					// every later segment.
					if(strSX == "分配方式")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", 1) = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart++;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("资本化属性")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("资本化属性")["SZCD"].ToString());
					if(strSX == "资本化属性")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("控制性态")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("控制性态")["SZCD"].ToString());
					if(strSX == "控制性态")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("变动性态")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("变动性态")["SZCD"].ToString());
					if(strSX == "变动性态")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					break;
				}
				case "责任中心":
				{
					// Responsibility-centre codes have no per-row region. All four segments come
					// from the rule table, starting at position 1.
					nSecondStart = 1;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("成本分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("成本分类")["SZCD"].ToString());
					if(strSX == "成本分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("会计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("会计分类")["SZCD"].ToString());
					if(strSX == "会计分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("行政分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("行政分类")["SZCD"].ToString());
					if(strSX == "行政分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("医学分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("医学分类")["SZCD"].ToString());
					if(strSX == "医学分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					break;
				}
				// Staff-role codes use six rule-table segments in this order. 职业分类, 人事分类 and 技术职级
				// also need rule rows, or the lookup throws even when another attribute is asked
				// for.
				case "员工角色":
				{
					nSecondStart = 1;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("成本分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("成本分类")["SZCD"].ToString());
					if(strSX == "成本分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("会计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("会计分类")["SZCD"].ToString());
					if(strSX == "会计分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("职业分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("职业分类")["SZCD"].ToString());
					if(strSX == "职业分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("行政分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("行政分类")["SZCD"].ToString());
					if(strSX == "行政分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("人事分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("人事分类")["SZCD"].ToString());
					if(strSX == "人事分类")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("技术职级")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("技术职级")["SZCD"].ToString());
					if(strSX == "技术职级")
						strReturn = "SUBSTRING(NBBM, " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					break;
				}
				// An unknown object type shows a message and falls through to return null.
				default:
				{
					System.Windows.Forms.MessageBox.Show("没有" + strLX + "这个对象类型");
					break;
				}
			}
			dbConnection.Close();
			return strReturn;
		}

		/// <summary>
		/// 获取对象编码子串
		/// </summary>
		/// <param name="strLX">对象类型，目前收入项目、支出项目和责任中心</param>
		/// <param name="strSX">对象属性，目前核算分类、统计分类、业务分类、管理分类、医学分类、控制性态、成本分类、会计分类、行政分类、医学分类、分配方式、资本化属性、变动性态</param>
		/// <param name="strSXZ">属性值，对于有名称属性返回的是名称，否则返回的是编码</param>
		/// <param name="strItem">编码名</param>
		public static string GetSubString(string strLX, string strSX, string strSXZ, string strItem)
		{
			// Performs the same segment walk as the overload above. The only difference is that
			// the tested column expression comes from strItem, which is placed verbatim where NBBM
			// stood. strSXZ is still passed through QuoteSqlText.
			System.Data.OleDb.OleDbConnection dbConnection = ConnectDB();
			System.Data.OleDb.OleDbCommand dbCommand = dbConnection.CreateCommand();
			System.Data.OleDb.OleDbDataAdapter dbAdapter = new System.Data.OleDb.OleDbDataAdapter();
			dbAdapter.SelectCommand = dbCommand;
			System.Data.DataSet dsObj = new System.Data.DataSet();
			System.Data.DataTable dtObj = null;
			string strTbYSKM = "tb" + Global.m_strZT + Global.m_strDate + "_SXDY";
			string strTbGZ    = "tb" + Global.m_strZT + "_CSFLBMGZ";
			dbCommand.CommandText = "SELECT * FROM " + strTbGZ;
			dbAdapter.Fill(dsObj, "tbBMGZ");
			dtObj = dsObj.Tables["tbBMGZ"];
			System.Data.DataColumn[] nColumns = new System.Data.DataColumn[1];
			nColumns[0] = dtObj.Columns["DXLB"];
			dtObj.PrimaryKey = nColumns;
			string strReturn = null;
			int nSecondStart = 1;
			int nSecondLen = 0;
			switch(strLX)
			{
				case "收入项目":
				{
					dbCommand.CommandText = "SELECT * FROM " + strTbYSKM + " WHERE DXLX = '收入项目' AND SXLX = '核算分类'";
					dbAdapter.Fill(dsObj, "tbHSFL");
					if(strSX == "核算分类")
					{
						foreach(DataRow dr in dsObj.Tables["tbHSFL"].Rows)
						{
							if(dr["MC"].ToString() == strSXZ)
								strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", 1) = '" + QuoteSqlText(strSXZ) + "'";
							nSecondStart++;
						}
						
						if(strReturn == null)
						{
							System.Windows.Forms.MessageBox.Show("在收入项目中不存在" + strSXZ + "属性");
							dbConnection.Close();
							return null;
						}
					}
					else
					{
						nSecondStart += dsObj.Tables["tbHSFL"].Rows.Count;
					}
					dsObj.Tables.Remove("tbHSFL");
					nSecondLen = Int32.Parse(dtObj.Rows.Find("统计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("统计分类")["SZCD"].ToString());
					if(strSX == "统计分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					
					nSecondLen = Int32.Parse(dtObj.Rows.Find("业务分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("业务分类")["SZCD"].ToString());
					if(strSX == "业务分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					
					nSecondLen = Int32.Parse(dtObj.Rows.Find("管理分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("管理分类")["SZCD"].ToString());
					if(strSX == "管理分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					
					nSecondLen = Int32.Parse(dtObj.Rows.Find("医学分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("医学分类")["SZCD"].ToString());
					if(strSX == "医学分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					
					nSecondLen = Int32.Parse(dtObj.Rows.Find("控制性态")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("控制性态")["SZCD"].ToString());
					if(strSX == "控制性态")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					break;
				}
				case "支出项目":
				{
					nSecondStart = 1;
					dbCommand.CommandText = "SELECT * FROM " + strTbYSKM + " WHERE DXLX = '支出项目' AND SXLX = '核算分类'";
					dbAdapter.Fill(dsObj, "tbHSFL");
					if(strSX == "核算分类")
					{
						foreach(DataRow dr in dsObj.Tables["tbHSFL"].Rows)
						{
							if(dr["MC"].ToString() == strSXZ)
								strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", 1) = '" + QuoteSqlText(strSXZ) + "'";
							nSecondStart++;
						}
						
						if(strReturn == null)
						{
							System.Windows.Forms.MessageBox.Show("在收入项目中不存在" + strSXZ + "属性");
							dbConnection.Close();
							return null;
						}
					}
					else
					{
						nSecondStart += dsObj.Tables["tbHSFL"].Rows.Count;
					}
					dsObj.Tables.Remove("tbHSFL");
					nSecondLen = Int32.Parse(dtObj.Rows.Find("统计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("统计分类")["SZCD"].ToString());
					if(strSX == "统计分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					// This offset must stay in step with the first overload, because both describe
					// the same code layout.
					if(strSX == "分配方式")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", 1) = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart++;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("资本化属性")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("资本化属性")["SZCD"].ToString());
					if(strSX == "资本化属性")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + "," + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("控制性态")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("控制性态")["SZCD"].ToString());
					if(strSX == "控制性态")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + "," + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("变动性态")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("变动性态")["SZCD"].ToString());
					if(strSX == "变动性态")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + "," + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					break;
				}
				case "责任中心":
				{
					nSecondStart = 1;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("成本分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("成本分类")["SZCD"].ToString());
					if(strSX == "成本分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("会计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("会计分类")["SZCD"].ToString());
					if(strSX == "会计分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("行政分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("行政分类")["SZCD"].ToString());
					if(strSX == "行政分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("医学分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("医学分类")["SZCD"].ToString());
					if(strSX == "医学分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					break;
				}
				case "员工角色":
				{
					nSecondStart = 1;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("成本分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("成本分类")["SZCD"].ToString());
					if(strSX == "成本分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("会计分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("会计分类")["SZCD"].ToString());
					if(strSX == "会计分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("职业分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("职业分类")["SZCD"].ToString());
					if(strSX == "职业分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("行政分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("行政分类")["SZCD"].ToString());
					if(strSX == "行政分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("人事分类")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("人事分类")["SZCD"].ToString());
					if(strSX == "人事分类")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					nSecondStart += nSecondLen;
					nSecondLen = Int32.Parse(dtObj.Rows.Find("技术职级")["ZMCD"].ToString()) + Int32.Parse(dtObj.Rows.Find("技术职级")["SZCD"].ToString());
					if(strSX == "技术职级")
						strReturn = "SUBSTRING(" + strItem + ", " + nSecondStart + ", " + nSecondLen + ") = '" + QuoteSqlText(strSXZ) + "'";
					break;
				}
				default:
				{
					System.Windows.Forms.MessageBox.Show("没有" + strLX + "这个对象类型");
					break;
				}
			}
			dbConnection.Close();
			return strReturn;
		}



		/// <summary>
		/// 取his的数据库连接 如果本地没有his的连接　则使用账套设置里的连接
		/// </summary>
		/// <returns>取his的数据库连接路径</returns>
		public static  string GetHISConnstr() 
		{
			// The local connection is where the HIS server is registered as a linked server.
			System.Data.OleDb.OleDbConnection dbConnection = ConnectDB(); 
			System.Data.OleDb.OleDbConnection dbhisConnection;

			// The HIS connection string comes from GetHisConnStrFromReg. If ConnectDB cannot open
			// it and yields null, nothing is registered and an empty string is returned.
			string hisconnstr =GetHisConnStrFromReg();
	 
			dbhisConnection = ConnectDB(hisconnstr);
 
			if (dbhisConnection == null)
				return string.Empty;

			//在本地数据库建立他 
			ExecuteSQL_noerr(" sp_addlinkedserver '"+QuoteSqlText(GetConnStrElement("his","ser"))+"'", dbConnection);//链接his服务器
			// sp_addlinkedsrvlogin with 'false' and a null local login maps every local login to
			// the given remote user and password. Queries sent through the link then reach HIS
			// under that one account.
			ExecuteSQL_noerr(" sp_addlinkedsrvlogin  '"+QuoteSqlText(GetConnStrElement("his","ser"))+"'," + "'false',null,'" + QuoteSqlText(GetConnStrElement("his","user")) + @"'," + @"'" + QuoteSqlText(GetConnStrElement("his","pwd")) + @"'", dbConnection);//登陆his服务器

			// The same pair of procedures runs on the HIS server, so it can reach the local server
			// in the other direction. The server names and logins here come from
			// GetConnStrElement, not from hisconnstr.
			ExecuteSQL_noerr(" sp_addlinkedserver '"+QuoteSqlText(GetConnStrElement("local","ser"))+"'", dbhisConnection);//his服务器里建立登陆本地服务器
			ExecuteSQL_noerr(" sp_addlinkedsrvlogin  '"+QuoteSqlText(GetConnStrElement("local","ser"))+"'," + "'false',null,'" + QuoteSqlText(GetConnStrElement("local","user")) + @"'," + @"'" + QuoteSqlText(GetConnStrElement("local","pwd")) + @"'", dbhisConnection);//his服务器里登陆本地服务器
			// Only the HIS connection is closed here.
			dbhisConnection.Close();

			//以下分别解析his数据库连接的服务器。数据库　拼出全路径连接名，并设定表的所有用户
			//在账套数据库的对象资源管理树　下的表访问是 图标[服务器名].数据库 展开列表是用户

			//后台数据库服务器 且window身份验证的时候返回的IP是"."
			string SConnStr = GetConnStrElement_(hisconnstr,"ser"); 
			// A server of "." yields just the database name. Any other server is wrapped in
			// brackets so that a name containing dots or hyphens stays one identifier. Example:
			// server SRV1 and database HISDB give "[SRV1].HISDB".
			if (SConnStr == ".")
				SConnStr = GetConnStrElement_(hisconnstr,"db");
			else
				SConnStr ="["+ SConnStr+"]"+"."+GetConnStrElement_(hisconnstr,"db"); 

			//数据库的用户　root 用户时关键字 root
			string userName;
			// The owner is root only when the HIS login is exactly "root". Every other login gets
			// dbo.
			if (GetConnStrElement_(hisconnstr,"user") == "root")
				userName = "root."; 
			else
				userName = "dbo."; 

			// The result ends in a dot, e.g. "[SRV1].HISDB.dbo.", so callers append a table name
			// to form a four-part name.
			SConnStr = SConnStr +"."+ userName;
			return SConnStr;
		}
 
		#region GetCWConnstr －－取账套的数据库连接 
		/// <summary>
		/// GetCWConnstr －－取账套的数据库连接 返回数据库的服务器，数据库，用户全路径
		/// </summary>
		/// <returns>数据库的服务器，数据库，用户全路径</returns>
		public static  string GetCWConnstr() 
		{
			//　账套数据库信息＋密码 
			string zt_server =Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + m_strZT + "' and  mc ='凭证转账服务器'");
			// Each setting is read from tbyyjbxx_zt by its mc key for the current account set. An
			// empty server or "." is replaced by this machine's name, so the linked server is
			// registered under a host name.
			if (zt_server =="" || zt_server ==".")
				zt_server =System.Windows.Forms.SystemInformation.ComputerName;

			string zt_db =Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + m_strZT + "' and  mc ='凭证转账数据库'");
			// The database and user fall back to fixed values when their settings are empty. The
			// password and the 凭证转账账套 value have no fallback.
			if (zt_db =="" )
				zt_db ="GALVITIA";
			string zt_user =Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + m_strZT + "' and  mc ='凭证转账用户'");
			if (zt_user =="" )
				zt_user ="sa";
			string zt_pwd =Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + m_strZT + "' and  mc ='凭证转账密码'");
			string zt_zt = Global.GetSingValue(" select sj from tbyyjbxx_zt where zt='" + m_strZT + "' and  mc ='凭证转账账套'");
   
			//然后本地数据库 建立它
			string zt_connstr="";
			// The SQLOLEDB connection string is built from the four settings exactly as they were
			// read.
			zt_connstr ="Provider=SQLOLEDB.1" + ";" + "Data Source=" 
				+ zt_server + ";" + "Initial Catalog=" + zt_db + ";" + "User ID=" + zt_user + ";" +@"Password=" + 
				"" + zt_pwd +"" +  @"";

			System.Data.OleDb.OleDbConnection dbztConnection; 
			dbztConnection = ConnectDB(zt_connstr);
			// If the voucher-transfer database cannot be opened, nothing is registered and an
			// empty string is returned.
			if (dbztConnection == null)
				return string.Empty;

			System.Data.OleDb.OleDbConnection dbConnection; 
			dbConnection = ConnectDB();
			//在本地数据库建立他 
			ExecuteSQL_noerr(" sp_addlinkedserver '"+QuoteSqlText(zt_server)+"'", dbConnection);//链接账套服务器
			// Links the transfer server to the local server and maps all local logins to the
			// configured transfer user and password.
			ExecuteSQL_noerr(" sp_addlinkedsrvlogin  '"+zt_server+"'," + "'false',null,'" + zt_user + @"'," 
				+ @"'" + QuoteSqlText(zt_pwd) +  @"'", dbConnection);//登陆账套服务器
  
			// The reverse link lets the transfer server reach the local server with the local
			// credentials from GetConnStrElement.
			ExecuteSQL_noerr(" sp_addlinkedserver '"+QuoteSqlText(GetConnStrElement("local","ser"))+"'", dbztConnection);//账套数据库服务器里建立登陆本地服务器
			ExecuteSQL_noerr(" sp_addlinkedsrvlogin  '"+GetConnStrElement("local","ser")+"'," + "'false',null,'" + GetConnStrElement("local","user") + @"'," 
				+ @"'" + QuoteSqlText(GetConnStrElement("local","pwd")) +  @"'", dbztConnection);//账套数据库服务器里登陆本地服务器
			// Only the transfer-database connection is closed here.
			dbztConnection.Close();
			//以下分别解析账套数据库连接的服务器。数据库　拼出全路径连接名，并设定表的所有用户
			//在账套数据库的对象资源管理树　下的表访问是 图标[服务器名].数据库 展开列表是用户

			string server =zt_server; 
			// Builds the same "[server].database.owner." shape as GetHISConnstr. For example,
			// server SRV2, database CWDB and user u1 give "[SRV2].CWDB.dbo.".
			if (server =="."  )
				server = zt_db;
			else
				server ="["+ server +"]"+"."+zt_db; 
   
			//数据库的用户　root 用户时关键字 root
			string userName;
			// The owner is root only for a login named exactly "root". Every other login gets dbo.
			if (zt_user == "root")
				userName = "root."; 
			else
				userName = "dbo."; 
			
			return server+"."+userName;
		}
		#endregion
	}
}
