/*
 * Keeps one process-wide catalogue of stock indices and their constituent stocks, fetched over the
 * InstrumentData interest group. Setting SenderCompID to a non-empty value while the catalogue is
 * empty sends an index-list request. The reply is filtered by this instance's GUID SenderSubID,
 * parsed into m_Indices and announced through IndicesDownloaded. RequestIndex then asks for one
 * index's stocks, or parks the callback in pendingList until the list arrives; the stock reply
 * fills StockIndex.Stocks and fires the waiting callbacks asynchronously. Reply handling runs
 * under s_SyncRoot, which is also exposed as SyncRoot and guards each Stocks array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;
using CALRIRIX.Business.Properties;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using Delegates = CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business
{
	public class IndicesManager : IDisposable
	{
		#region Internal classes
		
		/// <summary>
		/// One entry from the index-list reply; Stocks stays null until that index's own stock
		/// reply is parsed, and IndexUpdatedEvent holds the callbacks waiting for that reply.
		/// </summary>
		public class StockIndex
		{
			#region Internal classes
			
			/// <summary>
			/// Orders group names by a fixed rank and orders indices by rank, then by
			/// case-insensitive name within the same rank.
			/// </summary>
			public class GroupComparer : IComparer<string>, IComparer<StockIndex>
			{
				/// <summary>
				/// Any group not listed shares rank 9 with "Rest Of the World"; for example
				/// "Europe" ranks 1 and "Asia" ranks 9.
				/// </summary>
				public static int GetGroupSortIndex(string group)
				{
					switch(group)
					{
						case "UK": return 0;
						case "Europe": return 1;
						case "North America": return 2;
						case "Australiasia": return 3;
						case "Rest Of the World": return 9;
						default: return 9;
					}
				}
				
				/// <summary>
				/// Ranks lie between 0 and 9, so the difference never overflows; "UK" against
				/// "North America" gives 0 - 2 = -2.
				/// </summary>
				public int Compare(string x, string y)
				{
					return GetGroupSortIndex(x) - GetGroupSortIndex(y);
				}

				public int Compare(StockIndex x, StockIndex y)
				{
					int groupCompare = Compare(x.Group, y.Group);

					// Same rank falls back to a case-insensitive name compare, so "ftse" and
					// "FTSE" compare equal.
					return groupCompare == 0 ? String.Compare(x.Name, y.Name, true) : groupCompare;
				}
			}

			#endregion

			#region Variables

			string m_Name;
			string m_Group;
			Stock[] m_Stocks;
			System.Drawing.Image m_Image;
			string m_Key;
			string m_Symbol, m_SymbolSfx;
			string m_OTCSymbol, m_OTCSymbolSfx;

			/// <summary>
			/// Filled by DoRequest; ParseStockList invokes and then clears it, so each callback
			/// runs at most once per request.
			/// </summary>
			internal List<Delegates.StringDelegate> IndexUpdatedEvent;

			#endregion

			#region Public properties

			public string Symbol
			{
				get{ return m_Symbol; }
				internal set{ m_Symbol = value; }
			}
		
			public string SymbolSfx
			{
				get{ return m_SymbolSfx; }
				internal set{ m_SymbolSfx = value; }
			}

			public string OTCSymbol
			{
				get{ return m_OTCSymbol; }
				internal set{ m_OTCSymbol = value; }
			}

			public string OTCSymbolSfx
			{
				get{ return m_OTCSymbolSfx; }
				internal set{ m_OTCSymbolSfx = value; }
			}

			public System.Drawing.Image Image
			{
				get{ return m_Image; }
				internal set{ m_Image = value; }
			}
			
			public string Name
			{
				get{ return m_Name; }
				internal set{ m_Name = value; }
			}

			public string Key
			{
				get{ return m_Key; }
				internal set{ m_Key = value; }
			}

			public string Group
			{
				get{ return m_Group; }
				internal set{ m_Group = value; }
			}

			public int GroupSortIndex
			{
				get{ return GroupComparer.GetGroupSortIndex(m_Group); }
			}

			public Stock[] Stocks
			{
				// Both accessors take SyncRoot, the same lock the reply handlers hold while
				// replacing the array.
				get{ lock(IndicesManager.SyncRoot) return m_Stocks; }				
				internal set{ lock(IndicesManager.SyncRoot){ m_Stocks = value; } }
			}
			
			public string[] StockSymbols
			{
				get
				{
					// Builds a fresh array in stock order; m_Stocks is null until the stock reply
					// arrives, so reading this earlier throws NullReferenceException.
					lock(IndicesManager.SyncRoot)
					{
						string[] symbols = new string[m_Stocks.Length];
						for (int i = 0; i < m_Stocks.Length; i++)
						{
							symbols[i] = m_Stocks[i].Symbol;
						}
						return symbols;
					}
				}
			}

			#endregion

			#region Constructor

			/// <summary>
			/// Stocks start null and the callback list empty; in this type only ParseIndexList
			/// creates instances.
			/// </summary>
			internal StockIndex(string key, string name, string group, Image image, string symbol, string sfx, string otcSymbol, string otcSfx)
			{
				m_Key = key;
				m_Name = name;
				m_Group = group;
				m_Stocks = null;
				m_Image = image;
				m_Symbol = symbol;
				m_SymbolSfx = sfx;
				m_OTCSymbol = otcSymbol;
				m_OTCSymbolSfx = otcSfx;
				IndexUpdatedEvent = new List<Delegates.StringDelegate>();
			}

			#endregion
		}

		/// <summary>
		/// A constituent's symbol and suffix, read from the Symbol and AddInfo1 nodes of a stock
		/// reply.
		/// </summary>
		public class Stock
		{
			#region Variables
			
			string m_Symbol;
			string m_SymbolSfx;

			#endregion

			#region Public properties

			public string Symbol
			{
				get{ return m_Symbol; }
				internal set{ m_Symbol = value; }
			}
		
			public string SymbolSfx
			{
				get{ return m_SymbolSfx; }
				internal set{ m_SymbolSfx = value; }
			}
			
			#endregion

			#region Constructor

			internal Stock(string symbol, string symbolSfx)
			{
				m_Symbol = symbol;
				m_SymbolSfx = symbolSfx;
			}

			#endregion
		}

		#endregion
		
		#region Static variables

		private static readonly object s_SyncRoot = new object();
		/// <summary>
		/// Built during type initialization with UserManager.Instance, so touching any static
		/// member creates it and subscribes it to InstrumentData.
		/// </summary>
		private static IndicesManager s_Instance = new IndicesManager(UserManager.Instance);
		private readonly IUserManager _userManager;
		/// <summary>
		/// Set only after IndicesDownloaded has actually been invoked; it stays false if a list
		/// arrived while the event had no subscriber.
		/// </summary>
		private static bool indicesDownloadedEventRaised = false;
		#endregion
		#region Private variables
		private InterestHandler InstrumentData = new InterestHandler(InterestGroup.InstrumentData);
		private string m_SenderCompID = String.Empty;
		/// <summary>
		/// A new GUID per instance, sent as SenderSubID on each request; replies whose TargetSubID
		/// differs are ignored.
		/// </summary>
		private readonly string m_SenderSubID = String.Empty;
		private readonly Dictionary<string, StockIndex> m_Indices;	
		#endregion

		#region Constructor

		private IndicesManager(IUserManager userManager)
		{
			_userManager = userManager;
			m_SenderSubID = Guid.NewGuid().ToString();
			InstrumentData.UpdateEvent += new InterestHandler.OnUpdate(InstrumentData_UpdateEvent);
			m_Indices = new Dictionary<string, StockIndex>();
		}

		#endregion

		#region Private methods
		
		/// <summary>
		/// An absent child yields an empty string, which ParseIndexList treats as a missing value.
		/// </summary>
		private string GetXMLValue(XmlNode node, string SubKey)
		{
			XmlNode child = node.SelectSingleNode(SubKey);
			return (child == null) ? string.Empty : child.InnerText;
		}

		public static bool IndicesDownloadedEventRaised
		{
			get
			{
				return indicesDownloadedEventRaised;
			}
			set
			{
				indicesDownloadedEventRaised = value;
			}
		}
		/// <summary>
		/// Runs under s_SyncRoot from the reply handlers. A second collection with an Id already
		/// present makes Dictionary.Add throw; the caller logs it, so the remaining collections are
		/// skipped and IndicesDownloaded is not raised.
		/// </summary>
		private void ParseIndexList(string XML)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(XML);
			// A document without a Collections root leaves rootNode null, so the loop throws and
			// the caller logs it.
			XmlNode rootNode = doc.SelectSingleNode("Collections");
			foreach(XmlNode collectionNode in rootNode.ChildNodes)
			{
				//<Collection>
				//	<Id>000879</Id>
				//	<DisplayName>FTSE100</DisplayName>
				//	<Group>UK</Group>
				//	<CountryCode>44</CountryCode>
				//	<Symbol>UKX.FX1001-IDX </Symbol>
				//	<Symbolsfx>.UKX</Symbolsfx>
				//</Collection> 

				string id = GetXMLValue(collectionNode, "Id");
				string name = GetXMLValue(collectionNode, "DisplayName");
				string group = GetXMLValue(collectionNode, "Group");
				string countryCode = GetXMLValue(collectionNode, "CountryCode");

				string otcSymbol = GetXMLValue(collectionNode, "OTCSymbol");
				string otcSymbolSfx = GetXMLValue(collectionNode, "OTCSymbolsfx");
				string symbol = GetXMLValue(collectionNode, "Symbol");
				string symbolSfx = GetXMLValue(collectionNode, "Symbolsfx");
				
				if (id.Length > 0 && name.Length > 0)
				{
					// Unknown country codes are logged and get the blank flag.
					Image img = GetImageForCountryCode(countryCode);
					if (img != null)
						m_Indices.Add(id, new StockIndex(id, name, group, img, symbol, symbolSfx, otcSymbol, otcSymbolSfx));

					// Lock order here is s_SyncRoot then pendingListLock, as in RequestIndex,
					// which re-enters both locks on this thread; once the id is in m_Indices the
					// parked callback goes straight to DoRequest.
					lock (pendingListLock)
					{
						if (pendingList.ContainsKey(id))
						{
							Delegates.StringDelegate cb = pendingList[id];
							pendingList.Remove(id);
							RequestIndex(id, cb);
						}
					}
				}
			}

			// Raised after every index-list reply, not only the first, synchronously on the thread
			// holding s_SyncRoot.
			MethodInvoker onIndicesDownloaded = IndicesDownloaded;
			if (onIndicesDownloaded != null)
			{
				onIndicesDownloaded();
				IndicesDownloadedEventRaised = true;
			}
		}

		/// <summary>
		/// Stock nodes lacking Symbol or AddInfo1 are skipped, and the resulting array replaces any
		/// earlier one for the index.
		/// </summary>
		private void ParseStockList(string indexKey, string XML)
		{
			List<Stock> stocksList = new List<Stock>();
			
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(XML);
			XmlNode rootNode = doc.SelectSingleNode("Stocks");
			foreach(XmlNode StockNode in rootNode.ChildNodes)
			{
				// <ConstituentCode>UKX</ConstituentCode>
				//	<Constituents>000897</Constituents>
				//	<Company>HSBC Holdings PLC</Company>
				//	<Symbol>HSBAp.hkf-VOM</Symbol>
				//	<Symbolsfx>.XLON</Symbolsfx>
				XmlNode SymbolNode = StockNode.SelectSingleNode("Symbol");
				XmlNode SymbolSFxNode = StockNode.SelectSingleNode("AddInfo1");

				if(SymbolNode != null && SymbolSFxNode!=null)
				{
					stocksList.Add(new Stock(SymbolNode.InnerText, SymbolSFxNode.InnerText));
				}
			}
			m_Indices[indexKey].Stocks = stocksList.ToArray();

			// BeginInvoke runs each callback on a thread-pool thread with the index key; a
			// delegate to a static method has a null Target and is not called.
			foreach(Delegates.StringDelegate cb in m_Indices[indexKey].IndexUpdatedEvent)
			{
				if (cb.Target != null) //seems that even if ! SubscribePublic the events are raised, so better be safe than sorry :)
					cb.BeginInvoke(indexKey, null, null);
			}
			m_Indices[indexKey].IndexUpdatedEvent.Clear();
		}
		
		/// <summary>
		/// Replies with no TargetSubID, or one addressed to another instance's GUID, are dropped
		/// before the lock is taken.
		/// </summary>
		private void InstrumentData_UpdateEvent(IL2Message Args)
		{
			FixMessage fixMessage = Args as FixMessage;
			if (fixMessage != null)
			{
				string targetSubID;
				if(!fixMessage.TryGet(FixTag.TargetSubID, out targetSubID))
					return;

				if (targetSubID != m_SenderSubID)
					return;
				
				lock(s_SyncRoot)
				{
					try
					{
						switch(fixMessage.Get(FixTag.MsgType))
						{
							// SymbolSfx carries the index id that DoRequest sent, and Text carries
							// the Stocks XML.
							case @"UI":	// Index Update
								string Index = fixMessage.Get(FixTag.SymbolSfx);
								if (!m_Indices.ContainsKey(Index))
								{
									Logger.Log(LogLevel.Error, "Unknown index received - '" + Index + "'");
									return;
								}
								ParseStockList(Index, fixMessage.Get(FixTag.Text));
								break;

							case @"Ui":	// Index List
								ParseIndexList(fixMessage.Get(FixTag.Text));
								break;

							default:
								Logger.Log(LogLevel.Error, "Unknown message type received in IndexManager");
								break;
						}
					}
					catch(Exception ex)
					{
						Logger.Log(LogLevel.Error, "Error getting stock index", ex);
					}
				}
			}
		}
		
		/// <summary>
		/// Dispatches like InstrumentData_UpdateEvent but for a raw FIX string, which it parses
		/// first and logs at debug level with each SOH (0x01) field separator turned into a
		/// newline.
		/// </summary>
		private void OnBusinessMessage(string theMessage, string theGroup, uint messageId, string theServer)
		{
			lock(s_SyncRoot)
			{
				try
				{
					FixMessage fixMessage = new FixMessage(theMessage);
					string targetSubID;
					if (!fixMessage.TryGet(FixTag.TargetSubID, out targetSubID) || targetSubID != m_SenderSubID)
					{
						return;
					}

					string debugMessage = "Index result Start: \n" + theMessage.Replace((char)0x01, '\n') + "Index result End.";
					if (Logger.IsDebugEnabled()) Logger.Log(LogLevel.Debug, debugMessage);
					
					switch(fixMessage.Get(FixTag.MsgType))
					{
						case @"UI":	// Index Update
							string Index = fixMessage.Get(FixTag.SymbolSfx);
							if (!m_Indices.ContainsKey(Index))
							{
								Logger.Log(LogLevel.Error, "Unknown index received - '" + Index + "'");
								return;
							}
							ParseStockList(Index, fixMessage.Get(FixTag.Text));
							break;

						case @"Ui":	// Index List
							ParseIndexList(fixMessage.Get(FixTag.Text));
							break;

						default:
							Logger.Log(LogLevel.Error, "Unknown message type received in IndexManager");
							break;
					}
				}
				catch(Exception ex)
				{
					Logger.Log(LogLevel.Error, "Error getting stock index", ex);
				}
			}
		}
		
		#endregion

		#region Private functions
		
		/// <summary>
		/// A failed send is only logged; setting SenderCompID again while no index is loaded sends
		/// the request again.
		/// </summary>
		private void RequestIndexList()
		{
			try
			{
				FixMessage fixMessage = new FixMessage();
				fixMessage.Set(FixTag.MsgType, @"Ui");
				fixMessage.Set(FixTag.SenderCompID, m_SenderCompID);
				fixMessage.Set(FixTag.SenderSubID, m_SenderSubID);
				InstrumentData.SendMessage(fixMessage, _userManager.InstrumentDefinitionServerName, 1);
			}
			catch(Exception ex)
			{
				Logger.Log(LogLevel.Error, "Error requesting index list", ex);
			}
		}
		
		/// <summary>
		/// Ids that are not yet in the list have their callback queued until the list arrives.
		/// </summary>
		public static void RequestIndex(string sIndex, Delegates.StringDelegate callback)
		{
			// A second request for a still-unknown id replaces the parked callback, so only the
			// latest one is kept; exceptions, such as after DisposeInstance has cleared
			// s_Instance, are logged and swallowed.
			lock(s_SyncRoot)
			{
				try
				{
					if (s_Instance.m_Indices.ContainsKey(sIndex))
					{
						DoRequest(sIndex, callback);
					}
					else
					{
						lock (pendingListLock)
						{
							pendingList[sIndex] = callback;
						}
					}
				}
				catch(Exception ex)
				{
					Logger.Log(LogLevel.Error, "Error requesting index '" + sIndex + "'", ex);
				}
			}
		}

		/// <summary>
		/// Registers the callback before sending; the caller holds s_SyncRoot, which the reply
		/// handler also needs, so the callback is in the list before any reply is parsed.
		/// </summary>
		private static void DoRequest (string sIndex, Delegates.StringDelegate callback)
		{
			s_Instance.m_Indices[sIndex].IndexUpdatedEvent.Add(callback);
			FixMessage fixMessage = new FixMessage();
			fixMessage.Set(FixTag.MsgType, @"UI");
			fixMessage.Set(FixTag.SenderCompID, s_Instance.m_SenderCompID);
			fixMessage.Set(FixTag.SenderSubID, s_Instance.m_SenderSubID);
			fixMessage.Set(FixTag.SymbolSfx, sIndex);			
			
			s_Instance.InstrumentData.SendMessage(fixMessage, s_Instance._userManager.InstrumentDefinitionServerName, 1);
		}

		
		#endregion

		#region Public static properties

		/// <summary>
		/// The lock covers only fetching the reference; ParseIndexList fills the same dictionary
		/// under SyncRoot, so callers that enumerate it should hold SyncRoot.
		/// </summary>
		public static Dictionary<string, StockIndex> Indices
		{
			get
			{
				lock(s_SyncRoot)
				{
					return s_Instance.m_Indices;
				}
			}
		}
		public static string SenderCompID
		{
			get
			{
				lock(s_SyncRoot)
				{
					return s_Instance.m_SenderCompID;
				}
			}
			
			// Null or empty values are ignored. The list is requested each time a non-empty ID is
			// set while no index is loaded, so setting it twice before the reply arrives sends two
			// requests.
			set
			{
				if(value==null || value.Length==0)
					return;

				lock(s_SyncRoot)
				{
					s_Instance.m_SenderCompID = value;
					if (s_Instance.m_Indices.Count == 0)
						s_Instance.RequestIndexList();
				}
			}
		}

		public static object SyncRoot
		{
			get
			{
				return s_SyncRoot;
			}
		}

		#endregion

		#region Public events

		public static event MethodInvoker IndicesDownloaded;
		
		#endregion
		#region Private Functions

		/// <summary>
		/// Unlisted codes, including an empty one, log an error and return flagBlank.
		/// </summary>
		private Image GetImageForCountryCode(string countryCode)
		{
			switch(countryCode)
			{
				case @"44": return Resources.flagEngland;
				case @"33": return Resources.flagFrance;
				case @"39": return Resources.flagItaly;
				case @"49": return Resources.flagGermany;
				case @"1": return Resources.flagUSA;
				case @"1maple": return Resources.flagCanada;
				case @"61": return Resources.flagAustralia;
				case @"34": return Resources.flagSpain;
				case @"41": return Resources.flagSwitzerland;
				case @"31": return Resources.flagHolland;
				case @"32": return Resources.flagBelgium;
				case @"30": return Resources.flagGreece;
				case @"353": return Resources.flagIreland;
				case @"27": return Resources.flagSouthAfrica;
				case @"65": return Resources.flagSingapore;
				case @"46": return Resources.flagSweden;
				case @"47": return Resources.flagNorway;
				case @"358": return Resources.flagFinland;
				case @"45": return Resources.flagDenmark;
				case @"351": return Resources.flagPortugal;
				case @"852": return Resources.flagHongKong;
				case @"64": return Resources.flagNewZealand;
				default: 
					Logger.Log(LogLevel.Error, "Invalid/Unknown country code: " + countryCode);
					return Resources.flagBlank;
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Nulling the handler makes a second call do nothing; later requests through this instance
		/// fail on the null handler and are caught and logged.
		/// </summary>
		public void Dispose() {
			if (InstrumentData != null) {
				InstrumentData.UpdateEvent -= new InterestHandler.OnUpdate(InstrumentData_UpdateEvent);
				InstrumentData.Dispose();
				InstrumentData = null;
			}
		}
		#endregion
		#region Static Function

		/// <summary>
		/// Disposes and drops the singleton under s_SyncRoot; nothing in the type assigns
		/// s_Instance again.
		/// </summary>
		public static void DisposeInstance()
		{
			lock(s_SyncRoot)
			{
				if(s_Instance != null)
				{
					s_Instance.Dispose();
					s_Instance = null;
				}
			}
		}
#endregion

		private static object pendingListLock = new object();
		/// <summary>
		/// Index ids requested before the list arrived, each mapped to the one callback that
		/// ParseIndexList hands to RequestIndex once that id appears.
		/// </summary>
		private static Dictionary<string, Delegates.StringDelegate> pendingList  = new Dictionary<string, Delegates.StringDelegate>();
		private class PendingListItem
		{
			string indexName;
			Delegates.StringDelegate callback;

			public PendingListItem(string indexName, Delegates.StringDelegate callback)
			{
				this.indexName = indexName;
				this.callback = callback;
			}

			public string IndexName
			{
				get{return indexName;}
			}

			public Delegates.StringDelegate Callback
			{
				get{return callback;}
			}
		}
	}
}
