/*
 * Maps source currency strings to numeric currency IDs read from the /Doc/Mapping/Map elements of
 * the same Currency.Config.xml beside the assembly, then resolves those IDs to Currency objects
 * through CurrencyMap.Instance. A lazily created shared instance loads the mapping once in its
 * constructor. Each Map element is parsed on its own, so one bad entry is logged and skipped
 * without stopping the rest. A lookup of a null or unknown string falls back to ID 0 before
 * CurrencyMap is asked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    public class CurrencyMappingFactory : ICurrencyMappingFactory
    {
        private CurrencyMappingFactory()
        {
            try
            {
                Assembly currentAssembly = typeof(CurrencyMappingFactory).Assembly;
                string assemblyDirectory = Path.GetDirectoryName(currentAssembly.Location);
                if (string.IsNullOrEmpty(assemblyDirectory)) return;
                string source = Path.Combine(assemblyDirectory, "Currency.Config.xml");
                LoadUniverseCurrencies(source);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.ERROR, "Failed to locate currency configuration file.", ex);
            }            
        }

        /// <summary>
        /// Uses the same double-checked lazy creation, backed by a volatile field, as
        /// CurrencyMap.Instance.
        /// </summary>
        public static CurrencyMappingFactory Instance
        {
            get
            {
                if(_instance == null)
                {
                    lock(InstanceLock)
                    {
                        if(_instance == null)
                        {
                            _instance = new CurrencyMappingFactory();
                        }
                    }
                }
                return _instance;
            }
        }
        
        private void LoadUniverseCurrencies(string filename)
        {
            try
            {
                XPathDocument document = new XPathDocument(filename);
                XPathNavigator navigator = document.CreateNavigator();
                ProcessUniverseCurrencies(navigator);
            }
            catch(Exception ex)
            {
                Logger.Log(LogLevel.ERROR, "Failed to load universe currencies.", ex);
            }
        }

        private void ProcessUniverseCurrencies(XPathNavigator pathNavigator)
        {
            XPathNodeIterator currencyIterator = pathNavigator.Select("/Doc/Mapping/Map");
            while(currencyIterator.MoveNext())
            {
                // The per-element try keeps one malformed Map from ending the loop.
                try
                {
                    XPathNavigator navigator = currencyIterator.Current;
                    // Process the universe currency
                    ProcessUniverseCurrency(navigator);
                }
                catch(Exception ex)
                {
                    Logger.Log(LogLevel.ERROR, "Failed to process universe currency.", ex);
                }
            }
        }

        private void ProcessUniverseCurrency(XPathNavigator navigator)
        {
            // Get Universe currency
            String src = navigator.GetAttribute("Src", string.Empty);
            // A missing or non-numeric ID throws here, before the duplicate check, and the caller
            // logs the error and skips the element.
            int id = Convert.ToInt32(navigator.GetAttribute("ID", string.Empty));
            // The first mapping for a Src wins and later duplicates are dropped. Src values
            // compare case-sensitively.
            if(_universeCurrencies.ContainsKey(src)) return;
            
            _universeCurrencies.Add(src, id);                 
        }

        public Currency GetCurrency(String universeCurrency)
        {
            // Null or unmapped input gives ID 0, so the result is whatever CurrencyMap holds under
            // 0, or Currency.Empty if it holds nothing there. For example, a Map with Src "X" and
            // ID "5" makes "X" resolve to currency 5.
            int currencyId = universeCurrency == null ? 0 : (_universeCurrencies.ContainsKey(universeCurrency) ? _universeCurrencies[universeCurrency] : 0);
            return CurrencyMap.Instance.GetCurrency(currencyId);
        }

        public String GetRealWorldCurrencySymbol(String value)
        {
            Currency currency = GetCurrency(value);
            if (currency == null)
                return string.Empty;
            string prefix = currency.Prefix;
            // Returns the currency's Prefix, or an empty string when the prefix is null or empty.
            // The Symbol value is not consulted.
            return !string.IsNullOrEmpty(prefix) ? prefix : string.Empty;
        }


        private static volatile CurrencyMappingFactory _instance;
        private static readonly object InstanceLock = new object();

        private readonly Dictionary<string, int> _universeCurrencies = new Dictionary<string, int>();
    }
}
