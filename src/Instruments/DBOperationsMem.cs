/*
 * Keeps two prepared SQLite commands against an Instruments table, each built once on a connection
 * the caller supplies and reused by rebinding parameter values on every call. The search class
 * matches the search text as a prefix against several code columns and against bracketed Currency
 * values, and returns the hits as a one-table DataSet. The insert class writes one twelve-column
 * row by position and returns false instead of throwing when SQLite rejects it. Parameter values
 * live in fields shared across calls, so each instance serves one call at a time. Disposing either
 * class disposes only its command, never the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using Newtonsoft.Json;
using RestSharp;
using System.Data.SQLite;
using System.Xml.Serialization;
using System.IO.Compression;

namespace CALRIRIX.Business.Instruments
{
    #region DBOperationSelectOnSearchTermsMem

    /// <summary>
    /// Reusable prefix search over instruments; the command and its parameters are created once and
    /// only their values change per Select call.
    /// </summary>
    public class DBOperationSelectOnSearchTermsMem : IDisposable
    {
        private SQLiteCommand _cmd;
        private System.Data.Common.DbParameter _field1;
        private System.Data.Common.DbParameter _field2;
        private System.Data.Common.DbParameter _field3;
        private System.Data.Common.DbParameter _field4;
        private System.Data.Common.DbParameter _field5;
        private System.Data.Common.DbParameter _field6;

        public DBOperationSelectOnSearchTermsMem(SQLiteConnection cnn)
        {
            _cmd = cnn.CreateCommand();
            // Rows that are OTC with Currency exactly '[]' are always excluded, and a SecurityDesc
            // match counts only for rows whose IsFX is 'N'.
            _cmd.CommandText = "SELECT SymbolSfx, IsEquity, IsOTC, ID, InstrumentType, SecurityDesc From Instruments " +
                                            "WHERE ((NOT (IsOTC='Y' AND Currency='[]')) " +
                                            "AND (Symbol LIKE (@symbolParam) OR L2_RICCode LIKE (@l2_RICCodeParam) OR L2_RICCodeFutures LIKE (@l2_RICCodeFuturesParam) " +
                                                "OR L2_RICCodeMultileg LIKE (@l2_RICCodeMultilegParam) OR Currency LIKE (@currencyParam) " +
                                                "OR (SecurityDesc LIKE (@securityDescParam) AND IsFX='N'))) COLLATE NOCASE";

            // Parameters bind by the @ names in the SQL, so the order they are added in does not
            // matter here.
            _field1 = _cmd.CreateParameter(); _field1.SourceColumn = "Symbol";                 _field1.ParameterName = "@symbolParam";
            _field2 = _cmd.CreateParameter(); _field2.SourceColumn = "SecurityDesc";           _field2.ParameterName = "@securityDescParam";
            _field3 = _cmd.CreateParameter(); _field3.SourceColumn = "L2_RICCode";             _field3.ParameterName = "@l2_RICCodeParam";
            _field4 = _cmd.CreateParameter(); _field4.SourceColumn = "L2_RICCodeFutures";      _field4.ParameterName = "@l2_RICCodeFuturesParam";
            _field5 = _cmd.CreateParameter(); _field5.SourceColumn = "L2_RICCodeMultileg";     _field5.ParameterName = "@l2_RICCodeMultilegParam";
            _field6 = _cmd.CreateParameter(); _field6.SourceColumn = "Currency";               _field6.ParameterName = "@currencyParam";

            _cmd.Parameters.Add(_field1);
            _cmd.Parameters.Add(_field2);
            _cmd.Parameters.Add(_field3);
            _cmd.Parameters.Add(_field4);
            _cmd.Parameters.Add(_field5);
            _cmd.Parameters.Add(_field6);
        }

        public DataSet Select(string id)
        {
            // For id "VOD" every code column gets "VOD%", a starts-with match; any % or _ inside
            // id passes through and also acts as a LIKE wildcard.
            string idPerc = id + "%";
            _field1.Value = idPerc;
            _field2.Value = idPerc;
            _field3.Value = idPerc;
            _field4.Value = idPerc;
            _field5.Value = idPerc;
            // Currency is matched as containing "[" followed by the text, so id "EUR" becomes
            // "%[EUR%" and matches a value holding "[EUR" anywhere, not only at the start.
            _field6.Value = "%[" + id + "%";

            var adap = new SQLiteDataAdapter(_cmd);
            var ds = new DataSet();
            // The table starts with no columns; Fill creates them from the result set, so callers
            // read columns by the SELECT names.
            ds.Tables.Add();
            ds.EnforceConstraints = false;
            // Notifications and index upkeep are suspended while rows load and resumed by
            // EndLoadData; constraint checks are re-enabled only after the fill finishes.
            ds.Tables[0].BeginLoadData();
            adap.Fill(ds.Tables[0]);
            ds.Tables[0].EndLoadData();
            ds.EnforceConstraints = true;
            return ds;
        }

        /// <summary>
        /// Disposes only the command; the connection belongs to the caller and stays open.
        /// </summary>
        public void Dispose()
        {
            _cmd.Dispose();
        }
    }

    #endregion



    #region DBOperationInsert

    /// <summary>
    /// Reusable positional insert into Instruments; build it once per connection and call Insert
    /// for each row.
    /// </summary>
    public class DBOperationInsertMem : IDisposable
    {
        private System.Data.Common.DbCommand cmd;
        private System.Data.Common.DbParameter field1;
        private System.Data.Common.DbParameter field2;
        private System.Data.Common.DbParameter field3;
        private System.Data.Common.DbParameter field4;
        private System.Data.Common.DbParameter field5;
        private System.Data.Common.DbParameter field6;
        private System.Data.Common.DbParameter field7;
        private System.Data.Common.DbParameter field8;
        private System.Data.Common.DbParameter field9;
        private System.Data.Common.DbParameter field10;
        private System.Data.Common.DbParameter field11;
        private System.Data.Common.DbParameter field12;
        private System.Data.Common.DbParameter field13;
        private System.Data.Common.DbParameter field14;
        private System.Data.Common.DbParameter field15;
        private System.Data.Common.DbParameter field16;
        private System.Data.Common.DbParameter field17;
        private System.Data.Common.DbParameter field18;

        public DBOperationInsertMem(SQLiteConnection cnn)
        {
            cmd = cnn.CreateCommand();
            // The placeholders are positional, so the order of the Parameters.Add calls below must
            // match the table's column order.
            cmd.CommandText = "INSERT INTO Instruments VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";

            field1 = cmd.CreateParameter(); field1.SourceColumn = "ID";
            field2 = cmd.CreateParameter(); field2.SourceColumn = "Symbol";
            field3 = cmd.CreateParameter(); field3.SourceColumn = "L2_RICCode";
            field4 = cmd.CreateParameter(); field4.SourceColumn = "L2_RICCodeFutures";
            field5 = cmd.CreateParameter(); field5.SourceColumn = "L2_RICCodeMultileg";
            field6 = cmd.CreateParameter(); field6.SourceColumn = "Currency";
            field7 = cmd.CreateParameter(); field7.SourceColumn = "SecurityDesc";
            field8 = cmd.CreateParameter(); field8.SourceColumn = "IsFX";
            field9 = cmd.CreateParameter(); field9.SourceColumn = "IsOTC";
            field10 = cmd.CreateParameter(); field10.SourceColumn = "SymbolSfx";
            field11 = cmd.CreateParameter(); field11.SourceColumn = "L2_InstrumentType";
            field12 = cmd.CreateParameter(); field12.SourceColumn = "IsEquity";

            cmd.Parameters.Add(field1);
            cmd.Parameters.Add(field2);
            cmd.Parameters.Add(field3);
            cmd.Parameters.Add(field4);
            cmd.Parameters.Add(field5);
            cmd.Parameters.Add(field6);
            cmd.Parameters.Add(field7);
            cmd.Parameters.Add(field8);
            cmd.Parameters.Add(field9);
            cmd.Parameters.Add(field10);
            cmd.Parameters.Add(field11);
            cmd.Parameters.Add(field12);
        }

        /// <summary>
        /// Argument order differs from column order: instrumentType is bound to the eleventh
        /// placeholder and isEquity to the twelfth.
        /// </summary>
        public bool Insert(string id, string symbol, string l2RicCode, string l2RicCodeFutures, 
                            string l2RicCodeMultileg, string currency, string securityDesc, 
                            string isFX, string isOTC, string symSFX, string isEquity, string instrumentType)
        {
            var biReturn = true;

            field1.Value  = id;
            field2.Value  = symbol;
            field3.Value  = l2RicCode;
            field4.Value = l2RicCodeFutures;
            field5.Value = l2RicCodeMultileg;
            field6.Value = currency;
            field7.Value = securityDesc;
            field8.Value = isFX;
            field9.Value = isOTC;
            field10.Value = symSFX;
            field11.Value = instrumentType;
            field12.Value = isEquity;

            try
            {
                // Only SQLiteException is caught and logged; any other exception reaches the
                // caller.
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                Logger.LogDebug("DBOperationInsert Exception", ex);
                biReturn = false;
            }

            // True means the statement ran without a SQLite error, not that a particular number of
            // rows changed.
            return biReturn;
        }

    

        /// <summary>
        /// Releases the command only; the connection passed to the constructor is not closed.
        /// </summary>
        public void Dispose()
        {
            cmd.Dispose();
        }
    }

    #endregion

}
