/*
 * Defines what a commission override is made of: format strings for showing amounts, enums whose
 * Description attributes carry short codes, a flags enum for the product modes that allow
 * overrides, the parameters an override carries, and a service that lists commission choices for a
 * given mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CALRIRIX.Business.OrderManager.CommissionOverride
{
    public static class CommissionAmountStringFormat
    {
        public const string CommissionAmount = "0.00";
        /// <summary>
        /// This is a .NET custom format with at least two and at most six decimals, so 1.5 shows as
        /// "1.50" and 0.1234567 as "0.123457".
        /// </summary>
        public const string BasisPoints = "0.00####";
        public const string ElectronicTemplate = "0";
        public const string OverrideCommissionAndCharges = "0";
        public const string OverrideCommission = "0";
    }

    public enum CommissionCharges
    {
        [Description("B")]
        OverrideCommissionAndCharges,

        [Description("Y")]
        OverrideCommission,
    }

    public enum CommissionType
    {
        [Description("")]
        NoCommissionOverride,

        [Description("3")]
        CommissionAmount,

        [Description("2")]
        BasisPoints,

        [Description("E")]
        ElectronicTemplate,

        [Description("3")]
        OverrideCommissionAndCharges,

        [Description("3")]
        OverrideCommission
    }

    /// <summary>
    /// These are bit flags, so modes combine. For example, SpreadBetting | CashEquity is 5, and
    /// None (0) means that no mode is set.
    /// </summary>
    [Flags]
    public enum CommissionOverrideMode
    {
        None = 0,
        SpreadBetting = 1,
        ContractForDifference = 2,
        CashEquity = 4,
    };

    public interface ICommissionOverrideParams
    {
        CommissionType CommissionType { get; set; }
        double CommissionAmount { get; set; }
        string CommissionComment { get; set; }
    }

    public interface ICommissionService
    {
        List<Commission> GetCommissionTypes(CommissionOverrideMode commissionOverrideMode);
    }
}
