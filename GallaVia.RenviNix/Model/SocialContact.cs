using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model
{
    /// <summary>
    /// One network through which a contact is reached, with the user name there.
    /// </summary>
    [DataContract]
    public class SocialContact
    {
        private ContactType _comType;
        [DataMember]
        public ContactType ComType { get { return _comType; } set { _comType = value; } }

        private string _userName;
        [DataMember]
        public string UserName { get { return _userName; } set { _userName = value; } }

        private string _comId;
        [DataMember]
        public string ComId { get { return _comId; } set { _comId = value; } }
    }
}
