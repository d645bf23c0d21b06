/*
 * An exception that carries only a message and an inner exception.
 */
using System;

namespace HelloDoor
{
    public class CustomException : Exception
    {
        public CustomException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
