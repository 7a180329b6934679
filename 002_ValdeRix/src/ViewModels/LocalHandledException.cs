/*
 * Exception type offering only a parameterless constructor and a message constructor.
 */
using System;

namespace ValdeRix.ViewModels
{
    public class LocalHandledException : Exception
    {
        public LocalHandledException() { }
        public LocalHandledException(string message) : base(message) { }
    }
}
