/*
 * Marks a conversation with one person as read up to the current moment. SetRead posts the
 * security parameters, the other person's id and a Unix-time cutoff as a form body. Read checks
 * the XML reply and throws if it carries an error element.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using GallaVia.RenviNix.Utilitys;

namespace GallaVia.RenviNix.Connection
{
    /// <summary>
    /// Marks messages with one person as read.
    /// </summary>
    public class SetReadMessage
    {
        /// <summary>
        /// Joined to PATH with no separator, so a host must end with a slash, as the default does.
        /// </summary>
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const String PATH = "msg/saw/";

        private static Uri Url
        {
            get
            {
                return new Uri(String.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH));
            }
        }

        /// <summary>
        /// Zero for the other person's id is rejected as missing.
        /// </summary>
        public static Boolean SetRead(Model.Security security, UInt64 idPersonTo)
        {
            if (idPersonTo == 0)
                throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

            // The id check comes first, so a rejected call never creates a request.
            var webRequest = WebRequest.Create(Url) as HttpWebRequest;

            try
            {
                var encoding = new UTF8Encoding();
                // Security parameters come first, so each later field starts with an ampersand,
                // for example "&person_to=42&up_to=" followed by the converted time.
                var builder = new StringBuilder(security.ToHttpParameter());
                builder.AppendFormat("&person_to={0}", idPersonTo);
                // The cutoff is the device's local time now, converted to Unix time, so messages
                // up to this moment are marked read.
                builder.AppendFormat("&up_to={0}", UnixTimeConverter.DateTimeToUnixTime(DateTime.Now));
                var data = encoding.GetBytes(builder.ToString());

                webRequest.Method = "POST";
                webRequest.ServicePoint.Expect100Continue = false;
                // The timeout is in milliseconds, so this is 100 seconds. It applies to both
                // GetRequestStream and GetResponse.
                webRequest.Timeout = 100000;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = data.Length;

                using (var stream = webRequest.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                // GetResponse throws WebException on non-success statuses, so Read only sees
                // replies the server accepted.
                using (var response = webRequest.GetResponse())
                    return Read(response.GetResponseStream());
            }
            catch (Exception exception)
            {
                // Every exception, including WebException, reaches the caller unchanged in type.
                throw exception;
            }
            finally
            {
                webRequest = null;
            }
        }

        /// <summary>
        /// Returns true or throws; false is never returned.
        /// </summary>
        private static Boolean Read(Stream stream)
        {
            // The reply must have a root element named user, otherwise First throws
            // InvalidOperationException.
            XDocument document = XDocument.Load(stream);

            var error =
                from xml in document.Elements("user")
                select xml.Element("error");

            // A null first result means no error element was present.
            if (error.First() != null)
                throw new Exception(error.First().Value);

            return true;
        }
    }
}
