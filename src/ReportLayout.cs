/*
 * Moves report layouts between the database and an OWC spreadsheet. Load picks a layout version,
 * writes its frame bytes to an .htm file and fills the print-attribute list. Construct reads that
 * list to find the header depth and which columns hold keys or items, then writes grouped sums
 * from a result table below the header. Each method opens its own connection from Global.ConnectDB
 * and closes it when done. Put is the single cell writer, and a column number of 0 means the
 * layout lacks that attribute, so the value is dropped.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using Microsoft.Office.Interop.Owc11;

namespace VELRETRO
{
	/// <summary>
	/// 报表表样：考核（ClassKHCacu）、预算（ClassYSCacu）、医院报表（ClassYYBB）共用的读取表样和组织报表
	/// </summary>
	public static class ReportLayout
	{
		/// <summary>
		/// 读取报表 bh：在版本表 tables 中取不晚于 dateCur 的最新版本（没有时取最早的以后版本），
		/// 把它的表样（frame，表格导出的文件）存为 path+bh+".htm"，打印属性（dybh,dysx,hlfx,bm,mc）读进 bgdysx。
		/// 返回表样文件；没有版本或表样时返回 ""
		/// </summary>
		public static string Load(string tables, string bgdysxTable, string dateCur, string bh, string path, string type, ArrayList bgdysx)
		{
			bgdysx.Clear();
			OleDbConnection conn = Global.ConnectDB();
			try
			{
				// The attributes are read first, so bgdysx is filled even when no version or frame
				// is found and "" is returned.
				OleDbCommand cmd = new OleDbCommand("select dybh,dysx,hlfx,bm,mc from " + bgdysxTable + " where no=? and type=? order by dybh", conn);
				cmd.Parameters.AddWithValue("no", bh);
				cmd.Parameters.AddWithValue("type", type);
				OleDbDataReader reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					BGDYSX dysx = new BGDYSX();
					dysx.DYBH = Global.GetRecorderString(reader, 0);
					dysx.DYSX = Global.GetRecorderString(reader, 1);
					dysx.HLFX = Global.GetRecorderString(reader, 2);
					dysx.BM = Global.GetRecorderString(reader, 3);
					dysx.MC = Global.GetRecorderString(reader, 4);
					bgdysx.Add(dysx);
				}
				reader.Close();

				cmd = new OleDbCommand("select version from " + tables + " where no=? and type=? and version<=? order by version desc", conn);
				cmd.Parameters.AddWithValue("no", bh);
				cmd.Parameters.AddWithValue("type", type);
				cmd.Parameters.AddWithValue("version", dateCur ?? "");
				// Ordered newest first, ExecuteScalar yields the latest version not after dateCur,
				// or null when there is none.
				object version = cmd.ExecuteScalar();
				if (version == null)
				{
					// The same three parameters are reused, so this falls back to the earliest
					// version later than dateCur.
					cmd.CommandText = "select version from " + tables + " where no=? and type=? and version>? order by version asc";
					version = cmd.ExecuteScalar();
				}
				if (version == null) return "";

				cmd = new OleDbCommand("select frame from " + tables + " where no=? and type=? and version=?", conn);
				cmd.Parameters.AddWithValue("no", bh);
				cmd.Parameters.AddWithValue("type", type);
				cmd.Parameters.AddWithValue("version", version);
				// A NULL or non-binary frame becomes null through the as cast, and the method
				// returns "".
				byte[] frame = cmd.ExecuteScalar() as byte[];
				if (frame == null) return "";
				string file = path + bh + ".htm";
				// Any file of that name already in path is overwritten.
				File.WriteAllBytes(file, frame);
				return file;
			}
			finally
			{
				conn.Close();
			}
		}

		/// <summary>
		/// 把结果表 tbResult（xmbm,zrzx,rygh,sj，账簿式另有 tdatetime,zy）排进表格（SaveDB_K/SaveDB_R 的反向）：
		/// 表头最后一行之下，每个责任中心（按个人时每个责任中心和人员，账簿式再按日期和摘要）一行，
		/// 纵向属性定位的列填责任中心代码/名称、人员代码/姓名、日期、摘要，横向属性为项目或依据的列填该项目的合计。
		/// 名称取排表引擎自己的责任中心表 zrzxTable、人员表 ryTable；zrzx 不空时只排这个责任中心
		/// </summary>
		public static void Construct(string tbResult, Worksheet sheet, ArrayList bgdysx, bool byPerson, bool ledger, string zrzxTable, string ryTable, string zrzx)
		{
			long headRow = 0, colZrzx = 0, colZrzxMc = 0, colRy = 0, colRyMc = 0, colDate = 0, colZy = 0;
			Hashtable itemCols = new Hashtable();
			foreach (BGDYSX sx in bgdysx)
			{
				// DYBH is "column-row". For example, "3-2" gives column 3 and raises headRow to at
				// least 3, so the first data row is 4, because row is incremented before writing.
				// Entries without a dash are skipped.
				int j = sx.DYBH.IndexOf("-");
				if (j == -1) continue;
				int col = Convert.ToInt32(sx.DYBH.Substring(0, j));
				headRow = Math.Max(headRow, Convert.ToInt32(sx.DYBH.Substring(j + 1)) + 1);
				// Any attribute not running down a column maps its code BM to the column when its
				// description names an item or basis; a later duplicate BM overwrites the earlier
				// one.
				if (sx.HLFX != "列")
				{
					if (sx.DYSX.IndexOf("项目") != -1 || sx.DYSX.IndexOf("依据") != -1) itemCols[sx.BM] = col;
				}
				else if (sx.DYSX == "责任中心代码") colZrzx = col;
				else if (sx.DYSX == "责任中心名称") colZrzxMc = col;
				else if (sx.DYSX == "人员代码") colRy = col;
				else if (sx.DYSX == "人员姓名" || sx.DYSX == "人员名称") colRyMc = col;
				else if (sx.DYSX.IndexOf("日期") != -1) colDate = col;
				else if (sx.DYSX.IndexOf("摘要") != -1) colZy = col;
			}
			// Grouping by person is only kept when the layout has a column for the person code or
			// name.
			byPerson = byPerson && (colRy != 0 || colRyMc != 0);

			Hashtable zrzxNames = new Hashtable();
			Hashtable ryNames = new Hashtable();
			Global.FillHashTable(zrzxNames, " select bm, mc from " + zrzxTable);
			Global.FillHashTable(ryNames, " select gh, xm from " + ryTable);

			// With byPerson and ledger both set, keys is "zrzx,rygh,tdatetime,zy" and n is 4, so
			// the item code is read at ordinal 4 and the sum at 5.
			string keys = "zrzx" + (byPerson ? ",rygh" : "") + (ledger ? ",tdatetime,zy" : "");
			OleDbConnection conn = Global.ConnectDB();
			// Ordering by the keys keeps each key group's rows adjacent, which is what lets a
			// change of joined key below start a new sheet row.
			OleDbCommand cmd = new OleDbCommand("select " + keys + ",xmbm,sum(sj) from " + tbResult
				+ (zrzx == "" ? "" : " where zrzx=?") + " group by " + keys + ",xmbm order by " + keys, conn);
			if (zrzx != "") cmd.Parameters.AddWithValue("zrzx", zrzx);
			OleDbDataReader reader = cmd.ExecuteReader();
			long row = headRow;
			string lastKey = null;
			int n = keys.Split(',').Length;
			try
			{
				while (reader.Read())
				{
					string[] key = new string[n];
					for (int i = 0; i < n; i++) key[i] = Global.GetRecorderString(reader, i);
					if (string.Join("\u0001", key) != lastKey)
					{
						lastKey = string.Join("\u0001", key);
						row++;
						Put(sheet, colZrzx, row, key[0]);
						Put(sheet, colZrzxMc, row, Global.o2s(zrzxNames[key[0]]));
						if (byPerson)
						{
							Put(sheet, colRy, row, key[1]);
							Put(sheet, colRyMc, row, Global.o2s(ryNames[key[1]]));
						}
						if (ledger)
						{
							// The date and summary are always the last two keys, whether or not
							// rygh precedes them.
							Put(sheet, colDate, row, key[n - 2]);
							Put(sheet, colZy, row, key[n - 1]);
						}
					}
					// Each item of a group fills its own column on the same row; item codes with
					// no mapped column are dropped.
					object col = itemCols[Global.GetRecorderString(reader, n)];
					if (col != null)
						Put(sheet, (int)col, row, Global.GetRecorderDouble(reader, n + 1));
				}
			}
			finally
			{
				reader.Close();
				conn.Close();
			}
		}

		private static void Put(Worksheet sheet, long col, long row, object value)
		{
			if (col == 0) return;
			string cell = Global.CacuCellfromNum("A", col, 0, row);
			// 代码按文本放，免得 0101 成了数字 101
			Global.SetRangeText(sheet, cell, value is string ? "'" + value : value);
		}
	}
}
