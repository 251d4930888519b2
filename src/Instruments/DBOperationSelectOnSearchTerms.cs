/*
 * Runs a case-insensitive prefix search against the SQLite Instruments table and returns the
 * matching rows in a DataSet. The constructor builds one parameterised command with seven
 * parameters on the connection it is given. Each Select call writes the search term into those
 * parameters and fills a fresh table. The command is reused across calls, so parameter values
 * persist between them. Dispose releases the command but leaves the connection to its owner.
 */
#region using


using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
#endregion

namespace CALRIRIX.Business.Instruments
{
    public class DBOperationSelectOnSearchTerms : IDisposable
    {
        #region Private Members
        private SQLiteCommand  _cmd;
        private DbParameter    _field1;
        private DbParameter    _field2;
        private DbParameter    _field3;
        private DbParameter    _field4;
        private DbParameter    _field5;
        private DbParameter    _field6;
        private DbParameter    _field7;
        #endregion

        #region Constructors

        public DBOperationSelectOnSearchTerms(SQLiteConnection cnn) 
        {
            // The query drops OTC rows whose Currency is exactly '[]'. It then matches the term
            // against the symbol, the three RIC columns, the MTF ticker, the currency or the
            // description. A description match only counts for rows with IsFX='N'.
            _cmd = cnn.CreateCommand();
            // Do not enclose %symbolParam% in quotes doing so will cause an empty set to be returned!!!
            _cmd.CommandText = @"SELECT Fields, SymbolSfx, IsEquity, IsOTC, ID, L2_InstrumentType, SecurityDesc From Instruments " +
                                @"WHERE ((NOT (IsOTC='Y' AND Currency='[]')) AND " +
                                @"(Symbol LIKE (@symbolParam) OR L2_RICCode LIKE (@l2_RICCodeParam) OR L2_RICCodeFutures LIKE (@l2_RICCodeFuturesParam) OR L2_RICCodeMultileg LIKE (@l2_RICCodeMultilegParam)  OR MTFTicker LIKE (@mtfTickerParam) OR Currency LIKE (@currencyParam) OR (SecurityDesc LIKE (@securityDescParam) AND IsFX='N'))) COLLATE NOCASE";

            // The parameter names bind these objects to the matching placeholders in the query,
            // and SourceColumn records which table column each one relates to.
            _field1 = _cmd.CreateParameter();
            _field1.SourceColumn = "Symbol";
            _field1.ParameterName = "@symbolParam";

            _field2 = _cmd.CreateParameter();
            _field2.SourceColumn = "SecurityDesc";
            _field2.ParameterName = "@securityDescParam";

            _field3 = _cmd.CreateParameter();
            _field3.SourceColumn = "L2_RICCode";
            _field3.ParameterName = "@l2_RICCodeParam";

            _field4 = _cmd.CreateParameter();
            _field4.SourceColumn = "L2_RICCodeFutures";
            _field4.ParameterName = "@l2_RICCodeFuturesParam";
   
            _field5 = _cmd.CreateParameter();
            _field5.SourceColumn = "L2_RICCodeMultileg";
            _field5.ParameterName = "@l2_RICCodeMultilegParam";

            _field6 = _cmd.CreateParameter();
            _field6.SourceColumn = "Currency";
            _field6.ParameterName = "@currencyParam";

            _field7 = _cmd.CreateParameter();
            _field7.SourceColumn = "MTFTicker";
            _field7.ParameterName = "@mtfTickerParam";
            
            // Parameters are added once here and reused by every Select, and only their values
            // change per call.
            _cmd.Parameters.Add(_field1);
            _cmd.Parameters.Add(_field2);
            _cmd.Parameters.Add(_field3);
            _cmd.Parameters.Add(_field4);
            _cmd.Parameters.Add(_field5);
            _cmd.Parameters.Add(_field6);
            _cmd.Parameters.Add(_field7);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Every field except Currency is matched as a prefix: id "VOD" becomes "VOD%", so
        /// "VODAFONE" matches but "XVOD" does not. Currency uses "%[VOD%", which matches a '['
        /// followed by the term anywhere in the column. An empty id gives "%", matching every
        /// non-null value. A '%' or '_' inside id acts as a wildcard.
        /// </summary>
        public DataSet Select(string id)
        {
            String compoundName1 = id + "%";
            _field1.Value = compoundName1;
            _field2.Value = compoundName1;
            _field3.Value = compoundName1;
            _field4.Value = compoundName1;
            _field5.Value = compoundName1;
            _field6.Value = "%[" + id + "%";
            _field7.Value = compoundName1;
 
            // The adapter runs the shared command, so the parameter values just set decide the
            // result.
            SQLiteDataAdapter ada = new SQLiteDataAdapter(_cmd);

            DataSet ds = new DataSet();
            ds.Tables.Add();
            // Constraint checking and load notifications are suspended while Fill adds rows, and
            // both are restored before the DataSet is returned.
            ds.EnforceConstraints = false;
            ds.Tables[0].BeginLoadData();

            ada.Fill(ds.Tables[0]);
            ds.Tables[0].EndLoadData();
            ds.EnforceConstraints = true;
            return ds;
        }

        #endregion

        #region Disposable
        /// <summary>
        /// Releases only the command, and the connection passed to the constructor is not closed
        /// here.
        /// </summary>
        public void Dispose()
        {
            _cmd.Dispose();
        }
        #endregion
    }
}
