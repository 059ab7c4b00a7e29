namespace RenmeFen.Barcode.Global
{		
	/// <summary>
	/// 标签类型
	/// </summary>
	public enum LabelKind
	{
		/// <summary>
		/// 包装标签
		/// </summary>
		包装标签=0,
		/// <summary>
		/// QCPASS
		/// </summary>
		QCPASS标签=1,
		/// <summary>
		/// 不良品
		/// </summary>
		不良品标签=2
	}

	/// <summary>
	/// 记录操作类型
	/// </summary>
	public enum RecordOprKind
	{
		/// <summary>
		/// 打印标签
		/// </summary>
		打印标签=0,
		/// <summary>
		/// 重打标签
		/// </summary>
		重打标签=1,
		/// <summary>
		/// 报废标签
		/// </summary>
		报废标签=2
	}
}
