/*
 * Holds one summary entry for a conversation with another person: their id, name, user name and
 * image URL, the last message's text and send time, message counts and whether they are a contact.
 * The data-contract attributes map each property to a camelCase key when serialized. Each property
 * simply reads or writes its private backing field, with no checks.
 */
using System;
using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model
{
  /// <summary>
  /// Only members marked with DataMember are serialized, and the Name given there is the wire key,
  /// so renaming a C# property keeps the format but editing a Name changes it.
  /// </summary>
  [DataContract]
  public class RecentMessage
  {
    private ulong _personId;

    [DataMember(Name = "personId")]

    public ulong PersonId
    {
      get { return _personId; }
      set { _personId = value; }
    }

    private string _name;

    [DataMember(Name = "name")]

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    private string _imageUrl;
    [DataMember(Name = "imageUrl")]

    public string ImageUrl
    {
      get { return _imageUrl; }
      set { _imageUrl = value; }
    }

    private string _lastMessage;

    [DataMember(Name = "lastMessage")]

    public string LastMessage
    {
      get { return _lastMessage; }
      set { _lastMessage = value; }
    }

    private DateTime _sentDateLastMessage;
    /// <summary>
    /// A missing key leaves this non-nullable DateTime at DateTime.MinValue after deserialization.
    /// </summary>
    [DataMember(Name = "sentDateLastMessage")]

    public DateTime SentDateLastMessage
    {
      get { return _sentDateLastMessage; }
      set { _sentDateLastMessage = value; }
    }


    private int _totalMessages;
    [DataMember(Name = "totalMessages")]

    public int TotalMessages
    {
      get { return _totalMessages; }
      set { _totalMessages = value; }
    }

    private int _totalMessagesNotRead;

    /// <summary>
    /// Nothing ties this count to TotalMessages, and the setter accepts any int.
    /// </summary>
    [DataMember(Name = "totalMessagesNotRead")]
    public int TotalMessagesNotRead
    {
      get { return _totalMessagesNotRead; }
      set { _totalMessagesNotRead = value; }
    }

    private bool _isContact;

    [DataMember(Name = "isContact")]
    public bool IsContact
    {
      get { return _isContact; }
      set { _isContact = value; }
    }

    private string _userName;
    [DataMember(Name = "userName")]

    public string UserName
    {
      get { return _userName; }
      set { _userName = value; }
    }

    /// <summary>
    /// The DataContract serializers don't call this constructor when deserializing, so setup added
    /// here would not run for deserialized instances.
    /// </summary>
    public RecentMessage()
    {
    }
  }
}
