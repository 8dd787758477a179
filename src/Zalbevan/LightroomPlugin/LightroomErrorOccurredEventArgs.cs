/*
 * Event data that carries one error message, fixed at construction and exposed read-only.
 */
namespace Zalbevan.LightroomPlugin
{
    using System;

    public class LightroomErrorOccurredEventArgs : EventArgs
    {
        private readonly String _errorMessage;

        public String ErrorMessage => this._errorMessage;

        /// <summary>
        /// Stores the message as given; null is not rejected.
        /// </summary>
        public LightroomErrorOccurredEventArgs(String errorMessage)
                : base()
        {
            this._errorMessage = errorMessage;
        }
    }
}
