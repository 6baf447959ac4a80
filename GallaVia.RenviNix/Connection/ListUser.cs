/*
 * Looks up users by username through a form-encoded POST to user/listusername/ and returns them as
 * User objects. List appends the escaped username to the security parameters and sends them. Read
 * throws on a server error element, and otherwise maps each person element under people to a User.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Net;
using System.Globalization;

using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Utilitys;

namespace GallaVia.RenviNix.Connection
{
    public class ListUser
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"user/listusername/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        /// <summary>
        /// Security must come from Logon.Authenticate; username is sent escaped, even when empty.
        /// </summary>
        public static IEnumerable<User> List(Security security, string username)
        {
            if (security == null)
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var buffer = new StringBuilder();

                buffer.Append(security.ToHttpParameter());
                buffer.AppendFormat("&username={0}", Uri.EscapeDataString(username));

                byte[] postBytes = encoding.GetBytes(buffer.ToString());

                request.Method = "POST";
                request.ServicePoint.Expect100Continue = false;
                // Timeout is in milliseconds, so a call waits up to 100 seconds for the response
                // before failing with a WebException.
                request.Timeout = 100000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;

                using (var requestStream = request.GetRequestStream())
                    requestStream.Write(postBytes, 0, postBytes.Length);

                using (var response = request.GetResponse())
                    return Read(response.GetResponseStream());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally { request = null; }
        }

        /// <summary>
        /// The root must be a user element, or First throws. The returned sequence is deferred, so
        /// person elements are read only when the caller enumerates it, and enumerating twice
        /// builds new User objects.
        /// </summary>
        private static IEnumerable<User> Read(System.IO.Stream stream)
        {
            var xml = XDocument.Load(stream);

            var error = (from element in xml.Elements("user") select element.Element("error")).First();
            if (error != null)
                throw new Exception(error.Value);

            // Every person element needs a person_id child, and an id that cannot be parsed
            // becomes 0. A missing username becomes an empty string through
            // XmlValueConverter.ToString.
            var results = from element in xml.Descendants("people").Elements("person")
                          select new User(XmlValueConverter.ToULong(element.Element("person_id").Value), XmlValueConverter.ToString(element.Element("username")));

            return results;
        }
    }
}
