/*
 * Tells DisplayClick handlers which DisplayPart was clicked; the value is fixed when the arguments
 * are constructed.
 */
using System;

namespace VALTARA
{
    /// <summary>
    /// Argumentos asociados al evento DisplayClick
    /// </summary>
    public class DisplayClickEventArgs : EventArgs
    {
        #region Constructors
        public DisplayClickEventArgs(DisplayPart part)
        {
            this.Part = part;
        }
        #endregion

        #region Properties
        public DisplayPart Part
        {
            get;
            private set;
        }
        #endregion
    }
}
