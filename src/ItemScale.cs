/*
 * Keeps one scale product record. The constructor calls Clear, which resets every field and sets
 * IdItem to -1, the unassigned marker that IsAssigned reads. Assign overwrites sale type, price,
 * price basis, units and description, but leaves IdItem and IsNegativePrice as they were.
 */
using System;
using System.Linq;
namespace VALTARA
{
    /// <summary>
    /// Το class του προϊόντος που ζυμώνεται με την παλάντζα.
    /// </summary>
    public class ItemScale
    {
        public ItemScale()
        { Clear(); }
        public void Clear()
        {
            this.Price=0;
            this.IsPrice100g=false;
            this.Description="";
            this.Units=0;
            this.SaleType=SaleType.ByWeight;
            this.IdItem=-1;
            this.IsNegativePrice=false;
        }
        /// <summary>
        /// Επιτυγχάνει τυφλή σύνδεση με τα στοιχεία του Stock!
        /// </summary>
        public int IdItem { get; set; }
        public int Price { get; set; }
        public bool IsPrice100g { get; set; }
        public string Description { get; set; }
        public int Units { get; set; }
        public SaleType SaleType { get; set; }
        public bool IsNegativePrice { get; set; }
        public bool IsAssigned { get { return IdItem!=-1; } }
        public void Assign(SaleType saleType, int price, bool isPrice100g,
            int units, string description)
        {
            this.SaleType=saleType;
            this.Price=price;
            if (saleType==SaleType.ByUnits) {
                // Clamps the count to 1–99, so 0 becomes 1 and 150 becomes 99.
                this.Units=Math.Min(99, Math.Max(1, units));
            } else {
                // Sales by weight keep no unit count.
                this.Units=0;
            }
            this.IsPrice100g=isPrice100g;
            this.Description=description;
        }
    }
}
