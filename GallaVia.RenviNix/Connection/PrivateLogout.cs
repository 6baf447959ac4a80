/*
 * Leaves temporary private mode by posting only the session's security parameters to a dedicated
 * endpoint. Logout turns transport failures into NetworkConnectionException and passes other
 * exceptions on unchanged. Read treats any non-blank error text in the XML reply as an
 * AuthenticationException.
 */
using GallaVia.RenviNix.Exceptions;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace GallaVia.RenviNix.Connection
{
    /// <summary>
    /// Leaves the temporary private mode for the current session.
    /// </summary>
    public class PrivateLogout
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const String PATH = "user/private/leave_tmp/";

        private static Uri Url
        {
            get
            {
                return new Uri(String.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH));
            }
        }

        public static Boolean Logout(Model.Security security)
        {
            // Unlike the other requests here, a null security object is rejected before any
            // request is made.
            if (security == null)
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var webRequest = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                // The body holds only the security parameters, with no extra fields.
                var data = encoding.GetBytes(security.ToHttpParameter());

                webRequest.Method = "POST";
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.Timeout = 100000;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = data.Length;

                using (var stream = webRequest.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                using (var response = webRequest.GetResponse())
                    return Read(response.GetResponseStream());
            }
            catch (WebException)
            {
                // WebException covers timeouts, name-resolution failures and non-success HTTP
                // statuses. The replacement is created with no arguments, so callers see only its
                // type.
                throw new NetworkConnectionException();
            }
            catch(Exception)
            {
                throw;
            }
            finally
            {
                webRequest = null;
            }
        }

        /// <summary>
        /// A non-blank error text here is treated as an authentication failure, unlike the other
        /// requests, which raise a plain Exception.
        /// </summary>
        private static Boolean Read(Stream stream)
        {
            // The reply must have a root element named user, otherwise First throws
            // InvalidOperationException.
            XDocument document = XDocument.Load(stream);
            var error = from xml in document.Elements("user")
                        select GallaVia.RenviNix.Utilitys.XmlValueConverter.ToString(xml.Element("error"));

            // Blank or whitespace error text counts as no error.
            if (!String.IsNullOrWhiteSpace(error.First()))
                throw new AuthenticationException(error.First());

            return true;
        }
    }
}
