/*
 * Exception type that only passes its message to the base Exception.
 */
namespace CalleRo.PCL.Exceptions
{
    using System;

    public class NoInternetConnectionException : Exception
    {
        public NoInternetConnectionException(string Message) : base(Message)
        {
        }
    }
}
