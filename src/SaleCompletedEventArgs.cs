/*
 * Carries the SaleResult of one sale to SaleCompleted handlers; it is set only in the constructor
 * and cannot be changed afterwards.
 */
using System;

namespace VALTARA
{
    /// <summary>
    /// Argumentos asociados al evento SaleCompleted
    /// </summary>
    public class SaleCompletedEventArgs : EventArgs
    {
        #region Constructors
        public SaleCompletedEventArgs(SaleResult saleResult)
        {
            Result = saleResult;
        }
        #endregion

        #region Properties
        public SaleResult Result
        {
            get;
            private set;
        }
        #endregion
    }
}
