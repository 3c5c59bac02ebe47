/*
 * Represents a stored user account with a login name, an encrypted password, cell and email
 * contact details for notifications, and a collection of notification schedules. Setters change
 * state and call MarkDirty only when the new value differs. The Name setter calls FieldChanged
 * instead, because names are indexed and Find looks users up through that index. A shared Guest
 * account with primary key -1 is created on first use and put in the object cache, so later reads
 * return that same instance.
 */
using System;
using System.Text;

using Selrefen.Common;
using Selrefen.Objects;
using EmailAttachment = Selrefen.Notifications.EmailAttachmentType;

namespace Selrefen.ObjectData {
  [Author(Authors.IanD)]
  [CreationDate("10/17/2004")]
  [TypeAffinity("Users")]
	public class UserAccount: SerializableObject {
    /// <summary>
    /// Filled on first use by Guest, which checks this field first, then the cache, and only then
    /// creates a new account.
    /// </summary>
    private static UserAccount _Guest;

    /// <summary>
    /// Name lookups through Find ignore case, so "alice" finds an account named "Alice".
    /// </summary>
    [IndexField(typeof(CaseInsensitiveIndex))]
    private string _Name;
    /// <summary>
    /// An empty value means no password is set, and both validation methods then return false.
    /// </summary>
    private string _Password = "";
    private string _CellPhone;
    private CellProvider _Provider;
    private string _EmailAddress;
    private string _UserImageFileName = "";
    private int _AttachmentLimit;
    private EmailAttachment _Attachment;
    private bool _NotificationEnabled;
    private UserNotificationScheduleCollection _Schedules;

		/// <summary>
		/// Used by Guest. It creates only the schedule collection and does not call Activate, so
		/// the other fields keep their defaults.
		/// </summary>
		protected UserAccount() {
      _Schedules = new UserNotificationScheduleCollection(this);
		}

    public UserAccount(string name)
      : this(name, "", null, "")
    {
    }

		public UserAccount(string name, string cellPhone, CellProvider provider, string emailAddress) {
      _Schedules = new UserNotificationScheduleCollection(this);

			_Name = name;
      _CellPhone = cellPhone;
      _Provider = provider;
			_EmailAddress = emailAddress;
      _AttachmentLimit = 0;
      _Attachment = EmailAttachment.Image;
      _NotificationEnabled = true;
	    // Called last, once every field has its initial value.
	    Activate();
 		}

    public static UserAccount Guest {
      get {
        if (_Guest != null) return _Guest;

        _Guest = (UserAccount)ObjectCache.CacheForType(typeof(UserAccount)).Lookup(-1);
        if (_Guest != null) return _Guest;

        _Guest = new UserAccount();
        _Guest.SetPrimaryKey(-1);
        _Guest.Name = "Guest";
        ObjectCache.CacheForType(typeof(UserAccount)).Cache(_Guest);
        return _Guest;
      }
    }

    public bool IsGuest {
      // Compares against the shared Guest instance.
      get { return (this == Guest); }
    }

    public static int InvalidUserId {
      get { return -13; }
    }

    public static UserAccount Find(string name) {
      ObjectIndex idx = ObjectCache.CacheForType(typeof(UserAccount)).IndexForField("_Name");
      return (UserAccount)idx.LookupFirst(name);
    }

    public string Name {
      get { return _Name; }
      set { 
        if (value != _Name) {
          _Name = value;
          FieldChanged("_Name");
        }
      }
    }

    public bool ValidatePassword(string password) {
      // Requires a stored password, so an account without one never validates, not even against
      // "".
      return !Utils.IsEmpty(_Password) && (password == Password);
    }

    public bool ValidateEncryptedPassword(string password) {
      // Encrypts the decrypted plaintext with Utils.EncryptedPassword and compares the caller's
      // value to that result, not to _Password itself.
      return !Utils.IsEmpty(_Password) && (password == Utils.EncryptedPassword(Password));
    }

    public string Password {
      get { 
        // If decryption throws, the stored value is cleared without MarkDirty, and the account
        // then reads as having no password.
        try {
          return Encryption.Decrypt(_Password, "ENCRYPTION_KEY_PLACEHOLDER"); 
        } catch {
          _Password = "";
          return "";
        }
      }
      set { EncryptedPassword = Encryption.Encrypt(value, "ENCRYPTION_KEY_PLACEHOLDER"); }
    }

    public string EncryptedPassword {
      get { return _Password; }
      set { 
        _Password = value;
        MarkDirty();
      }
    }

    public bool IsPasswordSet {
      get { return !Utils.IsEmpty(_Password); }
    }

    public string CellPhone {
      get { return _CellPhone; }
      set {
        if (value != _CellPhone) {
          _CellPhone = value;
          MarkDirty();
        }
      }
    }

    public string StrippedCellNumber {
      get {
        // Keeps only numeric characters, so "(555) 123-4567" becomes "5551234567". _CellPhone must
        // not be null.
        StringBuilder builder = new StringBuilder(_CellPhone.Length);
        foreach (char c in _CellPhone) {
          if (Char.IsNumber(c))
            builder.Append(c);
        }
        return builder.ToString();
      }
    }

    public string FormattedCellAddress {
      get {
        if (_Provider == null)
          return null;
        else
          return string.Format(_Provider.AddressFormat, StrippedCellNumber);
      }
    }

    public CellProvider Provider {
      get { return _Provider; }
      set {
        if (value != _Provider) {
          _Provider = value;
          MarkDirty();
        }
      }
    }

    public string EmailAddress {
      get { return _EmailAddress; }
      set {
        if (value != _EmailAddress) {
          _EmailAddress = value;
          MarkDirty();
        }
      }
    }

    public int AttachmentLimit {
      get { return _AttachmentLimit; }
      set {
        if (value != _AttachmentLimit) {
          _AttachmentLimit = value;
          MarkDirty();
        }
      }
    }

    public EmailAttachment Attachment {
      get { return _Attachment;}
      set {
        if (value != _Attachment) {
          _Attachment = value;
          MarkDirty();
        }
      }
    }

    public bool NotificationEnabled {
      get { return _NotificationEnabled; }
      set {
        if (value != _NotificationEnabled) {
          _NotificationEnabled = value;
          MarkDirty();
        }
      }
    }

    public string UserImageFileName {
      get { return _UserImageFileName; }
      set {
        if (value != _UserImageFileName) {
          _UserImageFileName = value;
          MarkDirty();
        }
      }
    }

    protected override void OnDelete() {
      // Deleting an account also empties its schedules.
      _Schedules.Clear();
    }

    protected override int Compare(SerializableObject obj) {
      // A null name counts as empty, so it sorts before any non-empty name. The cast requires the
      // other object to be a UserAccount.
      string s1 = _Name == null ? "" : _Name;
      string s2 = ((UserAccount)obj)._Name;
      if (s2 == null) s2 = "";
      return s1.CompareTo(s2);
    }

    public UserNotificationScheduleCollection Schedules {
      get { return _Schedules; }
    }
  }
}
