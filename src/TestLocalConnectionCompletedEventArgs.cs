/*
 * Carries the outcome of a local connection test to event handlers: a success flag, a TipoErrorSQL
 * category and an optional exception, all fixed when the object is built.
 */
using System;
namespace VALTARA
{
    #region EventArgs
    public class TestLocalConnectionCompletedEventArgs : EventArgs
    {
        public TestLocalConnectionCompletedEventArgs(bool ok)
        {
            Ok = ok;
            Exception = null;
            // Without an explicit category, success maps to ConexionCorrecta and failure to
            // ConexionFallidaOtroError.
            TypeError = (ok?TipoErrorSQL.ConexionCorrecta:TipoErrorSQL.ConexionFallidaOtroError);
        }

        public TestLocalConnectionCompletedEventArgs(bool ok, TipoErrorSQL typeError, Exception ex)
        {
            Ok = ok;
            TypeError = typeError;
            Exception = ex;
        }

        public bool Ok { get; private set; }
        public TipoErrorSQL TypeError { get; private set; }
        public Exception Exception { get; private set; }
    }
    #endregion
}
