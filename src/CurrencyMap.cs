/*
 * Loads currency definitions once from Currency.Config.xml beside the assembly and serves them by
 * numeric ID or by ISO code through a lazily created shared instance. The private constructor
 * resolves the path and calls LoadCurrencies, which walks each /Doc/Currencies/Currency element
 * through GetCurrencies and GetCurrency and fills two dictionaries that only the load writes. A
 * failure to locate or parse the file is logged, and the maps keep whatever was added before it,
 * so lookups still run but may find nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    public class CurrencyMap
    {
        private CurrencyMap()
        {
            try
            {
                Assembly currentAssembly = typeof(CurrencyMap).Assembly;
                string assemblyDirectory = Path.GetDirectoryName(currentAssembly.Location);
                // Without a directory nothing is loaded and both maps stay empty.
                if (string.IsNullOrEmpty(assemblyDirectory)) return;
                string source = Path.Combine(assemblyDirectory, "Currency.Config.xml");
                LoadCurrencies(source);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.ERROR, "Failed to locate currency configuration file.", ex);
            }
        }

        public static CurrencyMap Instance
        {
            get
            {
                // Double-checked locking: the unlocked check skips the lock once the map is built,
                // and the second check inside stops two threads that both saw null from building
                // it twice. The volatile field makes the published reference visible fully built.
                if (_instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new CurrencyMap();
                        }
                    }
                }
                return _instance;
            }
        }

        private void LoadCurrencies(string filename)
        {
            try
            {
                XPathDocument document = new XPathDocument(filename);
                XPathNavigator navigator = document.CreateNavigator();
                foreach (Currency currency in GetCurrencies(navigator))
                {
                    // A null from Currency.Create is skipped.
                    if (currency == null) continue;
                    // The first entry for an ID wins, so a later duplicate ID is ignored and never
                    // reaches the ISO-code map either.
                    if (_currencies.ContainsKey(currency.Id)) continue;
                    _currencies.Add(currency.Id, currency);
                    // The name map also keeps the first currency per ISO code, and keys compare
                    // case-sensitively, so "usd" and "USD" are different keys.
                    if(!_currenciesByName.ContainsKey(currency.IsoCode))
                        _currenciesByName.Add(currency.IsoCode, currency);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.ERROR, "Failed to load currencies.", ex);
            }
        }

        private static IEnumerable<Currency> GetCurrencies(XPathNavigator xPathNavigator)
        {
            XPathNodeIterator currencyIterator = xPathNavigator.Select("/Doc/Currencies/Currency");
            while (currencyIterator.MoveNext())
            {
                int currencyId;
                // Elements whose ID attribute is missing or not an integer are skipped, while
                // ID="12" gives 12. Iteration is lazy, so each element is read only as
                // LoadCurrencies consumes it.
                if (!int.TryParse(currencyIterator.Current.GetAttribute("ID", string.Empty), out currencyId)) continue;

                yield return GetCurrency(currencyId, currencyIterator.Current);
            }
        }

        private static Currency GetCurrency(int currencyId, XPathNavigator xPathNavigator)
        {
            String prefix = String.Empty;
            String postfix = String.Empty;
            String display = String.Empty;
            String symbol = String.Empty;
            bool isMinor = false;

            // Each known child element supplies its Data attribute and unknown names are ignored.
            // A repeated name overwrites the earlier value, and a missing Data attribute reads as
            // an empty string.
            XPathNodeIterator iterator = xPathNavigator.SelectChildren(XPathNodeType.Element);
            while(iterator.MoveNext())
            {
                XPathNavigator child = iterator.Current;
                if (child.Name == "Display")
                {
                    display = child.GetAttribute("Data", string.Empty);
                }
                else if (child.Name == "Symbol")
                {
                    symbol = child.GetAttribute("Data", string.Empty);
                }
                else if (child.Name == "Prefix")
                {
                    prefix = child.GetAttribute("Data", string.Empty);
                }
                else if(child.Name == "Postfix")
                {
                    postfix = child.GetAttribute("Data", string.Empty);
                }
                else if (child.Name == "Minor")
                {
                    // Only exactly "Y" marks a minor unit, so "y" or "Yes" give false.
                    isMinor = child.GetAttribute("Data", string.Empty) == "Y";
                }
            }
            return Currency.Create(currencyId, display, symbol, prefix, postfix, isMinor);
        }

        public Currency GetCurrency(int currencyId)
        {
            // An unknown ID returns Currency.Empty rather than null, unlike GetCurrencyByName.
            return _currencies.ContainsKey(currencyId) ? _currencies[currencyId] : Currency.Empty;
        }

        public Currency GetCurrencyByName(string name)
        {
            if (_currenciesByName.ContainsKey(name))
                return _currenciesByName[name];
            // A name not in the map returns null.
            return null;
        }

        
        private static volatile CurrencyMap _instance;
        private static readonly object InstanceLock = new object();

        private readonly Dictionary<int, Currency> _currencies = new Dictionary<int, Currency>();
        private readonly Dictionary<string, Currency> _currenciesByName = new Dictionary<string, Currency>(); 
    }
}
