/*
 * A ResultFunction for a sale that also records the machine name and the resulting Transaction.
 * Every constructor sets Terminal from Environment.MachineName.
 */
using System;


namespace VALTARA
{
    public class SaleResult : ResultFunction
    {
        public SaleResult(ResultFunction resultFunction)
            : base(resultFunction)
        {            
            Terminal = System.Environment.MachineName;
        }

        public SaleResult(Exception ex) : base(ex)
        {
            Terminal = System.Environment.MachineName;
        }

        /// <summary>
        /// Builds the result straight from an error code. Ok is true only for TypeScaleError.None,
        /// and the base default constructor has already set StackTrace to "".
        /// </summary>
        public SaleResult(TypeScaleError typeScaleError)
        {
            Ok = typeScaleError == TypeScaleError.None;
            Error = typeScaleError;
            errorExceptionMessage = "";
            Terminal = System.Environment.MachineName;
        }

        public string Terminal{ get; private set;}
        public Transaction Transaction { get; set; }
    }    
}
