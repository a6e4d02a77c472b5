/*
 * Carries the outcome of a database creation to CreationDatabaseCompleted handlers: a success
 * flag, an error category and the exception, all fixed at construction. TestLocalConnection reads
 * TypeError to retry when the database already exists.
 */
using System;

namespace VALTARA
{
    public class DatabaseCreatedEventArgs : EventArgs
    {
        #region Constructors
        public DatabaseCreatedEventArgs(bool ok, Exception ex, TipoErrorSQL typeError)
        {
            this.Ok = ok;
            this.Error = ex;
            this.TypeError = typeError;
        }
        #endregion

        #region Properties
        public bool Ok
        {
            get;
            private set;
        }

        public TipoErrorSQL TypeError
        {
            get;
            private set;
        }

        public Exception Error
        {
            get;
            private set;
        }
        #endregion
    }
}
