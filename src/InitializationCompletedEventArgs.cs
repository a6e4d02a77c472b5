/*
 * Wraps the ResultFunction describing how initialization ended, fixed at construction so
 * InitializationCompleted handlers only read it.
 */
using System;

namespace VALTARA
{
    /// <summary>
    /// Argumentos asociados al evento InitializationCompleted
    /// </summary>
    public class InitializationCompletedEventArgs : EventArgs
    {
        #region Constructors
        public InitializationCompletedEventArgs(ResultFunction resultInitialization)
        {
            Result = resultInitialization;
        }
        #endregion

        #region Properties
        public ResultFunction Result
        {
            get;
            private set;
        }
        #endregion
    }
}
