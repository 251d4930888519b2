/*
 * Central view of the logged-on user: logon state, names, server names, feature and permission
 * flags, and new order ids. UpdateEvent reports changes with an IUpdate argument. Several Set
 * methods feed in values from outside: order and quote ids, open-override exchanges and HFT
 * clients.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary;


namespace CALRIRIX.Business
{
	public interface IUserManager
	{
		event SingleParamDelegate<IUpdate> UpdateEvent;

		bool LogonStatus { get; }
		string PramServer { get; }
		string Status { get; }
		string UserName { get; }
        bool BetInputUser { get; }
		bool NoForceOpen { get; }
		bool PriceInSizeEnabled { get; }
		bool IsSOR { get; }
        string TradeServerName { get; }

        List<string> L1_ViewList { get; }

		string WebSiteID {get;}

		bool AllowTradeAudit { get; }

		bool IGUser { get; }
		bool BedAndIsa { get; }
		bool IsBetInputUser { get; }        
        bool IsBrightpoolUser { get; }
		string UserManagerServerName { get; }
		string AccountStatic { get; }
		string L2UserName { get; }
        string TradingServerName { get; }
        string InstrumentServerName { get; }
        UserDefinition UserDefinition { get; }
        /// <summary>
        /// Looks up a server by name; several servers also have their own named properties.
        /// </summary>
        string GetServer(string serverName);
        string InstrumentDefinitionServerName { get; }
        string StreamingFiguresServerName { get; }
		string ClientsIPAddress {get; set;}
		
		//Transaction Management
		string NewClientOrderID { get; }
		string NewParentOrderID { get; }

        //IronX Trades
        bool ShowXConTrades { get; }
        List<string> HFTClients { get; }

        /// <summary>
        /// HasFeature and HasFeatureFlag take separate strings and are separate checks.
        /// </summary>
        bool HasFeature(string strFeature);

        bool HasFeatureFlag(string strFeatureFlag);

        //Show all MTF orders
        bool ShowAllMTF { get; }

        bool IsOpenOverrideEnabled(string exchangeId);

        //Override Clearing
        bool OverrideClearingAccounts { get; }

        //2FA
        bool IsTwoFactorAuthentication { get; set; }

        //Hedge Trade
        bool IsHedgeSuperUser { get; }

        void SetOrderID(int orderID);

        void SetQuoteID(int quoteID);

        /// <summary>
        /// Takes all exchanges as one string, while IsOpenOverrideEnabled answers for a single
        /// exchange id.
        /// </summary>
        void SetOpenOverrideExchanges(string exchanges);

        /// <summary>
        /// Takes clients as one string, while HFTClients exposes them as a list.
        /// </summary>
        void SetHFTClients(string hftClients);

        string Environment { get; set; }

        bool HasPermissionExposureHedge { get; }

        bool L2ResearchDisabled { get; }

        bool BalanceDisabled();
  }
}
