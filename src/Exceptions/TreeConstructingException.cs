/*
 * Signals a failure while building a tree, optionally carrying the offset where it occurred and a
 * wrapped inner exception.
 */
using System;

namespace CommonMxCommunication.Exceptions
{
    public class TreeConstructingException : Exception
    {
        /// <summary>
        /// Stays 0 when a constructor without an offset is used, so zero alone cannot tell a
        /// missing offset from offset zero.
        /// </summary>
        public int Offset { get; set; }

        public TreeConstructingException(Exception e) : base(string.Empty, e)
        {
        }

        public TreeConstructingException(string message, Exception e) : base(message, e)
        {
        }

        public TreeConstructingException(string message, Exception e, int offset) : base(message, e)
        {
            Offset = offset;
        }

        public TreeConstructingException(string message, int offset) : base(message)
        {
            Offset = offset;
        }

        public TreeConstructingException(string message) : base(message)
        {
        }
    }
}
