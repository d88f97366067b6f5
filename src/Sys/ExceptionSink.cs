/*
 * Delegate type for a callback that receives an exception.
 */
using System;

namespace StdLib.Sys
{
    public delegate void ExceptionSink( System.Exception e );
}
