using System;
using System.Drawing;
using Selrefen.Objects;
using Selrefen.Common;
using Selrefen.Images;

namespace Selrefen.Notifications
{
    /// <summary>
    /// A notification about a user of the server.
    /// </summary>
    [Author(Authors.NateObnolia)]
    [CreationDate("12/18/2004")]
    public class UserNotificationMessage : NotificationBase
    {
        private int _UserId;
        private string _Message;
        private bool _Connected;
        private DateTime _Time;

        protected UserNotificationMessage() : base()
        {
        }

        public UserNotificationMessage(int userId, string message, string imageFileName, bool connected) : base()
        {
            this._UserId = userId;
            this._Message = message;
            this._Connected = connected;
            this._Time = DateTime.Now;

            this.LoadImage(imageFileName);
            if (this._Image == null)
            {
                this._Image = UnknownUser;
            }
        }

        public static Bitmap UnknownUser
        {
            get
            {
                return ImageManager.LoadImage("UnknownUser") as Bitmap;
            }
        }

        public int UserId
        {
            get { return this._UserId; }
        }

        public override string Message
        {
            get { return this._Message; }
        }

        public override string ActionMessage
        {
            get
            {
                if (!_Connected)
                {
                    return null;
                }

                return "Disconnect this person";
            }
        }

        public override DateTime Time
        {
            get { return this._Time; }
        }
    }
}
