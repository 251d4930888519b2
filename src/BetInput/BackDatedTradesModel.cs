using System;

namespace CALRIRIX.Business.BetInput
{
    /// <summary>
    /// What a back-dated trades controller reads and writes: whether the trade is back dated and
    /// the date and time it is booked at.
    /// </summary>
    public class BackDatedTradesModel
    {
        public BackDatedTradesModel()
        {
            BackdatedDateAndTime = DateTime.Now;
        }

        public bool IsBackDated { get; set; }

        public DateTime BackdatedDateAndTime { get; set; }
    }
}
