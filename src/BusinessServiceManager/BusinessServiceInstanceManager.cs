/*
 * Tears down the process-wide business service instances by calling each one's static
 * DisposeInstance in a fixed order, users and exchanges first and hierarchy last.
 */
#region using

using CALRIRIX.Business.Alerts;
using CALRIRIX.Business.Dictionary.Hierarchy;
using CALRIRIX.Business.Pricing;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;

#endregion using

namespace CALRIRIX.Business.BusinessServiceManager
{
    public static class BusinessServiceInstanceManager
    {
        public static void CleanUpBusinessServices()
        {
            // One try block covers every call, so an exception from any service skips the
            // disposals after it and is logged rather than rethrown to the caller.
            try
            {
                // User Manager
                UserDefinitionService.DisposeInstance();

                // Exchange
                ExchangeDefinitionService.DisposeInstance();

                // Alerts
                AlertsManager.DisposeInstance();

                // CurrencyExchange
                CurrencyExchange.DisposeInstance();

                // Order
                L2OrderManager.DisposeInstance();

                // Price
                PriceProvider.DisposeInstance();

                // Hierarchy
                HierarchyManager.DisposeInstance();
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, "Problem in Disposing of Business Services", e);
            }
        }
    }
}
