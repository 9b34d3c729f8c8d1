/*
 * Wraps an inner exception raised during conversion to a config format, with an optional
 * caller-supplied message.
 */
using System;

namespace CommonMxCommunication.Exceptions
{
    public class ConvertingToConfigFormatException : Exception
    {
        public ConvertingToConfigFormatException(Exception e) : base(string.Empty, e)
        {
        }

        public ConvertingToConfigFormatException(string message, Exception e) : base(message, e)
        {
        }
    }
}
