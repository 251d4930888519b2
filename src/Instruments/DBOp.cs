using System.Collections.Generic;
using System.Linq;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Instruments
{
    #region DBOperationInsert class
    /// <summary>
    /// This class implements the command to insert instrument into database.
    /// This class will generally be accessed by calling DBOperationInsert constructor.
    /// </summary>
    /// <remarks>
    /// The Instantiated class is used to build SQLite command.
    /// </remarks>
    public class DBOperationInsert: System.IDisposable
    {
        #region Private fields declaration

        /// <summary>
        /// Private SQLite command engine.
        /// </summary>
        private  System.Data.Common.DbCommand           cmd;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field1;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field2;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field3;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field4;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field5;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field6;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field7;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field8;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private readonly System.Data.Common.DbParameter field9;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private readonly System.Data.Common.DbParameter field10;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field11;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field12;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field13;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field14;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field15;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field16;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field17;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field18;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field19;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field20;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field21;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field22;

        /// <summary>
        /// Private field engine.
        /// </summary>
        private  System.Data.Common.DbParameter         field23;
        #endregion

        #region Object constructor
        /// <summary>
        /// This constructor is used to build an insert command.
        /// </summary>
        /// <param name="cnn"> Should be the global variable of type System.Data.SQLite.SQLiteConnection </param>
        /// <remarks>
        /// See the main class description and the private field description above.
        /// </remarks>
        public DBOperationInsert(System.Data.SQLite.SQLiteConnection cnn)
        {
            cmd              =  cnn.CreateCommand();

            // The INSERT has no column list, so the placeholders bind by position to the table's
            // column order. There are 23 placeholders and 23 parameters, and adding or reordering
            // a column needs both this text and the Add sequence below changed together.
            cmd.CommandText  = "INSERT INTO Instruments VALUES(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?,?,?,?)";

            // The parameters are created once and reused by every Insert call. Each call
            // overwrites all 23 values, so nothing from an earlier row leaks into the next one.
            field1           =  cmd.CreateParameter( );
            field1.SourceColumn  = "ID";

            field2           =  cmd.CreateParameter( );
            field2.SourceColumn  = "Symbol";

            field3           =  cmd.CreateParameter( );
            field3.SourceColumn  = "SymbolSfx";

            field4           =  cmd.CreateParameter( );
            field4.SourceColumn  = "L2_InstrumentType";

            field5           =  cmd.CreateParameter( );
            field5.SourceColumn  ="SecurityID";

            field6           =  cmd.CreateParameter( );
            field6.SourceColumn  ="Currency";

            field7           =  cmd.CreateParameter( );
            field7.SourceColumn  ="SecurityDesc";

            field8           =  cmd.CreateParameter( );
            field8.SourceColumn  = "L2_RICCode";

            field9           =  cmd.CreateParameter( );
            field9.SourceColumn  = "L2_RICCodeFutures";

            field10          =  cmd.CreateParameter( );
            field10.SourceColumn = "L2_RICCodeMultileg";

            field11          =  cmd.CreateParameter( );
            field11.SourceColumn = "IsFuture";

            field12          =  cmd.CreateParameter( );
            field12.SourceColumn = "IsEquity";

            field13          =  cmd.CreateParameter( );
            field13.SourceColumn = "IsFX";
    
            field14          =  cmd.CreateParameter( );
            field14.SourceColumn = "IsOTC";
       
            field15          =  cmd.CreateParameter( );
            field15.SourceColumn = "IsRENVOLIO";

            field16          =  cmd.CreateParameter( );
            field16.SourceColumn = "VersionNum";
    
            field17          =  cmd.CreateParameter( );
            field17.SourceColumn = "SOR";

            field18          =  cmd.CreateParameter( );
            field18.SourceColumn = "TickMatrix";
    
            field19          =  cmd.CreateParameter( );
            field19.SourceColumn = "MTFTicker";

            field20          =  cmd.CreateParameter( );
            field20.SourceColumn = "SecurityStatus";

            field21          =  cmd.CreateParameter( );
            field21.SourceColumn = "IsOrderBook";

            field22          =  cmd.CreateParameter( );
            field22.SourceColumn = "IsQuoteBook";

            field23          =  cmd.CreateParameter( );
            field23.SourceColumn = "Fields";

            // The Add order decides binding, not SourceColumn, which only a data adapter reads.
            // field1 goes to the first table column and field23 to the last, so this sequence must
            // follow the table's column order exactly.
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
            cmd.Parameters.Add(field13);
            cmd.Parameters.Add(field14);
            cmd.Parameters.Add(field15);
            cmd.Parameters.Add(field16);
            cmd.Parameters.Add(field17);
            cmd.Parameters.Add(field18);
            cmd.Parameters.Add(field19);
            cmd.Parameters.Add(field20);
            cmd.Parameters.Add(field21);
            cmd.Parameters.Add(field22);
            cmd.Parameters.Add(field23);
        } 
        #endregion

        #region Insert method
        /// <summary>
        /// This method is used to insert a row into instruments data base table.
        /// </summary>
        /// <param name="id"> This string should provide implementer of CALRIRIX.Business.Instruments.Instrument interface </param>
        /// <param name="symbol"> This field should be provided by the business manager. To be preceeded with Exchange MIC by the exchange notifier </param>
        /// <param name="symbolSfx">This field should be provided by the business manager for the particular exchange.</param>
        /// <param name="l2InstrumentType">This field should be provided by the business manager. Once again. Blocks implementation at this stage.</param>
        /// <param name="securityId">ISIN</param>
        /// <param name="currency">Currency is originally given as a three letter code</param>
        /// <param name="securityDesc">Original record from the exchange</param>
        /// <param name="l2RicCode">This string will be provided by the CALRIRIX.Business.Instruments. It is to be evaluated from ISIN. 
        /// ISIN contains a locational character. The evaluation of RIC will be done via Linq.
        /// </param>
        /// <param name="l2RicCodeFutures">Same as above for futures</param>
        /// <param name="l2RicCodeMultileg">This string will need Instrument Browser implementation for multilegs to be used. With waiting for this implementation the field will just not be assigned with meaningful value for any futures instrument.</param>
        /// <param name="isFuture">Boolean condition to store security settlement type</param>
        /// <param name="isEquity">Boolean condition to store security trading method</param>
        /// <param name="isFX">Boolean condition to store security FIX trading method</param>
        /// <param name="isOTC">Boolean condition to store security FIX trading method</param>
        /// <param name="isRENVOLIO">Boolean condition to store security FIX trading method</param>
        /// <param name="version">Once again, it should be incremented by any manipulation in security status and by the suffix availability flag</param>
        /// <param name="sor">This string literal just adds a view how we process security on sells. Values assigned to this string should be "N" or "Y". And the string is optional.</param>
        /// <param name="tickMatrixName">Database dictionary of tick rules</param>
        /// <param name="mtfTicker">Insert ticker symbol to be passed to exchange as a symbol from trading code</param>
        /// <param name="securityStatus">This string is key operation indicator. Three basic statuses shold be indicated according to the following values:
        /// Values :
        /// N - for new instruments provided from FIX feed. Just created and not fully fullfiled.
        /// L - for loaded instruments, spootted by market notifications
        /// C - for confirmed instruments for trading in the future period.
        /// The business manager is the Master of the Instrument availability and it is passed to the exchange by trading extension.
        /// </param>
        /// <param name="isOrderBook">Boolean condition to store security FIX trading method</param>
        /// <param name="isQuoteBook">Boolean condition to store security FIX trading method</param>
        /// <param name="fields">This is the long string line as rendered by instrument classes</param>
        public bool Insert( string id,        string symbol,      string symbolSfx,       string l2InstrumentType,
                            string securityId,string currency,    string securityDesc,     string l2RicCode,             string l2RicCodeFutures,      string l2RicCodeMultileg,
                            bool   isFuture,  bool   isEquity,    bool   isFX,             bool   isOTC,                 bool   isRENVOLIO,               string version,
                            string sor,       string tickMatrixName, string mtfTicker,         string securityStatus,        bool   isOrderBook,           bool   isQuoteBook,
                            string fields
            )
        {
            // This stays true unless the insert throws a SQLiteException. A statement that
            // succeeds always returns true.
            var returnValue = true;

            field1.Value    =         id;
            field2.Value    =     symbol;
            field3.Value    =  symbolSfx;
            field4.Value    = l2InstrumentType;
            field5.Value    = securityId;
            field6.Value    = currency;
            field7.Value    = securityDesc;
            field8.Value    = l2RicCode;
            field9.Value    = l2RicCodeFutures;
            field10.Value   = l2RicCodeMultileg;

            // Flags are stored as the text "Y" or "N" rather than as numbers. Readers of these
            // columns must compare against those letters.
            field11.Value   = isFuture              ?   "Y"        :                 "N";
            field12.Value   = isEquity              ?   "Y"        :                 "N";
            field13.Value   = isFX                  ?   "Y"        :                 "N";
            field14.Value   = isOTC                 ?   "Y"        :                 "N";
            field15.Value   = isRENVOLIO               ?   "Y"        :                 "N";
                       
            field16.Value   =        version;
            field17.Value   =        sor;
            field18.Value   =        tickMatrixName;
            field19.Value   =        mtfTicker;
            field20.Value   =        securityStatus;
            field21.Value   = isOrderBook           ?   "Y"        :                 "N";
            field22.Value   = isQuoteBook           ?   "Y"        :                 "N";
            field23.Value   =        fields;

            // Only SQLiteException is turned into a false result, for example a constraint
            // violation on a duplicate row. Any other exception reaches the caller.
            try
            {
                 cmd. ExecuteNonQuery();
            }
            catch (System.Data.SQLite.SQLiteException ex)
              {
                  Logger.LogDebug("DBOperationInsert Exception", ex);
                  returnValue = false;
              }

            return returnValue;
        } 
        #endregion
   
        #region IDisposable interface implementation for DBOperationInsert class
        /// <summary>
        /// Disposing the command also releases the parameters bound to it. The connection passed to
        /// the constructor is not closed here.
        /// </summary>
        public void Dispose()
        {
            cmd.     Dispose();
        } 
        #endregion
    } 
    #endregion

    #region DBOperationDelete class
    /// <summary>
    /// This class wraps a single reusable DELETE keyed on ID. Callers own the instance and must
    /// dispose it.
    /// </summary>
    internal class DBOperationDelete: System.IDisposable
    {
        #region Private fields declaration
        private System.Data.Common.DbCommand        cmd;
        private   System.Data.Common.DbParameter             field1;
        #endregion

        #region Constructor
        public DBOperationDelete(System.Data.SQLite.SQLiteConnection cnn)
        {
            cmd              =  cnn.CreateCommand();

            cmd.CommandText  = "DELETE From Instruments WHERE ID = (?)";

            field1           =  cmd.CreateParameter( );
            field1.SourceColumn  = "ID";

            cmd.Parameters.Add(field1);
        } 
        #endregion

        #region Delete method
        public bool Delete(string id)
        {
            field1.Value    =         id;
          
            // Exceptions from the delete are not caught here and reach the caller.
            int deleted     = cmd.ExecuteNonQuery();

            // Did we find anything?
            return (deleted > 0);
        } 
        #endregion

        #region IDisposable interface implementation for DBOperationDelete class
        public void Dispose()
        {
            cmd.        Dispose();
        } 
        #endregion
    } 
    #endregion

    #region DBOperationSelectOnID class
    /// <summary>
    /// This class is dealing with selection of instrument by its ID
    /// </summary>
    /// <remarks>
    /// Required parameters as supplied to the constructor:
    /// System.Data.SQLite.SQLiteConnection - A valid SQLite connection should be supplied. Here the left and right backets are quotes, but the typed symbol in equ number 34 (ansi)
    /// e.g used statement of class System.Data.Common.DataAdapter "SELECT * From Instruments WHERE ID = (`@param1')
    /// </remarks>
    public class DBOperationSelectOnID: System.IDisposable
    {
        #region Private constant and instances
        private   System.Data.SQLite.SQLiteCommand _cmd;
        private   System.Data.Common.DbParameter _field1;
        private   System.Data.Common.DbParameter _field2;

        #endregion

        #region Constructor

        /// <summary>
        /// This form binds only the ID parameter and leaves _field2 null. Use it only with
        /// Select(string).
        /// </summary>
        public DBOperationSelectOnID(System.Data.SQLite.SQLiteConnection cnn)
        {
            _cmd                     =  cnn.CreateCommand();

            _cmd.CommandText         =  "SELECT Fields From Instruments WHERE ID = (?)";

            _field1                  =  _cmd.CreateParameter( );
            _field1.     SourceColumn= "ID";

            _cmd.Parameters.Add(_field1);
        }

        /// <summary>
        /// The exchange argument is not stored. Its value is supplied later through Select(id,
        /// exchange).
        /// </summary>
        public DBOperationSelectOnID(System.Data.SQLite.SQLiteConnection cnn, string exchange)
        {
            _cmd = cnn.CreateCommand();

            _cmd.CommandText = "SELECT Fields From Instruments WHERE ID = (?) AND SYMBOLSFX = (?)";

            _field1 = _cmd.CreateParameter();
            _field1.SourceColumn = "ID";

            _field2 = _cmd.CreateParameter();
            _field2.SourceColumn = "SYMBOLSFX";

            _cmd.Parameters.Add(_field1);
            _cmd.Parameters.Add(_field2);
        } 
        #endregion

        public string Select(string id)
        {
            _field1.Value    =         id;
          
            // ExecuteScalar returns the Fields column of the first matching row, or null when no
            // row matches. If several rows share an ID, only the first one is returned.
            var result     = _cmd.ExecuteScalar();
            // The result is null both when no row matches and when Fields holds NULL or a value
            // that is not text. Callers cannot tell these cases apart.
            var strResult  = result as string;

            return strResult;
        }

        /// <summary>
        /// Call this only on an instance built with the two-argument constructor, because only that
        /// constructor creates _field2.
        /// </summary>
        public string Select(string id, string exchange)
        {
            _field1.Value = id;
            _field2.Value = exchange;

            var result = _cmd.ExecuteScalar();
            var strResult = result as string;

            return strResult;
        }

        #region IDisposable interface implementation for DBOperationSelectOnID class
        public void Dispose()
        {
            _cmd.        Dispose();
        } 
        #endregion
    } 
    #endregion

    #region DBOperationSelectOnISIN class
    /// <summary>
    /// This class is dealing with selection of instrument by its ISIN data
    /// </summary>
    /// <remarks>
    /// Required parameters as supplied to the constructor:
    /// System.Data.SQLite.SQLiteConnection - A valid SQLite connection should be supplied. Here the left and right backets are quotes, but the typed symbol in equ number 34 (ansi)
    /// e.g used statement of class System.Data.Common.DataAdapter "SELECT * From Instruments WHERE ID = (`@param1')
    /// </remarks>
    public class DBOperationSelectOnISIN: System.IDisposable
    {
        #region Private constant and instances
        private   System.Data.SQLite.SQLiteCommand _cmd;
        private   System.Data.Common.DbParameter _field1;

        #endregion

        #region Constructor

        public DBOperationSelectOnISIN(System.Data.SQLite.SQLiteConnection cnn)
        {
            _cmd                     =  cnn.CreateCommand();

            _cmd.CommandText         =  "SELECT Fields From Instruments WHERE SecurityID = (?)";

            _field1                  =  _cmd.CreateParameter( );
            _field1.     SourceColumn= "SecurityID";

            _cmd.Parameters.Add(_field1);
        } 
        #endregion
        public string Select(string id)
        {
            _field1.Value    =         id;
          
            // Only the first row matching the ISIN is returned, even when several instruments
            // share it.
            var result     = _cmd.ExecuteScalar();
            var strResult  = result as string;

            return strResult;
        }

        #region IDisposable interface implementation for DBOperationSelectOnISIN class
        public void Dispose()
        {
            _cmd.        Dispose();
        } 
        #endregion
    } 
    #endregion

    #region DBOperationSelectOnSymbolBegining class
    /// <summary>
    /// This class is dealing with all instruments that start from a given symbol
    /// </summary>
    /// <remarks>
    /// Required parameters as supplied to the constructor:
    /// System.Data.SQLite.SQLiteConnection - A valid SQLite connection should be supplied. Here the left and right backets are quotes, but the typed symbol in equ number 34 (ansi)
    /// e.g used statement of class System.Data.Common.DataAdapter "SELECT * From Instruments WHERE ID = (`@param1')
    /// </remarks>
    public class DBOperationSelectOnSymbolBegining: System.IDisposable
    {
        #region Private constant and instances
        private   System.Data.SQLite.SQLiteCommand _cmd;
        private   System.Data.Common.DbParameter _field1;

        #endregion

        #region Constructor

        public DBOperationSelectOnSymbolBegining(System.Data.SQLite.SQLiteConnection cnn)
        {
            _cmd                     =  cnn.CreateCommand();

            // SQLite LIKE ignores case for ASCII letters by default, so "vod" finds the same rows
            // as "VOD".
            _cmd.CommandText         =  "SELECT Fields From Instruments WHERE Symbol LIKE (?)";

            _field1                  =  _cmd.CreateParameter( );
            _field1.     SourceColumn= "Symbol";

            _cmd.Parameters.Add(_field1);
        } 
        #endregion

        public List<string> Select(string id)
        {
            // The value is matched as a prefix. For example, "VOD" becomes "VOD%" and matches
            // "VOD" and "VODA". A "%" or "_" inside id also acts as a wildcard. An empty id, or a
            // null one (null + "%" gives "%"), matches every row.
            _field1.Value    =         id+"%";
          
            var instList = new List<string>();

            // The using block closes the reader before the method returns, so the command can run
            // again on the next call.
            using (var reader = _cmd.ExecuteReader(System.Data.CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    var res   = reader.GetValue(0);
                    var inst  = res as string;

                    // Rows whose Fields value is NULL or not text are skipped. The list may
                    // therefore be shorter than the number of matching rows, and it is empty when
                    // nothing matches, never null.
                    if (inst != null) instList.Add(inst);
                }
            }
            return instList;
        }

        #region IDisposable interface implementation for DBOperationSelectOnSymbolBegining class
        public void Dispose()
        {
            _cmd.Dispose();
        } 
        #endregion
    } 
    #endregion

    #region DBOperationSelectOnSymbolSfx class
    /// <summary>
    /// This class is dealing with all instruments that have a given symbol suffix
    /// </summary>
    /// <remarks>
    /// Required parameters as supplied to the constructor:
    /// System.Data.SQLite.SQLiteConnection - A valid SQLite connection should be supplied. Here the left and right backets are quotes, but the typed symbol in equ number 34 (ansi)
    /// e.g used statement of class System.Data.Common.DataAdapter "SELECT * From Instruments WHERE ID = (`@param1')
    /// </remarks>
    public class DBOperationSelectOnSymbolSfx: System.IDisposable
    {
        #region Private constant and instances
        private   System.Data.SQLite.SQLiteCommand _cmd;
        private   System.Data.Common.DbParameter _field1;

        #endregion

        #region Constructor

        public DBOperationSelectOnSymbolSfx(System.Data.SQLite.SQLiteConnection cnn)
        {
            _cmd                     =  cnn.CreateCommand();

            _cmd.CommandText         =  "SELECT Fields From Instruments WHERE SymbolSfx = (?)";

            _field1                  =  _cmd.CreateParameter( );
            _field1.     SourceColumn= "SymbolSfx";

            _cmd.Parameters.Add(_field1);
        } 
        #endregion

        public List<string> Select(string id)
        {
            // This is an exact match, unlike the prefix search, so the whole suffix must be given.
            _field1.Value    =         id;
          
            var instList = new List<string>();

            using (var reader = _cmd.ExecuteReader(System.Data.CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    var res   = reader.GetValue(0);
                    var inst  = res as string;

                    // As in the prefix search, only text values are kept, and no match gives an
                    // empty list.
                    if (inst != null) instList.Add(inst);
                }
            }
            return instList;
        }

        #region IDisposable interface implementation for DBOperationSelectOnSymbolSfx class
        public void Dispose()
        {
            _cmd.Dispose();
        } 
        #endregion
    } 
    #endregion

    /// <summary>
    /// This pairs a pending operation with the instrument it applies to. Both are fixed at
    /// construction.
    /// </summary>
    internal class DBOp
    {
        private readonly StoredInstrument _theInst;
        private readonly Operation _theOp;

        public DBOp(Operation op, StoredInstrument inst)
        {
            _theOp = op;
            _theInst = inst;
        }

        public Operation Op { get { return _theOp; } }
        public StoredInstrument Inst { get { return _theInst; } }

        /// <summary>
        /// The ID is read from the instrument each time the property is accessed, so a null
        /// instrument throws here rather than in the constructor.
        /// </summary>
        public string Id {get {return _theInst.Key; } }
    }
}
