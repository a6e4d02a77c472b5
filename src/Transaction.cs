/*
 * Plain data holder for one sale transaction: amounts, tare, return and void marks, seller and
 * item ids, and a CRC value. It has no behaviour of its own and is carried by
 * SaleResult.Transaction.
 */
using System;

namespace VALTARA
{
    public class Transaction
    {
        public long IdTransaction { get; set; }
        public DateTime Date { get; set; }
        public decimal Weight { get; set; }
        public decimal Units { get; set; }
        public decimal Price { get; set; }
        public decimal Import { get; set; }
        public decimal Tare { get; set; }
        public bool IsReturn { get; set; }
        public bool IsVoid { get; set; }
        public int IdSeller { get; set; }
        public int IdItem { get; set; }
        public long CRC { get; set; }
    }
}
