/*
 * Asks the server, through a form-encoded POST to user/contact/invite/, to e-mail an invitation
 * with a message to the given address, and reports whether it was sent. Invite builds and sends
 * the body, and Read interprets the XML reply. Read turns the server's "Email not sent" error into
 * false and any other error into an exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Globalization;

using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Utilitys;

namespace GallaVia.RenviNix.Connection
{
    public class InviteToContact
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"user/contact/invite/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        /// <summary>
        /// security, emailTo and message must all be non-blank, and languageCode defaults to en and
        /// is appended as given.
        /// </summary>
        public static bool Invite(Security security, string emailTo, string message, string languageCode = "en")
        {
            if (security == null || string.IsNullOrWhiteSpace(emailTo) || string.IsNullOrWhiteSpace(message))
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var buffer = new StringBuilder();

                buffer.Append(security.ToHttpParameter());
                buffer.AppendFormat("&to={0}", Uri.EscapeDataString(emailTo));
                buffer.AppendFormat("&msg={0}", Uri.EscapeDataString(message));
                buffer.AppendFormat("&language_code={0}", languageCode);

                byte[] postBytes = encoding.GetBytes(buffer.ToString());

                request.Method = "POST";
                // Turning off Expect: 100-continue sends the headers and the body together instead
                // of waiting for an interim reply first.
                request.ServicePoint.Expect100Continue = false;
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
        /// With no error, the result is the sent element read through XmlValueConverter.ToBool, so
        /// only the exact text y gives true. A missing sent element throws, and so does a reply
        /// whose root is not user.
        /// </summary>
        private static bool Read(System.IO.Stream stream)
        {
            var xml = XDocument.Load(stream);

            var errors = from element in xml.Elements("user") select element.Element("error");
            var error = errors.First();
            if (error != null)
            {
                if (error.Value != "Email not sent")
                    throw new Exception(error.Value);
                else
                    return false;
            }

            var results = from element in xml.Elements("user") select XmlValueConverter.ToBool(element.Element("sent").Value);

            return results.First();
        }
    }
}
