/*
 * Keeps one chain of client order IDs ordered newest first by date, so the head is the latest
 * order. Every insert goes through the private InsertOrder, which drops an ID already present and
 * otherwise places the item before the first older entry. LatesOrderId reads the head, so it needs
 * at least one inserted order, and ToString lists the IDs with the chain length.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.TradeBook
{
	internal	sealed	class	OrderChain
	{
		readonly List<OrderChainItem>	_sortedOrders = new List<OrderChainItem>();
		
		string	_comment = string.Empty;
		public	string	Comment	{	get	{ return _comment; }	set	{	_comment = value; }	}

		public	OrderChain()
		{	}
		
		public	OrderChain(string clientOrderId,  string previousClientOrderId, DateTime date)
		{	InsertOrder(new OrderChainItem(clientOrderId,  previousClientOrderId, date));
		}
		
		/// <summary>
		/// On an empty chain, the index access throws ArgumentOutOfRangeException.
		/// </summary>
		public	string	LatesOrderId	{	get	{	return _sortedOrders[0].ClientOrderId;	}	}

		public	void	InsertOrder(string clientOrderId, string previousClientOrderId, DateTime date)
		{	InsertOrder(new OrderChainItem(clientOrderId, previousClientOrderId,date));	 }

		/// <summary>
		/// Only Date decides the position. With 10:00 and 09:00 already held, 09:30 lands at index
		/// 1, and an entry with an equal date lands after the existing entries with that date.
		/// </summary>
		void	InsertOrder(OrderChainItem newOrder)
		{
			foreach( OrderChainItem item in _sortedOrders )
				if	(item.ClientOrderId == newOrder.ClientOrderId)
					return;	// Get rid of duplications
				
			int cnt = _sortedOrders.Count;
			bool	inserted = false;
			for( int i=0; i<cnt; i++ )
			{
				OrderChainItem	orderChainItem = _sortedOrders[i];
				if	( newOrder.Date > orderChainItem.Date )
				{	_sortedOrders.Insert(i, newOrder);
					inserted = true;
					break;
				}		
			}
		
			if	(!inserted)
				_sortedOrders.Add(newOrder);
		}
		
		public	override	string	ToString()
		{
			string	items = "Order ID: ";

			int	depth = 0;
			foreach( OrderChainItem item in _sortedOrders )
			{	items += item.ClientOrderId + ", ";
				depth++;				}

			return items + "Depth = " + depth;
		}		
		
		struct OrderChainItem
		{
			readonly	string	_clientOrderId;
			readonly	string	_originalClientOrderId;
			readonly	DateTime	_date;
			
			public			OrderChainItem(string clientOrderId, string originalClientOrderId, DateTime date)
			{
				_clientOrderId = clientOrderId;
				_originalClientOrderId = originalClientOrderId;
				_date = date;			
			}

			public			string	ClientOrderId			{	get	{	return _clientOrderId;			}	}
			public			string	OriginalClientOrderId	{	get	{	return _originalClientOrderId;	}	}
			public			DateTime	Date					{	get	{	return _date;					}	}		
		}
	}
}
