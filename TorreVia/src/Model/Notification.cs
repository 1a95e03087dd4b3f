using System;
using Newtonsoft.Json;
using TorreVia.Common.Utils;
using System.ComponentModel;
using TorreVia.Common.Constants;

namespace TorreVia.Model
{
    /// <summary>
    /// Corresponds to the NotificationDto object on the API side
    /// Property name might be inconsistent with the API, but get deserialized based on case-insenstive string matching
    /// For example, <see cref="NType"/> is actually type on the API side and couldn't use it here as it's a reserved keyword
    /// More details can be found here: https://www.newtonsoft.com/json/help/html/CaseInsensitiveDeserialization.htm
    /// </summary>
    public class Notification : INotifyPropertyChanged
    {
        /// <summary>
        /// Each setter also raises change events for the computed properties that read its field,
        /// so bound views refresh them. Add a name there when a new computed property depends on a
        /// field.
        /// </summary>
        private bool _isRead;
        private bool _isSelected;
        private string _id;
        private string _recipientId;
        private string _senderId;
        private Guid _siteId;
        private DateTime _createdOn;
        private string _nType;
        private string _nSubtype;
        private string _title;
        private string _content;
        private string _senderFirstName;
        private string _senderLastName;

        public string Id
        {
            get => _id;
            set
            {
                if (string.Equals(_id, value, StringComparison.Ordinal)) return;
                _id = value;
                NotifyPropertyChanged("Id");
            }
        }

        public string RecipientId
        {
            get => _recipientId;
            set
            {
                if (string.Equals(_recipientId, value, StringComparison.Ordinal)) return;
                _recipientId = value;
                NotifyPropertyChanged("RecipientId");
            }
        }

        public string SenderId
        {
            get => _senderId;
            set
            {
                if (string.Equals(_senderId, value, StringComparison.Ordinal)) return;
                _senderId = value;
                NotifyPropertyChanged("SenderId");
            }
        }

        /// <summary>
        /// A JSON null for the site id is turned into the default Guid, so notifications without a
        /// site still deserialize.
        /// </summary>
        [JsonConverter(typeof(NullToDefaultConverter<Guid>))]
        public Guid SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyPropertyChanged("SiteId");
            }
        }

        public DateTime CreatedOn
        {
            get => _createdOn;
            set
            {
                if (DateTime.Equals(_createdOn, value)) return;
                _createdOn = value;
                // The display date is derived from CreatedOn, so it is notified first.
                NotifyPropertyChanged("NotificationDateToDisplay");
                NotifyPropertyChanged("CreatedOn");
            }
        }

        public string NType
        {
            get => _nType;
            set
            {
                if (string.Equals(_nType, value, StringComparison.Ordinal)) return;
                _nType = value;
                // NType decides both IsSystem and NotificationType.
                NotifyPropertyChanged("IsSystem");
                NotifyPropertyChanged("NotificationType");
                NotifyPropertyChanged("NType");
            }
        }

        public string NSubtype
        {
            get => _nSubtype;
            set
            {
                if (string.Equals(_nSubtype, value, StringComparison.Ordinal)) return;
                _nSubtype = value;
                // NSubtype picks which text ListDisplayedText returns and also splits invitation
                // types.
                NotifyPropertyChanged("ListDisplayedText");
                NotifyPropertyChanged("NotificationType");
                NotifyPropertyChanged("NSubtype");
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                NotifyPropertyChanged("ListDisplayedText");
                NotifyPropertyChanged("Title");
            }
        }

        public string Content
        {
            get => _content;
            set
            {
                if (string.Equals(_content, value, StringComparison.Ordinal)) return;
                _content = value;
                NotifyPropertyChanged("ListDisplayedText");
                NotifyPropertyChanged("Content");
            }
        }

        public string SenderFirstName
        {
            get => _senderFirstName;
            set
            {
                if (string.Equals(_senderFirstName, value, StringComparison.Ordinal)) return;
                _senderFirstName = value;
                NotifyPropertyChanged("Initial");
                NotifyPropertyChanged("SenderFullName");
                // IsSystem depends on whether the sender first name is empty, so it is notified
                // here; the last name does not affect it.
                NotifyPropertyChanged("IsSystem");
                NotifyPropertyChanged("SenderFirstName");
            }
        }

        public string SenderLastName
        {
            get => _senderLastName;
            set
            {
                if (string.Equals(_senderLastName, value, StringComparison.Ordinal)) return;
                _senderLastName = value;
                NotifyPropertyChanged("Initial");
                NotifyPropertyChanged("SenderFullName");
                NotifyPropertyChanged("SenderLastName");
            }
        }

        /// <summary>
        /// The notification has been viewed and the status synced with backend
        /// </summary>
        public bool IsRead
        {
            get
            {
                return _isRead;
            }
            set
            {
                if (_isRead == value) return;
                _isRead = value;
                NotifyPropertyChanged("IsRead");
            }

        }

        public string NotificationDateToDisplay
        {
            get
            {
                var createdTime = CreatedOn;
                // ToLocalTime treats a Kind of Unspecified as UTC, so a value without a time zone
                // from the API is shifted into local time.
                createdTime = createdTime.ToLocalTime();
                return createdTime.ToLongDateString();
            }
        }

        /// <summary>
        /// Working model to hold currently selected status
        /// This is the status not accepted by the API yet
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public string Initial
        {
            get
            {
                // With no first name the avatar shows "?", even when a last name exists.
                if (string.IsNullOrEmpty(SenderFirstName)) return "?";

                // Gives one or two upper-case letters, e.g. "anna" and "lee" give "AL"; "anna"
                // alone gives "A".
                return string.IsNullOrEmpty(SenderLastName)
                    ? SenderFirstName.Substring(0, 1).ToUpper()
                    : SenderFirstName.Substring(0, 1).ToUpper() + SenderLastName.Substring(0, 1).ToUpper();
            }
        }

        /// <summary>
        /// When a part is null it becomes empty, so a missing last name leaves a trailing space.
        /// </summary>
        public string SenderFullName => SenderFirstName + " " + SenderLastName;

        public bool IsSystem
        {
            get
            {
                // Only invitation types can come from a person; they count as system when no
                // sender first name is present. All other types are always system.
                switch (NType)
                {
                    case "UserInvitation": // Specific site sharing and hub share invitation notifications share this activity code
                        return string.IsNullOrEmpty(SenderFirstName);

                    case "UserInvitationResponse": // Specific site sharing and hub share invitation responses share this activity code
                        return string.IsNullOrEmpty(SenderFirstName);

                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// This property is used for displaying notification messages in the list view
        /// ForgetMe relevant notifications includes site name in Title and don't want to show site name as primary displayed text
        /// </summary>
        public string ListDisplayedText
        {
            get
            {
                switch (NSubtype)
                {
                    case "ForgetMe":
                    case "ForgetMeError":
                    case "GeneralInfo":
                        return Title;

                    default:
                        return Content;
                }
            }
        }

        public NotificationType NotificationType
        {
            get
            {
                switch (NType)
                {
                    case "UserInvitation": // Specific site sharing and hub share invitation notifications share this activity code
                        // Any UserInvitation subtype other than SiteAccessInvitation, including
                        // null, is treated as a hub invitation.
                        if (NSubtype == "SiteAccessInvitation")
                        {
                            return NotificationType.SiteInvitation;
                        }
                        return NotificationType.HubInvitation;
                    case "UserInvitationResponse": // Specific site sharing and hub share invitation responses share this activity code
                        return NotificationType.UserInvitationResponse;

                    default:
                        return NotificationType.General;
                }
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the change event with the name given; the names are plain strings, so a renamed
        /// property needs its string updated too.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
