/*
 * Holds the commission override chosen for an order: its type, an amount that starts at zero and a
 * comment that starts empty rather than null.
 */
namespace CALRIRIX.Business.OrderManager.CommissionOverride
{
    public class CommissionOverrideParams : ICommissionOverrideParams
    {
        private  double _commissionAmount;

        private  CommissionType _commissionType;

        public CommissionType CommissionType{get {return _commissionType; }set{_commissionType=value;}}
        public double CommissionAmount { get { return _commissionAmount; } set { _commissionAmount = value; } }

        private string _commissionComment = string.Empty;

        public string CommissionComment{get{return _commissionComment;} set{_commissionComment=value;}}
    }
}
