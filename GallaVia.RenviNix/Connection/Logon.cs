/*
 * Logs a user in on one device by posting username, password and device id to user/login/, and
 * returns the Security credentials the server issues. Authenticate sends the request and maps
 * transport failures to NetworkConnectionException. Read turns a non-blank error element into
 * AuthenticationException, or else builds Security from person_id, device_id and access_code.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Globalization;

using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Utilitys;
using GallaVia.RenviNix.Exceptions;

namespace GallaVia.RenviNix.Connection
{
    public class Logon
    {
        // URI para login
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"user/login/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        public static Security Authenticate(string username, string password, string deviceUid)
        {
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(deviceUid))
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var postData = string.Format("username={0}&password={1}&device_uid={2}", Uri.EscapeDataString(username), Uri.EscapeDataString(password), deviceUid);
                byte[] postBytes = encoding.GetBytes(postData);

                request.Method = "POST";
                request.ServicePoint.Expect100Continue = false;
                request.Timeout = 100000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;

                using (var requestStream = request.GetRequestStream())
                    requestStream.Write(postBytes, 0, postBytes.Length);

                using (var response = request.GetResponse())
                    return Read(response.GetResponseStream());
            }
            catch (System.Net.WebException)
            {
                // GetResponse also raises WebException for HTTP error statuses, so a failure
                // status from the server is reported here the same way as a lost connection.
                throw new NetworkConnectionException();
            }
            catch (Exception)
            {
                // Anything else, including the AuthenticationException raised by Read, is rethrown
                // unchanged and keeps its stack trace.
                throw;
            }
            finally { request = null; }
        }

        private static Security Read(System.IO.Stream stream)
        {
            var xml = XDocument.Load(stream);

            // The error is read through XmlValueConverter.ToString, so a missing, empty or blank
            // error element all count as success.
            var errors = from element in xml.Elements("user") select XmlValueConverter.ToString(element.Element("error"));
            if (!string.IsNullOrWhiteSpace(errors.First()))
                throw new AuthenticationException(errors.First());

            // All three elements must exist or .Value throws. A person_id or device_id that cannot
            // be parsed becomes 0.
            var results = from element in xml.Elements("user")
                          select new Security(XmlValueConverter.ToULong(element.Element("person_id").Value), XmlValueConverter.ToInt(element.Element("device_id").Value), element.Element("access_code").Value);

            return results.First();
        }
    }
}
