/*
 * Holds the session identity that the connection classes put at the start of their form bodies
 * through ToHttpParameter.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace GallaVia.RenviNix.Model
{
    /// <summary>
    /// The session that Logon or AddUser issues; every later call opens its body with it.
    /// </summary>
    [DataContract]
    public class Security
    {
        private ulong _personId;
        [DataMember]
        public ulong PersonId { get { return _personId; } set { _personId = value; } }

        private int _deviceId;
        [DataMember]
        public int DeviceId { get { return _deviceId; } set { _deviceId = value; } }

        private string _accessCode;
        [DataMember]
        public string AccessCode { get { return _accessCode; } set { _accessCode = value; } }

        public Security(ulong personId, int deviceId, string accessCode)
            : this(personId)
        {
            DeviceId = deviceId;
            AccessCode = accessCode;
        }

        /// <summary>
        /// Leaves DeviceId at 0 and AccessCode null, which ToHttpParameter renders as
        /// device_id=0&amp;access_code= with no value.
        /// </summary>
        public Security(ulong personId)
        {
            PersonId = personId;
        }

        public string ToHttpParameter()
        {
            // InvariantCulture fixes how the numbers are formatted. AccessCode is inserted without
            // escaping, e.g. person_id=7&device_id=2&access_code=abc.
            return string.Format(CultureInfo.InvariantCulture, "person_id={0}&device_id={1}&access_code={2}", PersonId, DeviceId, AccessCode);
        }
    }
}
