/*
 * Extends Person with a serialized user name and security data that is fixed at construction,
 * while the password is excluded from serialization.
 */
using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model
{
    [DataContract]
    public class User : Person
    {
        [DataMember]
        private string userName;

        [DataMember]
        public readonly Security SecurityData;

        /// <summary>
        /// The getter prepends "h@" but the setter stores input unchanged, so writing back a read
        /// value such as "h@ann" makes the getter return "h@h@ann"; the serialized field holds the
        /// unprefixed name.
        /// </summary>
        public string UserName { get { return "h@" + this.userName; } set { userName = value; } }

        private string _password;
        [IgnoreDataMember]
        public string Password { get { return _password; } set { _password = value; } }
        
        public User(Security security)
        {
            this.SecurityData = security;
        }

        public User(ulong personId, string username)
        {
            this.SecurityData = new Security(personId);
            UserName = username;
        }
    }
}
