/*
 * Stores named tick matrices in one SQLite table, with one row per lower bound. TickMatrixDatabase
 * is a lazily created process-wide instance whose file lives at .\Config\<user
 * account>\.\TickMatrices\<Environment>\TickMatricesDB.s3db. Environment should therefore be set
 * before any query, since an unset value adds nothing to the path. Each public method opens a
 * fresh connection, hands it to a static method of TickMatrixDatabaseHelperMethods, and closes it
 * in finally. Failures are logged at debug level and become a false or null result instead of
 * being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary.RemoteConfigSystem;

namespace CALRIRIX.Business
{
    public class TickMatrixDatabase
    {
        private const string TICKMATRIX_DATABASE_PATH = @".\TickMatrices\";
        /// <summary>
        /// Guards creation of the single instance; taking the lock on every read keeps two threads
        /// from each building an instance.
        /// </summary>
        private static readonly object singletonPadlock = new object();
        private static TickMatrixDatabase instance;

        public static TickMatrixDatabase Instance
        {
            get
            {
                lock (singletonPadlock)
                {
                    // Uses lazy initialization.
                    if (instance == null)
                    {
                        instance = new TickMatrixDatabase();
                    }

                    return instance;
                }
            }
        }
        
        private readonly string dbDSFlag = "Data Source=";
        private readonly string dbFileName = "TickMatricesDB.s3db";
        private string dbBasePath;
        private string envPath;
        private object padLock = new object();

        /// <summary>
        /// Runs on first access of Instance, so the account name from RemoteConfigService is fixed
        /// into the path for the life of the process.
        /// </summary>
        private TickMatrixDatabase()
        {
            dbBasePath = this.dbBasePath = @".\Config\"
                + RemoteConfigService.Instance.GetUserAccount()
                + @"\" + TICKMATRIX_DATABASE_PATH;

            //make sure the TickMatrix directory exists
            if (!Directory.Exists(dbBasePath))
            {
                Directory.CreateDirectory(dbBasePath);
            }
        }

        /// <summary>
        /// Stores the environment subfolder name and creates that folder under the base path.
        /// GetConnection reads envPath on every call, so changing Environment redirects all later
        /// calls to another database file.
        /// </summary>
        private void SetEnvironmentPath(string environment)
        {
            envPath = environment;

            //create path for particular environment
            if (!Directory.Exists(dbBasePath + envPath))
            {
                Directory.CreateDirectory(dbBasePath + @envPath);
            }
        }

        public string Environment { get { return envPath; } set { SetEnvironmentPath(value); } }

        /// <summary>
        /// Opening a connection to a file that does not exist makes SQLite create an empty database
        /// there. The folders made by the constructor and SetEnvironmentPath must exist first.
        /// </summary>
        private SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(dbDSFlag + dbBasePath + envPath + @"\" + dbFileName);
        }

        /// <summary>
        /// Returns the helper's result, which is true only when at least one row changed. An
        /// exception from Open or from the update is logged and gives false.
        /// </summary>
        public bool UpdateTickMatrix(TickMatrixDatabaseRow tickMatrix)
        {
            bool retVal = true;
            SQLiteConnection cnn = this.GetConnection();

            try
            {
                cnn.Open();

                retVal = TickMatrixDatabaseHelperMethods.UpdateTickMatrix(cnn, tickMatrix);
            }
            catch (Exception err)
            {
                Logger.LogDebug("UpdateTickMatrix DB Exception", err);

                retVal = false;
            }
            finally
            {
                cnn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Creates the table if needed, then inserts every bound only when no row with this matrix
        /// name exists yet, so an existing matrix is never overwritten here. The result is that of
        /// the last insert: it is false when the name exists, when bounds is empty or when the
        /// final insert fails.
        /// </summary>
        public bool DBSaveTickMatrix(TickMatrixBoundsCollection bounds)
        {
            bool retVal = false;

            SQLiteConnection cnn = this.GetConnection();

            try
            {
                cnn.Open();

                // The column order here is what InsertTickMatrixDB's positional VALUES list and
                // the readers' column indexes 1 to 5 depend on.
                TickMatrixDatabaseHelperMethods.CreateTable(cnn, "TickMatrixBound", "ID INTEGER PRIMARY KEY, TickMatrixName TEXT, LowerBound DOUBLE, TickSize DECIMAL, Version TEXT, Deleted INTEGER", "");

                // A null result means no row carries this name, because the helper returns null on
                // an empty result set.
                TickMatrixBoundsCollection BoundByName = TickMatrixDatabaseHelperMethods.GetTickMatrixBoundsByName(cnn, bounds.TickMatrixName);
                //Only save if it did not exist
                if (BoundByName == null)
                {
                    foreach (TickMatrixBound bound in bounds.Bounds)
                    {
                        double lower = bound.Lower;
                        decimal increment = bound.TickSize;
                        string version = bound.Version;
                        // Bounds are always stored as not deleted, whatever their own Deleted flag
                        // says.
                        int deletedInt = 0;

                        retVal = TickMatrixDatabaseHelperMethods.InsertTickMatrixDB(cnn, bounds.TickMatrixName, lower, increment, version, deletedInt);
                    }
                }
            }
            catch (Exception err)
            {
                Logger.LogDebug("DBSaveTickMatrix DB Exception: ", err);
            }
            finally
            {
                cnn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Returns every row of every matrix sorted by name. It returns null when the table is
        /// empty or missing, or when the query fails.
        /// </summary>
        public List<TickMatrixDatabaseRow> GetAllTickMatrices()
        {
            List<TickMatrixDatabaseRow> retVal = null;

            SQLiteConnection cnn = this.GetConnection();

            try
            {
                cnn.Open();

                retVal = TickMatrixDatabaseHelperMethods.GetAllTickMatrices(cnn);
            }
            catch (Exception err)
            {
                Logger.LogDebug("GetAllTickMatrices DB Exception", err);
            }
            finally
            {
                cnn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Returns all rows for the name whatever their version. It returns null when there are
        /// none or the read fails; a missing table raises an SQLite error that ends up here as
        /// null.
        /// </summary>
        public TickMatrixBoundsCollection GetTickMatrix(string tickMatrixName)
        {
            TickMatrixBoundsCollection retVal = null;

            SQLiteConnection cnn = this.GetConnection();

            try
            {
                cnn.Open();

                retVal = TickMatrixDatabaseHelperMethods.GetTickMatrixBoundsByName(cnn, tickMatrixName);
            }
            catch (Exception err)
            {
                Logger.LogDebug("GetTickMatrix DB Exception", err);
            }
            finally
            {
                cnn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Works like GetTickMatrix, except that rows must also match the version string exactly.
        /// </summary>
        public TickMatrixBoundsCollection GetTickMatrixWithVersion(string tickMatrixName, string version)
        {
            TickMatrixBoundsCollection retVal = null;

            SQLiteConnection cnn = this.GetConnection();

            try
            {
                cnn.Open();

                retVal = TickMatrixDatabaseHelperMethods.GetTickMatrixBoundsByNameAndVersion(cnn, tickMatrixName, version);
            }
            catch (Exception err)
            {
                Logger.LogDebug("GetTickMatrix DB Exception", err);
            }
            finally
            {
                cnn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Deletes every row of the named matrix. Removing a name with no rows still returns true,
        /// since only an exception makes the result false.
        /// </summary>
        public bool DBRemoveTickMatrixByName(string tickMatrixName)
        {
            bool retVal = true;

            SQLiteConnection cnn = this.GetConnection();

            try
            {
                cnn.Open();

                TickMatrixDatabaseHelperMethods.RemoveTickMatrixByName(cnn, tickMatrixName);
            }
            catch (Exception err)
            {
                Logger.LogDebug("DBRemoveTickMatrixByName DB Exception", err);

                retVal = false;
            }
            finally
            {
                cnn.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Drops the whole table rather than deleting rows. The next DBSaveTickMatrix recreates it,
        /// and reads made before then return null.
        /// </summary>
        public bool DBRemoveAllTickMatrices()
        {
            bool retVal = true;

            SQLiteConnection cnn = this.GetConnection();

            try
            {
                cnn.Open();

                TickMatrixDatabaseHelperMethods.RemoveAllTickMatrix(cnn);
            }
            catch (Exception err)
            {
                Logger.LogDebug("DBRemoveAllTickMatrices DB Exception", err);

                retVal = false;
            }
            finally
            {
                cnn.Close();
            }

            return retVal;
        }
    }

    /// <summary>
    /// Static SQL operations that expect an already open connection and leave closing it to the
    /// caller.
    /// </summary>
    internal class TickMatrixDatabaseHelperMethods
    {
        /// <summary>
        /// Table name, columns and constraints are pasted into the SQL text as given. Constraints
        /// follow the columns with no separator, so a non-empty constraints string must start with
        /// its own comma.
        /// </summary>
        internal static void CreateTable(SQLiteConnection cnn, string tableName, string columns, string constraints)
        {
            using (DbTransaction trans = cnn.BeginTransaction())
            {
                using (DbCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = string.Format("CREATE TABLE IF NOT EXISTS {0} ({1}{2})", tableName, columns, constraints);
                    cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Inserts one bound row. It returns false only for an SQLiteException, which is logged;
        /// other exceptions reach the caller.
        /// </summary>
        internal static bool InsertTickMatrixDB(SQLiteConnection cnn, string tickMatrixName, double lowerBound, decimal tickSize, string version, int deleted)
        {
            bool retVal = true;

            using (DbCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "INSERT INTO TickMatrixBound VALUES(?, ?, ?, ?, ?, ?)";

                // A null ID lets SQLite assign the next rowid for the INTEGER PRIMARY KEY column.
                DbParameter dbKey = CreateDBParameter(cmd, "ID", null);
                DbParameter dbTickMatrix = CreateDBParameter(cmd, "TickMatrixName", tickMatrixName);
                DbParameter dbLowerBound = CreateDBParameter(cmd, "LowerBound", lowerBound);
                DbParameter dbTickSize = CreateDBParameter(cmd, "TickSize", tickSize);
                DbParameter dbVersion = CreateDBParameter(cmd, "Version", version);
                DbParameter dbDeleted = CreateDBParameter(cmd, "Deleted", deleted);

                // The unnamed ? placeholders are bound by position, not by SourceColumn, so
                // parameters must be added in table column order.
                cmd.Parameters.Add(dbKey);
                cmd.Parameters.Add(dbTickMatrix);
                cmd.Parameters.Add(dbLowerBound);
                cmd.Parameters.Add(dbTickSize);
                cmd.Parameters.Add(dbVersion);
                cmd.Parameters.Add(dbDeleted);

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException err)
                {
                    Logger.LogError("InsertTickMatrixDB Exception", err);

                    retVal = false;
                }

                return retVal;
            }
        }

        private static DbParameter CreateDBParameter(DbCommand dbCommand, string sourceColumn, object value)
        {
            DbParameter dbParam = dbCommand.CreateParameter();
            dbParam.SourceColumn = sourceColumn;
            dbParam.Value = value;
            return dbParam;
        }

        internal static void RemoveTickMatrixByName(SQLiteConnection cnn, string tickMatrixName)
        {
            using (SQLiteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "DELETE From TickMatrixBound WHERE TickMatrixName = (?)";

                DbParameter dbTickMatrixName = CreateDBParameter(cmd, "TickMatrixName", tickMatrixName);

                cmd.Parameters.Add(dbTickMatrixName);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns whatever ExecuteNonQuery reports for the DROP statement; DBRemoveAllTickMatrices
        /// ignores this value.
        /// </summary>
        internal static int RemoveAllTickMatrix(SQLiteConnection cnn)
        {
            int nChanged = 0;

            using (SQLiteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "DROP Table IF EXISTS TickMatrixBound";

                nChanged = cmd.ExecuteNonQuery();
            }

            return nChanged;
        }

        /// <summary>
        /// Builds the collection only when at least one row matches, so the caller gets null rather
        /// than an empty collection for an unknown name.
        /// </summary>
        internal static TickMatrixBoundsCollection GetTickMatrixBoundsByName(SQLiteConnection cnn, string tickMatrixName)
        {
            TickMatrixBoundsCollection content = null;

            using (SQLiteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "SELECT * From TickMatrixBound WHERE TickMatrixName = (?)";

                cmd.Parameters.Add(CreateDBParameter(cmd, "TickMatrixName", tickMatrixName));

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader != null && reader.HasRows)
                    {
                        content = new TickMatrixBoundsCollection(tickMatrixName);

                        while (reader.Read())
                        {
                            // Indexes 2 to 5 follow the CREATE TABLE order: LowerBound, TickSize,
                            // Version and Deleted. Index 0 is ID and index 1 is the name, which is
                            // already known.
                            double lowerBound = reader.GetDouble(2);
                            decimal tickSize = reader.GetDecimal(3);
                            string version = reader.GetString(4);
                            // Any non-zero Deleted value reads as true.
                            bool deleted = reader.GetInt32(5) == 0 ? false : true;

                            TickMatrixBound bound = new TickMatrixBound(lowerBound, tickSize, version);
                            bound.Deleted = deleted;

                            content.UpdateBoundsWith(bound);
                        }
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Matches both name and version exactly. SQLite column names are case-insensitive, so the
        /// lowercase version in the WHERE clause finds the Version column.
        /// </summary>
        internal static TickMatrixBoundsCollection GetTickMatrixBoundsByNameAndVersion(SQLiteConnection cnn, string tickMatrixName, string versionNumber)
        {
            TickMatrixBoundsCollection content = null;

            using (SQLiteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "SELECT * From TickMatrixBound WHERE TickMatrixName = (?) AND version = (?)";

                cmd.Parameters.Add(CreateDBParameter(cmd, "TickMatrixName", tickMatrixName));
                cmd.Parameters.Add(CreateDBParameter(cmd, "Version", versionNumber));

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader != null && reader.HasRows)
                    {
                        content = new TickMatrixBoundsCollection(tickMatrixName);

                        while (reader.Read())
                        {
                            double lowerBound = reader.GetDouble(2);
                            decimal tickSize = reader.GetDecimal(3);
                            string version = reader.GetString(4);
                            bool deleted = reader.GetInt32(5) == 0 ? false : true;

                            TickMatrixBound bound = new TickMatrixBound(lowerBound, tickSize, version);
                            bound.Deleted = deleted;

                            content.UpdateBoundsWith(bound);
                        }
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Turns every row into a TickMatrixDatabaseRow so the name travels with each bound. It
        /// returns null when the table has no rows.
        /// </summary>
        internal static List<TickMatrixDatabaseRow> GetAllTickMatrices(SQLiteConnection cnn)
        {
            List<TickMatrixDatabaseRow> retVal = null;

            using (SQLiteCommand cmd = cnn.CreateCommand())
            {
                cmd.CommandText = "SELECT * From TickMatrixBound ORDER BY TickMatrixName";

                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader != null && reader.HasRows)
                    {
                        retVal = new List<TickMatrixDatabaseRow>(reader.Depth);

                        while (reader.Read())
                        {
                            string tickMatrixName = reader.GetString(1);
                            double lowerBound = reader.GetDouble(2);
                            decimal tickSize = reader.GetDecimal(3);
                            string version = reader.GetString(4);
                            bool deleted = reader.GetInt32(5) == 0 ? false : true;

                            retVal.Add(new TickMatrixDatabaseRow(tickMatrixName, lowerBound, tickSize, version, deleted));
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// The WHERE clause matches on name only, so every row of that matrix receives the same
        /// LowerBound, TickSize, Version and Deleted values. It returns true if any row was
        /// affected, and false on no match or on an SQLiteException.
        /// </summary>
        internal static bool UpdateTickMatrix(SQLiteConnection cnn, TickMatrixDatabaseRow tickMatrix)
        {
            bool retVal = false;

            using (DbCommand cmd = cnn.CreateCommand())
            {
                string deleted = tickMatrix.Deleted ? "1" : "0";

                string query = "UPDATE TickMatrixBound SET LowerBound = (?), TickSize = (?), Version = (?), Deleted = (?) WHERE TickMatrixName = (?)";

                cmd.CommandText = query;

                cmd.Parameters.Add(CreateDBParameter(cmd, "LowerBound", tickMatrix.Lower));
                cmd.Parameters.Add(CreateDBParameter(cmd, "TickSize", tickMatrix.TickSize));
                cmd.Parameters.Add(CreateDBParameter(cmd, "Version", tickMatrix.Version));
                cmd.Parameters.Add(CreateDBParameter(cmd, "Deleted", deleted));
                cmd.Parameters.Add(CreateDBParameter(cmd, "TickMatrixName", tickMatrix.TickMatrixName));

                try
                {
                    int affectedRows = cmd.ExecuteNonQuery();

                    retVal = affectedRows > 0;
                }
                catch (SQLiteException err)
                {
                    Logger.LogError("UpdateTickMatrix Exception", err);
                }

                return retVal;
            }
        }
    }
}
