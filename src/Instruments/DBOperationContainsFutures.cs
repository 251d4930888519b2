/*
 * Reports whether the SQLite Instruments table has any row whose future flag is 'Y'. The command
 * is built once in the constructor, Select can run it repeatedly, and Dispose releases it.
 */
using System;
using System.Data.SQLite;

namespace CALRIRIX.Business.Instruments
{
    public class DBOperationContainsFutures : IDisposable
    {
        private readonly SQLiteCommand _cmd;

        public DBOperationContainsFutures(SQLiteConnection cnn)
        {
            _cmd = cnn.CreateCommand();
            _cmd.CommandText = "SELECT COUNT(*) From Instruments WHERE IsFuture = 'Y'";
        }

        public bool Select()
        {
            // ExecuteScalar returns the row count, and any positive count means true.
            int count = Convert.ToInt32(_cmd.ExecuteScalar());
            return count > 0;
        }

        public void Dispose()
        {
            _cmd.Dispose();
        }
    }
}
