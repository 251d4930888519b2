/*
 * A scaled row that adds only a nested deal-state enum to the base row's behaviour.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    class SpreadsDERowObject : ScaledDERowObject
    {
        public enum SpreadsDealState { Closed, Call, Deal, Edit }

        public SpreadsDERowObject() : base()
        {
        }
    }
}
