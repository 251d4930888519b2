/*
 * Builds the commission override choices for a given CommissionOverrideMode, each a display name
 * paired with a CommissionType. The mode is treated as bit flags, so a combined mode gets the
 * choices of each of its parts.
 */
using System.Collections.Generic;


namespace CALRIRIX.Business.OrderManager.CommissionOverride
{
    public class Commission
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private CommissionType _value;
        public CommissionType Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }

    public class CommissionService : ICommissionService
    {

        /// <summary>
        /// A new list and new Commission objects are built on every call.
        /// </summary>
        public List<Commission> GetCommissionTypes(CommissionOverrideMode commissionOverrideMode)
        {
            List<Commission> commissionTypes = new List<Commission>();

            // The no-override choice comes first for every mode; a mode of zero yields only this
            // entry.
            Commission commission = new Commission();
            commission.Name = "No Comm. Override";
            commission.Value = CommissionType.NoCommissionOverride;
            commissionTypes.Add(commission);
            // Spread betting, CFD or both add the same three choices once. The choice shown as
            // Percentage carries CommissionType.BasisPoints.
            if ((commissionOverrideMode & (CommissionOverrideMode.SpreadBetting |
             CommissionOverrideMode.ContractForDifference)) != 0)
            {
                  commission = new Commission();
                 commission.Name = "Commission amount";
                commission.Value = CommissionType.CommissionAmount;
                commissionTypes.Add(commission);
                commission = new Commission();
                commission.Name = "Percentage";
                commission.Value = CommissionType.BasisPoints;
                commissionTypes.Add(commission);
                commission = new Commission();
                commission.Name = "Electronic template";
                commission.Value = CommissionType.ElectronicTemplate;
                commissionTypes.Add(commission);
            }
            // Cash equity choices follow any spread betting ones. For example, SpreadBetting |
            // CashEquity gives six entries, with no override first and Commission last.
            if ((commissionOverrideMode & CommissionOverrideMode.CashEquity) != 0)
            {
                commission = new Commission();
                commission.Name = "Commission and charges";
                commission.Value = CommissionType.OverrideCommissionAndCharges;
                commissionTypes.Add(commission);
                commission = new Commission();
                commission.Name = "Commission";
                commission.Value = CommissionType.OverrideCommission;
                commissionTypes.Add(commission);
            }
            return commissionTypes;
        }
    }
}
