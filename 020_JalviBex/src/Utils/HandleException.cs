/*
 * Callback type that receives an exception raised by asynchronous work.
 */
using System;

namespace JalviBex.Utils
{
    public delegate void HandleException(Exception ex);
}
