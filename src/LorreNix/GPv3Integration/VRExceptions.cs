/*
 * Declares two exception types that take only a message and pass it to the base Exception.
 */
using System;

namespace LorreNix.GPv3Integration
{
    public class InvalidTypeException : Exception
    {
        public InvalidTypeException(string message) : base(message)
        {

        }
    }

    public class InvalidParameterException : Exception
    {
        public InvalidParameterException(string message) : base(message)
        {
        }
    }
}
