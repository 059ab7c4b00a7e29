/*
 * Row source for a grid. Each row is an object array of ColumnCount slots, and AddNew creates an
 * empty row and appends it.
 */
using System.ComponentModel;

namespace VELRETRO
{
	/// <summary>
	/// 表格的行数据源：每行是一个 object[]，列数为 ColumnCount（Global.ShowGrid 逐行 AddNew 后按列填值）
	/// </summary>
	public class VirtualList : BindingList<object[]>
	{
		public VirtualList(int columnCount)
		{
			ColumnCount = columnCount;
			AllowNew = true;
		}

		public int ColumnCount { get; private set; }

		protected override object AddNewCore()
		{
			object[] row = new object[ColumnCount];
			Add(row);
			return row;
		}
	}
}
