/*
 * Extends the priced position entry with deposit values and a margined flag, each stored as a
 * named attribute through the base GetAttribute/SetAttribute pair. It also ties the entry's
 * deposit subscription to its lifetime: Initialise registers the entry with
 * PositionDepositInjector after base setup, and Close removes it after base teardown.
 */
namespace CALRIRIX.Business.Positions.Decorators
{
    using CALRIRIX.Business.Positions.Injectors;
    using CALRIRIX.Business.Positions.Repository;
    using CALRIRIX.Business.Positions.XMLBinding;
    using CALRIRIX.Business.ScaleFactor;

    public class MarginedPosKeeperEntry : PricedPosKeeperEntry
    {
        public MarginedPosKeeperEntry(PosKeeperEntry baseData, IScaleFactorService scaleFactorService)
            : base(baseData, scaleFactorService)
        {
            // Both deposit attributes start at decimal.MaxValue, so a reader sees that value until
            // a deposit is set.
            Deposit = decimal.MaxValue;
            BaseCurrencyDeposit = decimal.MaxValue;
        }

        public decimal Deposit
        {
            get { return this.GetAttribute<decimal>("Deposit"); }
            set { this.SetAttribute<decimal>("Deposit", value); }
        }

        public decimal BaseCurrencyDeposit
        {
            get { return this.GetAttribute<decimal>("BaseCurrencyDeposit"); }
            set { this.SetAttribute<decimal>("BaseCurrencyDeposit", value); }
        }

        public bool IsMargined
        {
            get { return this.GetAttribute<bool>("IsMargined"); }
            set { this.SetAttribute<bool>("IsMargined", value); }
        }

        public override void Initialise()
        {
            base.Initialise();
            PositionDepositInjector.Instance.AddSubscriber(this);
        }

        public override void Close()
        {
            base.Close();
            PositionDepositInjector.Instance.RemoveSubscriber(this);
        }

        /// <summary>
        /// Returns zero at this level; because it is virtual, a subclass can supply its own size.
        /// </summary>
        public virtual decimal DepositSize { get { return decimal.Zero; } }
    }
}
