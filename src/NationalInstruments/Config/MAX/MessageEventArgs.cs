/*
 * Event arguments that carry a single text message, set once when constructed.
 */
using System;

namespace NationalInstruments.Config.MAX
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }
}
