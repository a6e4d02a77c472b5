/*
 * Wraps a port failure as an exception tagged with a TypeCOMPortException kind. It copies the
 * message of the given inner exception, plus the message of that exception's own inner exception,
 * and its stack trace into properties of its own.
 */
using System;

namespace VALTARA
{
    public class COMPortException : Exception
    {
        public COMPortException(TypeCOMPortException type) : this(null, type)
		{
		}

        public COMPortException(Exception innerException, TypeCOMPortException type)
        {           
            if(innerException != null)
            {
                Message = innerException.Message; 
               
                if(innerException.InnerException != null)
                {
                    Message += System.Environment.NewLine + innerException.InnerException.Message; 
                }

                StackTrace = innerException.StackTrace;                                            
            }

            Type = type;
        }

        public TypeCOMPortException Type { get; set; }
        /// <summary>
        /// Message and StackTrace hide the base members with new and are not virtual, so code
        /// holding this object as an Exception reads the base values, not these.
        /// </summary>
        new public string Message { get; private set; }
        new public string StackTrace { get; private set; }
    }
}
