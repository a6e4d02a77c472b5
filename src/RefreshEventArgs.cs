/*
 * Carries the DisplayInfo passed to the constructor to event handlers; it can only be set there
 * and is returned exactly as given.
 */
using System;

namespace VALTARA
{
    /// <summary>
    /// Argumentos asociados al evento RefreshDisplaySale
    /// </summary>
    public class RefreshEventArgs : EventArgs
    {
        #region Constructors
        public RefreshEventArgs(DisplayInfo newDisplayInfo)
        {
            this.DisplayInfo = newDisplayInfo;
        }
        #endregion

        #region Properties
        public DisplayInfo DisplayInfo
        {
            get;
            private set;
        }
        #endregion
    }
}
