using System;

using Selrefen.ObjectData;

namespace Selrefen.Garrilin
{
    public class UserAccountEventArgs : EventArgs
    {
        private UserAccount _Account;
        private bool _Connected;

        public UserAccountEventArgs(UserAccount account, bool connected)
        {
            _Account = account;
            _Connected = connected;
        }

        /// <summary>
        /// The user account whose interactivity has changed.
        /// </summary>
        public UserAccount Account
        {
            get { return _Account; }
        }

        /// <summary>
        /// Is the account connected or not?
        /// </summary>
        /// <remarks>
        /// If the account is not connected, it is most likely disconnected.
        /// </remarks>
        public bool Connected
        {
            get { return _Connected; }
        }
    }
}
