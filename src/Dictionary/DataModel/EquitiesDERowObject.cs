/*
 * Holds one equity row's fixed identity (symbol, name, ISIN, currency and optional expiry) as
 * plain data with no change notification. Only Symbol and IsPermissioned can change after
 * construction.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Dictionary.Interfaces;
using System;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    public class EquitiesDERowObject : ISymbolProvider 
    {
        private string _symbol;
        private string _name;
        private string _isin;
        private string _currency;
        /// <summary>
        /// Null when the instrument has no expiry date.
        /// </summary>
        private readonly DateTime? _expireDate;

        /// <summary>
        /// Values are stored as given without any checks, so null or empty strings pass straight
        /// through.
        /// </summary>
        public EquitiesDERowObject(string symbol, string name, string isin, string currency, DateTime? expireDate)
        {
            _symbol = symbol;
            _name = name;
            _isin = isin;
            _currency = currency;
            _expireDate = expireDate;
        }

        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }

        public string IsPermissioned { get; set; }
        public string Name => _name;
        public string ISIN => _isin;
        public string Currency => _currency;
        public DateTime? ExpireDate => _expireDate;
    }
}
