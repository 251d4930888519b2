namespace CALRIRIX.Business.TradeBook
{
	using System;

	/// <summary>
	/// فرمت شرط لیست سفارشات
	/// </summary>
	public abstract class ConditionBase
	{
		/// <summary>
		/// ستونی که شرط نسبت به آن اعمال شده است
		/// </summary>
		public abstract string ColumnName { get; }

		/// <summary>
		/// مقدار شرط
		/// </summary>
		public abstract string Value { get; }

		/// <summary>
		/// تولید جمله شرطی
		/// </summary>
		/// <returns>جمله شرطی</returns>
		public abstract string ToSQL();

		/// <summary>
		/// پشتیبانی از بهینه سازی
		/// </summary>
		public virtual bool IsOptimizationSupported => false;
	}

	/// <summary>
	/// فرمت شرط استفاده شده در جستجوی لیست سفارشات که به صورت انتخابی کاربر استفاده می شود
	/// </summary>
	public abstract class ConditionForListBase : ConditionBase, IConditionForList
	{
		/// <summary>
		/// The enum member's name is the column name that ColumnName and ToSQL emit, so renaming a
		/// member changes the generated filter.
		/// </summary>
		private readonly TradeBookDataSet.OrdersDataTable.EColumns _column; //شماره شماسه
		private readonly SelectionType _selectionType;
		private readonly string _value;

		#region Constructor

		/// <summary>
		/// سازنده
		/// </summary>
		/// <param name="column">شماره ستون</param>
		/// <param name="selectionType">نحوه مقایسه یا انتخاب</param>
		/// <param name="value">مقدار شرط</param>
		protected ConditionForListBase(TradeBookDataSet.OrdersDataTable.EColumns column, SelectionType selectionType, string value)
		{
			_column = column;
			_selectionType = selectionType;
			_value = value;
		}

		#endregion

		#region IConditionForList Members

		/// <summary>
		/// نحوه مقایسه یا انتخاب
		/// </summary>
		public SelectionType SelectionType => _selectionType;

		/// <summary>
		/// مقدار شرط
		/// </summary>
		public override string Value => _value;

		/// <summary>
		/// ستونی که شرط نسبت به آن اعمال شده است
		/// </summary>
		public override string ColumnName => _column.ToString();

		/// <summary>
		/// پشتیبانی از بهینه سازی
		/// </summary>
		public override bool IsOptimizationSupported => true;

		/// <summary>
		/// تولید جمله شرطی
		/// </summary>
		/// <returns>جمله شرطی</returns>
		public override string ToSQL()
		{
			// SelectionType.None yields the literal "false" so the combined expression matches no
			// rows instead of comparing the column to an empty value.
			if(_selectionType == SelectionType.None) return "false";
			// Single quotes in the value are doubled so the value stays inside one quoted literal;
			// for example O'Neil becomes O''Neil. A null value compares to an empty string.
			// Brackets let the column name stand as written in the expression.
			return string.Format("[{0}]='{1}'", _column, _value == null ? string.Empty : _value.Replace("'", "''"));
		}

		#endregion
	}
}
