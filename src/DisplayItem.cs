/*
 * Holds the item shown for sale and the rules for keeping or dropping its price, units and sale
 * type around a sale. BeginModeSold and EndModeSold bracket one sale. Begin may clear the item and
 * remember whether it was sold by units. A SetItem call in between records that a new item was
 * chosen, and End turns those private flags into an ActionAfterModelSold for the caller.
 * HasItemChanged compares the current id with the id seen at its previous call or at Clear.
 */
namespace VALTARA
{
    public class DisplayItem
    {
        #region Constants
        public enum ActionAfterModelSold
        {
            None,
            FixCurrentItem,
            ChangeToWeightMode
        }
        #endregion

        #region Private members
        /// <summary>
        /// Set by each BeginModeSold; unless it is true, EndModeSold always returns None.
        /// </summary>
        private bool clearAfterSale = false;
        /// <summary>
        /// True only between a BeginModeSold that cleared a by-units item and the next SetItem,
        /// EndModeSold or Clear.
        /// </summary>
        private bool pendingChangeToWeightMode = false;
        /// <summary>
        /// Set by SetItem while IsModeSold is true; it makes EndModeSold return FixCurrentItem when
        /// the sale was begun with clearing.
        /// </summary>
        private bool itemSeleccionadoAntesFinalizarVentaActual = false;
        private int lastIdItemAsigned = 0;
        #endregion

        #region Constructors
        public DisplayItem()
        {
            this.CurrentItem = new ItemScale();
            // CurrentItem must exist before Clear, which clears it and reads its id as the
            // baseline for HasItemChanged.
            this.Clear();
        }
        #endregion

        #region Properties
        public bool IsModeSold
        {
            get;
            private set;
        }

        public ItemScale CurrentItem
        {
            get;
            private set;
        }

        public bool IsItemFixed
        {
            get;
            set;
        }

        public bool IsPriceFixed
        {
            get;
            private set;
        }

        public bool AreUnitsFixed
        {
            get;
            private set;
        }
        #endregion

        #region Methods

        #region Modo vendido
        public void BeginModeSold(bool clearAfterSale)
        {
            this.IsModeSold = true;
            this.clearAfterSale = clearAfterSale;

            if (!this.IsItemFixed)
            {
                if (clearAfterSale)
                {
                    // Read before the item is cleared, so it reflects the sale type of the item
                    // that was being sold.
                    this.pendingChangeToWeightMode = this.CurrentItem.SaleType == SaleType.ByUnits;
                    this.CurrentItem.Clear();
                }
            }

            this.IsPriceFixed = false;
            this.AreUnitsFixed = false;
        }

        public ActionAfterModelSold EndModeSold()
        {
            this.IsModeSold = false;

            ActionAfterModelSold actionAfterSale = ActionAfterModelSold.None;

            // Example: BeginModeSold(true) on an unfixed by-units item followed by EndModeSold
            // gives ChangeToWeightMode. A SetItem in between gives FixCurrentItem instead, as does
            // a fixed item.
            if (this.clearAfterSale)
            {
                if (this.IsItemFixed || this.itemSeleccionadoAntesFinalizarVentaActual)
                {
                    actionAfterSale = ActionAfterModelSold.FixCurrentItem; 
                }
                else if(this.pendingChangeToWeightMode)
                {
                    actionAfterSale = ActionAfterModelSold.ChangeToWeightMode;
                }
            }

            // Reset so the next sale starts without leftovers; clearAfterSale is left for the next
            // BeginModeSold to overwrite.
            this.itemSeleccionadoAntesFinalizarVentaActual = false;
            this.pendingChangeToWeightMode = false;
            return actionAfterSale; 
        }
        #endregion

        /// <summary>
        /// Toggles between weight and units. ByUnits or Mixt becomes ByWeight with 0 units,
        /// ByWeight becomes ByUnits with 1 unit, and any other value is left unchanged.
        /// </summary>
        public void ChangeSaleType()
        {
            switch (this.CurrentItem.SaleType)
            {
                case SaleType.ByUnits:
                case SaleType.Mixt:
                    this.CurrentItem.SaleType = SaleType.ByWeight;
                    this.CurrentItem.Units = 0;
                    this.AreUnitsFixed = false;
                    this.CurrentItem.IsNegativePrice = false;
                    break;
                case SaleType.ByWeight:
                    this.CurrentItem.SaleType = SaleType.ByUnits;
                    this.CurrentItem.Units = 1;
                    this.CurrentItem.IsNegativePrice = false;
                    break;
                default:
                    break;
            }
        }

        public void FixPrice(int price)
        {
            this.IsPriceFixed = true;
            this.CurrentItem.Price = price;
        }

        public void FixUnits(int units)
        {
            // Units above zero are kept by SetItem until the next sale; a weight sale fixes none.
            this.AreUnitsFixed = units > 0;
            this.CurrentItem.Units = units;
            // Units above zero mean a by-units sale; 0 or a negative count switches to weight.
            this.CurrentItem.SaleType = units > 0 ? SaleType.ByUnits : SaleType.ByWeight;
        }

        public void SetItem(int idItem, int price, int units, bool isPrice100g, string description)
        {
            if (this.IsModeSold)
            {
                this.itemSeleccionadoAntesFinalizarVentaActual = true;
            }
            // A newly chosen item cancels any pending switch to weight mode.
            this.pendingChangeToWeightMode = false;
            this.CurrentItem.IdItem = idItem;
            // Price and units are kept when flagged as fixed; the id, description and per-100g
            // flag are always replaced.
            if (!this.IsPriceFixed)
            {
                this.CurrentItem.Price = price;
            }

            if (!this.AreUnitsFixed)
            {
                this.CurrentItem.Units = units;
                this.CurrentItem.SaleType = units > 0 ? SaleType.ByUnits : SaleType.ByWeight;
            }
            this.CurrentItem.Description = description;
            this.CurrentItem.IsPrice100g = isPrice100g;
        }

        public bool HasItemChanged()
        {
            // Reports each change once. With a last id of 0 and an IdItem of 7, the first call
            // returns true and the next returns false.
            bool hasItem = this.lastIdItemAsigned != this.CurrentItem.IdItem;
            this.lastIdItemAsigned = this.CurrentItem.IdItem;
            return hasItem;
        }

        public void Clear()
        {
            this.pendingChangeToWeightMode = false;
            this.itemSeleccionadoAntesFinalizarVentaActual = false;
            this.IsItemFixed = false;
            this.IsPriceFixed = false;
            this.AreUnitsFixed = false;
            this.IsModeSold = false;

            this.CurrentItem.Clear();

            this.lastIdItemAsigned = this.CurrentItem.IdItem;
        }
        #endregion
    }
}
