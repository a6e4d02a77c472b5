/*
 * Carries the outcome of a password and key check. Every constructor starts RandomKey as an empty
 * string rather than null.
 */
using System;

namespace VALTARA
{
    public class PasswordResult : ResultFunction
    {
        public PasswordResult() : base()
        {
            this.RandomKey = "";   
        }
        public PasswordResult(Exception ex) : base(ex)
        {
            this.RandomKey = "";   
        }
        public PasswordResult(ResultFunction resultFunction) : base(resultFunction)
        {
            this.RandomKey = "";
        }


        public bool IsValidPassword { get; set; }
        public bool IsValidKey { get; set; }
        public string RandomKey { get; set; }
    }
}
