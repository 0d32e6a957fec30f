/*
 * Models a notification for UI binding through ObservableObject: each setter skips unchanged
 * values and otherwise raises a property change. The raw "type" string drives Kind, which
 * ParseKind recomputes whenever KindString changes and which is not serialized. After Json.NET
 * populates an instance, FormatBackendEntity copies the first per-user read status into IsRead.
 * When pushToUsers has entries, that value therefore overrides the top-level isRead.
 */
using System;
using System.Collections.Generic;
using BaseTools.Core.Common;
using Newtonsoft.Json;

namespace Elvinia.Tickets.Data.Models
{
    public class Notification : ObservableObject
    {
        private int _id;
        private string _title;
        private string _message;
        private string _subjectId;
        private string _kindString;
        private NotificationKind _kind;
        private DateTimeOffset _sentDate;
        private string _image;
        private bool _isRead;

        private List<PushedToUserStatus> _pushedToUser;

        [JsonProperty("id")]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("title")]
        public string Title
        {
            get => _title;
            set
            {
                // String properties compare ordinally, so a change in letter case alone still
                // raises a notification.
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("message")]
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("subject")]
        public string SubjectId
        {
            get => _subjectId;
            set
            {
                if (string.Equals(_subjectId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subjectId = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("type")]
        public string KindString
        {
            get => _kindString;
            set
            {
                if (string.Equals(_kindString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _kindString = value;
                OnPropertyChanged();
                // Kind is updated after the KindString notification. Kind's setter skips equal
                // values, so a new string that maps to the same kind raises nothing for Kind.
                Kind = ParseKind(value);
            }
        }

        /// <summary>
        /// Excluded from JSON; KindString fills it through ParseKind.
        /// </summary>
        [JsonIgnore]
        public NotificationKind Kind
        {
            get => _kind;
            set
            {
                if (_kind == value)
                {
                    return;
                }

                _kind = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("sentDate")]
        public DateTimeOffset SentDate
        {
            get => _sentDate;
            set
            {
                // DateTimeOffset.Equals compares the instant, so the same moment given with
                // another offset counts as unchanged.
                if (_sentDate.Equals(value))
                {
                    return;
                }

                _sentDate = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("image")]
        public string Image
        {
            get => _image;
            set
            {
                if (string.Equals(_image, value, StringComparison.Ordinal))
                {
                    return;
                }

                _image = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("isRead")]
        public bool IsRead
        {
            get => _isRead;
            set
            {
                if (_isRead == value)
                {
                    return;
                }

                // Unlike the other setters, this one stores the value and notifies through
                // SetProperty.
                SetProperty(ref _isRead, value);
            }
        }

        [JsonProperty("pushToUsers")]
        public List<PushedToUserStatus> PushedToUser
        {
            get => _pushedToUser;
            set
            {
                // object.Equals on lists compares references, so assigning a different list with
                // the same items still counts as a change.
                if (Equals(PushedToUser, value))
                {
                    return;
                }

                _pushedToUser = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs after Json.NET populates the object. With a null or empty pushToUsers list, the
        /// top-level isRead value is kept. Only the first entry is read, so entries [true, false]
        /// give IsRead = true.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        internal void FormatBackendEntity(System.Runtime.Serialization.StreamingContext context)
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (PushedToUser != null && PushedToUser.Count > 0)
            {
                IsRead = PushedToUser[0].IsRead;
            }
        }

        private static NotificationKind ParseKind(string kindString)
        {
            // Uppercasing makes the match ignore case, so "movie_details" maps to Movie; null
            // stays null and falls to the default.
            kindString = kindString?.ToUpper();

            // Any string not listed below, including null, yields General.
            var kind = NotificationKind.General;
            switch (kindString)
            {
                case "MOVIE_DETAILS":
                    kind = NotificationKind.Movie;
                    break;
                case "EVENT_DETAILS":
                    kind = NotificationKind.Event;
                    break;
                case "CINEMA_DETAILS":
                    kind = NotificationKind.Cinema;
                    break;
            }

            return kind;
        }
    }

    /// <summary>
    /// Per-user delivery record; only its read status is mapped.
    /// </summary>
    public class PushedToUserStatus
    {
        [JsonProperty("readStatus")]
        public bool IsRead { get; set; }
    }
}
