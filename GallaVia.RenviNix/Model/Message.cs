/*
 * Holds one chat message as a data contract: sender and recipient ids, text, chat room, dates,
 * attached file links and delivery flags. Every serialized value sits in a private field behind a
 * property. The delivery flags can be set only through the full constructor, and Status is
 * computed from them rather than stored. Constructors chain through the id and creation date
 * constructor, except the typing-indicator one.
 */
using System;
using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model
{
    [DataContract]
    public class Message
    {
        private ulong _id;
        [DataMember]
        public ulong Id { get { return _id; } set { _id = value; } }

        private ulong _from;
        [DataMember]
        public ulong From { get { return _from; } set { _from = value; } }

        private ulong _to;
        [DataMember]
        public ulong To { get { return _to; } set { _to = value; } }

        private string _text;
        [DataMember]
        public string Text { get { return _text; } set { _text = value; } }

        private ContactType _comType;
        [DataMember]
        public ContactType ComType { get { return _comType; } set { _comType = value; } }

        private int _chatRoomId;
        [DataMember]
        public int ChatRoomId { get { return _chatRoomId; } set { _chatRoomId = value; } }

        private int _siteTo;
        [DataMember]
        public int SiteTo { get { return _siteTo; } set { _siteTo = value; } }

        private DateTime _createdDate;
        [DataMember]
        public DateTime CreatedDate { get { return _createdDate; } set { _createdDate = value; } }

        private DateTime _sentDate;
        [DataMember]
        public DateTime SentDate { get { return _sentDate; } set { _sentDate = value; } }
        
        private bool _read;
        /// <summary>
        /// Read and Pushed have private setters, so outside this class the only way to give them a
        /// value is the eleven-argument constructor.
        /// </summary>
        [DataMember]
        public bool Read { get { return _read; } private set { _read = value; } }

        private bool _pushed;
        [DataMember]
        public bool Pushed { get { return _pushed; } private set { _pushed = value; } }

        private bool _private;
        [DataMember]
        public bool Private { get { return _private; } set { _private = value; } }

        private bool _userIsTyping;
        /// <summary>
        /// Has no DataMember attribute, so a data contract serializer leaves it out and a
        /// deserialized message reads false here.
        /// </summary>
        public bool UserIsTyping { get { return _userIsTyping; } private set { _userIsTyping = value; } }

        /// <summary>
        /// Read outranks Pushed, which outranks Sent. With Read and Pushed both true the result is
        /// Read, with only Pushed it is Pushed, and with neither it is Sent. It is not serialized,
        /// so it is recomputed from the two flags after deserialization.
        /// </summary>
        public MessageStatusType Status
        {
            get
            {
                MessageStatusType r = MessageStatusType.Sent;
                if (Pushed) r = MessageStatusType.Pushed;
                if (Read) r = MessageStatusType.Read;
                
                return r;
            }
            
        }

        private string _fileurl;
        [DataMember]
        public string FileUrl { get { return _fileurl; } set { _fileurl = value; } }

        private string _fileThumbUrl;
        [DataMember]
        public string FileThumbUrl { get { return _fileThumbUrl; } set { _fileThumbUrl = value; } }

        private FileContentType _fileContent;
        [DataMember]
        public FileContentType FileContent { get { return _fileContent; } set { _fileContent = value; } }

        public Message(ulong id, DateTime createdDate)
        {
            this.Id = id;
            this.CreatedDate = createdDate;

        }

        /// <summary>
        /// Chains to the id and date constructor first, then fills every other member except
        /// ComType, ChatRoomId, SiteTo, Private and UserIsTyping, which keep their defaults.
        /// </summary>
        public Message(ulong id, DateTime createdDate, DateTime sentDate, ulong personTo, string message, ulong personFrom, bool read, bool pushed, string fileUrl, string fileThumUrl, FileContentType fileContent)
            : this(id, createdDate)
        {
            SentDate = sentDate;
            To = personTo;
            Text = message;
            From = personFrom;
            Read = read;
            Pushed = pushed;
            FileUrl = fileUrl;
            FileThumbUrl = fileThumUrl;
            FileContent = fileContent;

        }
        /// <summary>
        /// Adds only the two person ids on top of the base constructor; text, dates beyond
        /// creation, flags and file fields stay at their defaults.
        /// </summary>
        public Message(ulong id, DateTime createdDate, ulong personFrom, ulong personTo)
            : this(id, createdDate)
        {
            To = personTo;
            From = personFrom;
        }

        /// <summary>
        /// Does not chain, so Id is 0 and CreatedDate is the default DateTime; only the typing flag
        /// carries a value.
        /// </summary>
        public Message(bool userIsTyping)
        {
            UserIsTyping = userIsTyping;
        }
    }
}
