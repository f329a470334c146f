/*
 * ApplicationException carrying only a message; LogFileAccess and MediaManager throw it.
 */
using System;

namespace MHFSCV
{
    public class MessageException : ApplicationException
    {
        public MessageException(string _message) : base(_message) { }
    }
}
