using CALRIRIX.Business.OrderManager;
using System;

namespace CALRIRIX.Business.BetInput
{
    /// <summary>
    /// Drives back-dated trade entry and raises show, hide and check events that a view subscribes
    /// to.
    /// </summary>
    public interface IBackDatedTradesController
    {
        /// <summary>
        /// Model that the controller reads from and writes to.
        /// </summary>
        void SetModel(BackDatedTradesModel model);

        void UpdateDateAndTime(DateTime date);

        /// <summary>
        /// Sets backdating visibility on view
        /// </summary>
        /// <param name="show">A value indicating whether the back dated trades dialog should be visible</param>
        void ChangeBackDatedState(bool show);

        /// <summary>
        /// The back-dated checkbox is shown or hidden according to the order type string.
        /// </summary>
        void UpdateBackDatedCheckboxVisibilityByOrderType(string orderType);

        void SetOrder(IL2Order_BetInput order);

        event EventHandler ShowBackDated;
        event EventHandler HideBackDated;
        event EventHandler CheckBackDated;
        event EventHandler UncheckBackDated;
        event EventHandler ShowDatePicker;
        event EventHandler HideDatePicker;

        IL2Order_BetInput Order { get; }
    }
}
