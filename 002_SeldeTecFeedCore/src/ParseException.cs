/*
 * Feed parsing error, built from a message or wrapped around the exception that caused the
 * failure.
 */
using System;

namespace SeldeTec.FeedCore
{
    public class ParseException : Exception
    {
        public ParseException(string message)
            : base(message)
        {
        }

        public ParseException(Exception innerException)
            : base("Parse failure.", innerException)
        {
        }
    }
}
