/*
 * Turns an exchange selection into an OR of equalities on inv_FilterSymbolSfx, one equality per
 * exchange segment. ToSQL delegates to CreateSegmentsList, which first resolves the selected value
 * into segment names and then joins them. IN-list optimization is switched off, because the
 * segments come from a lookup rather than from Value itself.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.TradeBook
{
	public sealed class ExchangeCondition : ConditionForListBase
	{
		public ExchangeCondition(SelectionType selectionType, string exchange) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_FilterSymbolSfx, selectionType, exchange)
		{
		}	

		string	CreateSegmentsList()
		{
			// 1) Prepare the list, ie. OR conditions of Segments
			List<string>	segmentsList;
			const string _FOREX_ID_   = "FOREX";
			const string _OTC_ID_     = "OTC";
			const string _FUTURE_ID_  = "FUTURE";
			bool	specialCaseActive = false;
			string	specialCaseKey = string.Empty;
			
			// Each of the three catch-all values maps to an alias, and the keys of the exchanges
			// registered under that alias become the segments.
			if( string.Compare(Value, DataModel.Utils.FOREX_ALL) == 0 )
			{	specialCaseActive = true;	specialCaseKey = _FOREX_ID_;	}
			else if( string.Compare(Value, DataModel.Utils.OTC_ALL) == 0 )
			{	specialCaseActive = true;	specialCaseKey = _OTC_ID_;	}
			else if( string.Compare(Value, DataModel.Utils.FUTURES_ALL) == 0 )
			{	specialCaseActive = true;	specialCaseKey = _FUTURE_ID_;	}

			if	(specialCaseActive)
			{	segmentsList = new List<string>();
				var	edh = new ExchangeDefinition_Handler();
				var	eds = edh.GetExchangesByAlias(specialCaseKey);
				foreach( var ed_kvp in eds )
					segmentsList.Add(ed_kvp.Key);            }		
			else
			{
				// Any value that starts with the London catch-all resolves as that catch-all, the
				// Nadex label resolves through HedgeStreet, and every other value resolves as it
				// is.
				if (!string.IsNullOrEmpty(Value) && Value.StartsWith(DataModel.Utils.LONDON_ALL))
					segmentsList = DataModel.Utils.GetSegmentsBasedOnExchangeFilter(DataModel.Utils.LONDON_ALL);
				else if (string.Compare(Value, "* Nadex (All)") == 0)
					segmentsList = DataModel.Utils.GetSegmentsBasedOnExchangeFilter("HedgeStreet");
				else
					segmentsList = DataModel.Utils.GetSegmentsBasedOnExchangeFilter(Value);
			}

			// 2) Concat into a complex condition
			bool	first = true;
			string	whereCondition = string.Empty;
			// None yields false. Otherwise segments X and Y give [inv_FilterSymbolSfx]='X' OR
			// [inv_FilterSymbolSfx]='Y', and an empty segment list gives an empty string.
			if	(SelectionType == SelectionType.None)
				whereCondition = "false";
			else
			{	foreach( string segment in segmentsList )
				{	if	(!first)
						whereCondition += " OR ";
					whereCondition += string.Format("[inv_FilterSymbolSfx]='{0}'", segment.Replace("'", "''"));
					first = false;		}		}			

			return whereCondition;
		}			

		public	override	bool	IsOptimizationSupported	{	get{	return false;	}	}
		
		public override string ToSQL()
		{
			return CreateSegmentsList();
		}
	}
}
