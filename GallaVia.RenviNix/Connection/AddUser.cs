/*
 * Registers an account by posting a form-encoded username, password, email and device uid to the
 * user-creation endpoint, whose address joins an environment-configurable host and a fixed path.
 * Create first validates the three text fields and calls CheckUsername.IsFree, and only then sends
 * the body. Read parses the XML reply into a Security object. The returned User wraps that object
 * and adds the caller's own name, password and email.
 */
using System;
using GallaVia.RenviNix.Model;
using System.IO;
using System.Net;
using GallaVia.RenviNix.Exceptions;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Globalization;
using GallaVia.RenviNix.Utilitys;
using System.Linq;

namespace GallaVia.RenviNix.Connection
{
    /// <summary>
    /// Registers a new account and returns a user holding the issued credentials.
    /// </summary>
    public class AddUser
    {
        /// <summary>
        /// Read once when the type initializes, so later changes to the variable are not seen. The
        /// value is joined to PATH with no separator, so a host must end with a slash, as the
        /// default does.
        /// </summary>
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const String PATH = "user/create/";

        private static Uri Url
        {
            get
            {
                // A new Uri is built on every access, using invariant culture so that formatting
                // does not depend on the machine's locale.
                return new Uri(String.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH));
            }
        }

        /// <summary>
        /// The device uid is neither checked nor escaped, unlike the other fields.
        /// </summary>
        public static User Create(String username, String password, String email, String deviceUid)
        {
            // Validation runs before the request object is created, so bad input sends nothing.
            if (String.IsNullOrWhiteSpace(username) || 
                String.IsNullOrWhiteSpace(password) || 
                String.IsNullOrWhiteSpace(email))
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var webRequest = WebRequest.Create(Url) as HttpWebRequest;

            try
            {
                // Checks the name is free before posting.
                CheckUsername.IsFree(username);

                var encoding = new UTF8Encoding();
                // Escaping keeps user text from splitting the form, for example a password "a&b"
                // is sent as "a%26b" instead of starting a new field.
                var postData = String.Format("username={0}&password={1}&email={2}&device_uid={3}", Uri.EscapeDataString(username), Uri.EscapeDataString(password), Uri.EscapeDataString(email), deviceUid);
                var data = encoding.GetBytes(postData);
                
                webRequest.Method = "POST";
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.Timeout = 100000;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength is the UTF-8 byte count, not the character count, for example "é"
                // is one character but two bytes.
                webRequest.ContentLength = data.Length;

                using (var stream = webRequest.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                // The reply supplies person id, device id and access code; the rest comes from the
                // arguments.
                User user;
                // GetResponse throws a WebException for non-success HTTP status codes, so Read
                // only sees replies the server accepted at the transport level.
                using (var response = webRequest.GetResponse())
                    user = new User(Read(response.GetResponseStream()));

                user.UserName = username;
                user.Password = password;
                user.Email = email;

                return user;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                webRequest = null;
            }
        }

        /// <summary>
        /// The reply must have a root element named user, otherwise First throws
        /// InvalidOperationException.
        /// </summary>
        private static Model.Security Read(Stream stream)
        {
            XDocument document = XDocument.Load(stream);
            var error =
                    from xml in document.Elements("user")
                    select (String)xml.Element("error");
            // Casting a missing element to String gives null, so null here means the reply carried
            // no error element.
            if (error.First() != null)
                throw new Exception(error.First().ToString());

            // Missing person_id, device_id or access_code elements make Value throw.
            var user =
             from xml in document.Elements("user")
             select new Model.Security(
                 XmlValueConverter.ToULong(xml.Element("person_id").Value), 
                 XmlValueConverter.ToInt(xml.Element("device_id").Value), 
                 xml.Element("access_code").Value);
            return user.First();
        }
    }
}
