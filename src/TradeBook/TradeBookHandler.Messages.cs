/*
 * Defers local list-status requests until today's orders have been downloaded, then replays them.
 * While the loader reports no download, OnLocalListStatusRequest buffers the message. Afterwards
 * it reads the Symbol tag and walks the latest order snapshot, skipping other symbols when a
 * symbol is given. For orders with status code 1, 0 or 5 it reads SenderSubID.
 * ProcessQueuedOrderRequests drains the buffer.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.TradeBook
{
    internal sealed class	MessageHandler	: IDisposable
	{
		const string	COMPONENT_ID    = "FD3BE1C5-DA6B-43ca-B295-3B44B0437E07";
		const string	FAMILY          = "BlotterViewer";
		
		readonly OrderLoader						_orderLoader;
		readonly List<FixMessage>					_localOrderRequestBuffer = new List<FixMessage>();

		public MessageHandler(OrderLoader orderLoader)
		{	_orderLoader = orderLoader;		}

		public void Dispose()
		{
		}

        void OnLocalListStatusRequest(FixMessage message, string family, string name)
		{
			if	(!_orderLoader.IsTodayDataDownloaded)
			{
				_localOrderRequestBuffer.Add(message);
				return;		}
			
			string	symbol;
			message.TryGet(FixTag.Symbol, out symbol);

			foreach( BaseOrder order in TradeBook.Instance.GetLatestOrdersSnapshot() )
			{
				// Symbol filter
				if	(!string.IsNullOrEmpty(symbol) && order.Symbol != symbol)
					continue;
				
				if	(order.StatusCode == "1" || order.StatusCode == "0" || order.StatusCode == "5")
				{
					string	senderSubId;
					message.TryGet(FixTag.SenderSubID, out senderSubId);
				}
			}
        }

		/// <summary>
		/// Replays the buffered messages in arrival order, then clears the buffer so each message
		/// is processed once.
		/// </summary>
		public void	ProcessQueuedOrderRequests()
		{	TradeBook.WriteDebugLine("Forward accumulated order requests: " + _localOrderRequestBuffer.Count);
			foreach( var message in _localOrderRequestBuffer )
				OnLocalListStatusRequest( message, null, null );
			_localOrderRequestBuffer.Clear();		        }
    }
}
