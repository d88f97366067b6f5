using System;

namespace StdLib.Math
{
    public class MathException : Exception
    {
        public enum ExceptionTypes
        {
            Unspecifyed
        ,
            NaN
        ,
            Dim
        ,
            Indexing
        ,
            DivideByZero
        ,
            StateForOperation
        ,
            InputParam
        ,
            ZeroDet
        }

        ExceptionTypes _eExceptionType;

        public ExceptionTypes ExceptionType { get { return _eExceptionType; } }
        
        /// <summary>
        /// Only the message is carried over; the type stays at Unspecifyed, the default value.
        /// </summary>
        public MathException(Exception e) : base(e.Message) {} // recast constructor

        public MathException(string sMessage) : base(sMessage) { } // general constructor

        public MathException(string sMessage, ExceptionTypes eType) : base(sMessage) { _eExceptionType = eType; } // form-1 constructor (a constructor with type)

        /// <summary>
        /// sMessage is joined directly before e's message, and e's type is kept unchanged.
        /// </summary>
        public MathException(string sMessage, MathException e) : base(sMessage + e.Message) { _eExceptionType = e._eExceptionType; } // form-2 constructor (add the module name and pass type unchanged)
    }
}
