/*
 * Describes one account's details: identity and type, contact data, many money figures held as
 * strings, sub-account and linked-account lists, restriction and banner sections, site type flags
 * and activity dates. Some members are read-only and others settable. Two details can be compared
 * through IEquatable.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.BetInputAccountService;

namespace CALRIRIX.Business.AccountManagement
{
    public interface IAccountDetails : IEquatable<IAccountDetails>
    {
        bool IsEmptyAccount { get; }
        string LimitedRiskGainOrLoss { get; set; }
        string Introducer { get; set; }
        string Account { get; }
        string AccountType { get; }
        /// <summary>
        /// ClientAddress comes from the BetInputAccountService namespace imported above.
        /// </summary>
        ClientAddress Address { get; }
        string AccExec { get; set; }
        string AvailableFunds { get; set; }
        /// <summary>
        /// Four figures have a Pure twin, each its own string: AvailableFunds,
        /// TotalDepositRequired, TotalDepositLimit and TotalSurplusDeficit.
        /// </summary>
        string AvailableFundsPure { get; set; }
        string AvailableToWithdraw { get; set; }
        string Cash { get; set; }
        string CashRequiredAfter { get; set; }
        string CashRequiredBefore { get; set; }
        string COMStatus { get; set; }
        string CreditLimit { get; set; }
        string TelDay { get; set; }
        string Email { get; set; }
        string TelEve { get; set; }
        string TelMob { get; set; }
        string LimitedRiskDeposit { get; }
        string NonGuaranteedRiskDepositRequired { get; set; }
        string NonGuaranteedRiskGainOrLoss { get; set; }
        string OtherDepositRequired { get; set; }
        string OtherGainOrLoss { get; set; }
        string OwedDepositLimit { get; set; }
        string TotalAmountDue { get; set; }
        string TotalDepositRequired { get; set; }
        string TotalDepositRequiredPure { get; set; }
        string TotalDepositLimit { get; set; }
        string TotalDepositLimitPure { get; set; }
        string TotalGainOrLoss { get; set; }
        string TotalSurplusDeficit { get; set; }
        string TotalSurplusDeficitPure { get; set; }
        string WaivedDepositLimit { get; set; }
        string DateOfBirth { get; set; }
        string UOD { get; set; }
        string CashInTransit { get; set; }
        string Currency { get; set; }
        string WebSiteID { get; set; }
        /// <summary>
        /// Each Has flag sits beside the value it concerns: SubAccounts, LinkedAccounts or
        /// MasterLinkedAccount.
        /// </summary>
        bool HasSubAccounts { get; }
        List<string> SubAccounts { get; }
        /// <summary>
        /// Boolean companions to the string amounts TotalAmountDue, CashRequiredBefore,
        /// CashRequiredAfter and CashInTransit.
        /// </summary>
        bool IsTotalAmountDuePositive { get; }
        bool IsCashReqBeforePositive { get; }
        bool IsCashReqAfterPositive { get; }
        bool IsCashInTransitPositive { get; }
        bool HasLinkedAccount { get; }
        List<string> LinkedAccounts { get; }
        bool HasMasterLinkedAccount { get; }
        string MasterLinkedAccount { get; }
        /// <summary>
        /// These section strings and Banner are settable text blocks.
        /// </summary>
        string BlackSection { get; set; }
        string AccountTradingRestrictionsSection { get; set; }
        string ClientTradingRestrictionsSection { get; set; }
        string RedSection { get; set; }
        string GreenSection { get; set; }
        string Banner { get; set; }
        string ActivatedDate { get; }
        string FirstBetDate { get; }
        string LastBetDate { get; }
        string LiquidationLevel { get; }
        string RealisedPNL { get; }
        /// <summary>
        /// A string here, unlike the ClientSiteType enum on client accounts; SiteTypeFullText is a
        /// separate text member.
        /// </summary>
        string SiteType { get; }
        string DealingRuleGroup { get; set; }
        /// <summary>
        /// Read-only account-kind flags; nothing in this contract forces exactly one of them to be
        /// true.
        /// </summary>
        bool IsBettingAccount { get; }
        bool IsCFDAccount { get; }
        bool IsPhysicalAccount { get; }
        bool IsTALSANIAAccount { get; }
        string SiteTypeFullText { get; }
        string MTDExpectation { get; }
        string LifeExpectation { get; }
        string MTDCommission { get; }
        string LifeCommission { get; }
        string Alias { get; }
        string UnsettledCreditCash { get; }
        string UnsettledDebitCash { get; }
        bool IsMetaTraderAccount { get; }
        IEnumerable<string> CorporateActions { get; }
        string AccountFundingRestrictions { get; set; }
        string Name { get; }
        string LinkedCollateralAccount { get; }
        List<string> Exchanges { get; }
        string NegativeBalanceProtection { get; }
        string Label { get; }
        /// <summary>
        /// Nullable, so broker status may be true, false or unset.
        /// </summary>
        bool? IsBroker { get; set; }
    }
}
