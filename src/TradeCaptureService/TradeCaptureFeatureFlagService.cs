using System;

namespace CALRIRIX.Business.TradeCaptureService
{
    /// <summary>
    /// Service that interrogates the feature flags of the user
    /// </summary>
    public class TradeCaptureFeatureFlagService
    {
        /// <summary>
        /// Returns whether the user has feature flag for trade reporting
        /// </summary>
        /// <param name="userManager">User manager to fetch the user's feature flags. Will default to the local UM singleton</param>
        public static Boolean HasFeatureFlag(IUserManager userManager = null)
        {
            // A null argument falls back to the process-wide user manager, which lets tests pass
            // their own.
            if (userManager == null)
                userManager = UserManager.Instance;

            return userManager.HasFeatureFlag("RestForTradeReportEnabled")
                ? true : false;
        }


        /// <summary>
        ///  Returns whether the user has feature flag for amending trade reports
        /// </summary>
        /// <param name="userManager">User manager to fetch the user's feature flags. Will default to the local UM singleton</param>
        public static Boolean HasFeatureFlagForAmend(IUserManager userManager = null)
        {
            if (userManager == null)
                userManager = UserManager.Instance;

            // Amending needs both flags; the trade report flag alone allows reporting but not
            // amending.
            return userManager.HasFeatureFlag("RestForTradeReportEnabled")
                && userManager.HasFeatureFlag("TradeReportAmendEnabled")
                ? true : false;
        }
    }
}
