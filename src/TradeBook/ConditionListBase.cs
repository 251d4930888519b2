/*
 * Holds child conditions in an ordered list and renders them as one filter string. The children
 * are either joined by a logical keyword or collapsed into an IN list. The list is exposed
 * mutable, so callers fill Conditions before asking for SQL.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CALRIRIX.Business.TradeBook
{
	public 	abstract class	ConditionListBase : ConditionBase
	{
		readonly List<ConditionBase>	_conditions = new List<ConditionBase>();
		public	List<ConditionBase> Conditions { get { return _conditions; } }
		
		/// <summary>
		/// Wraps each child in parentheses and joins them with the separator, so children A and B
		/// with OR give (A) OR (B); an empty list gives an empty string.
		/// </summary>
		protected	string	ToSQL(string separator)
		{
			StringBuilder	sb = new StringBuilder();
			foreach( var condition in _conditions )
			{       
				if	(sb.Length > 0)
				{	sb.Append(" ");
					sb.Append(separator);
					sb.Append(" ");		}
				sb.Append("(");
				sb.Append(condition.ToSQL());
				sb.Append(")");			}
			return sb.ToString();
		}

		public		override	string	Value	{	get	{	throw new NotSupportedException();	}	}
		
		/// <summary>
		/// Builds [col] IN ('x','y') from each child's Value, skipping null values and doubling
		/// apostrophes; if no value remains it returns false, so no row matches.
		/// </summary>
		protected	string	ToOptimizedSQL(string columnName)
		{
			StringBuilder	sb = new StringBuilder(string.Format("[{0}] IN (", columnName));
			
			bool	inListPresent = false;
			bool	firstTime = true;
			foreach( var condition in _conditions )
			{
				string	value = condition.Value;
				if	(value != null)
				{
					if	(!firstTime)
						sb.Append(",");
					firstTime = false;
					sb.AppendFormat("'{0}'", value.Replace("'", "''"));	// Escape apostrophes
					inListPresent = true;		}		}
			
			if	(inListPresent)
			{	sb.Append(")");
				return sb.ToString();	}
			else
				return "false";			}		
	}
}
