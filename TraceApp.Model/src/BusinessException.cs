/*
 * Declares an exception type with no message or data, told apart from others only by its type.
 */
using System;

namespace TraceApp.Model
{
    public class BusinessException : Exception
    {
        public BusinessException()
        {

        }
    }
}
