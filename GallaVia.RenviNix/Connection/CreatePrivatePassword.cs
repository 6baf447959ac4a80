/*
 * Creates the private-mode password. It posts the session, the password, a recovery question and
 * its answer, url-encoded, to HOST plus user/private/create/. It then returns the
 * private_password_created flag from the <user> reply.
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
    /// <summary>
    /// Creates the password of the private mode, with the question and answer that recover it.
    /// </summary>
    public class CreatePrivatePassword
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.com/";
        private const string PATH = @"user/private/create/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        public static bool Create(Security security, string password, string question, string answer)
        {
            // All three strings must hold something other than whitespace; the fields of security
            // itself are not checked.
            if (security == null || string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(question) || string.IsNullOrWhiteSpace(answer))
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                // The session prefix comes first, exactly as ToHttpParameter renders it. The three
                // user strings are escaped, so a password containing '&' or '=' stays one value.
                var postData = string.Format("{0}&password={1}&question={2}&answer={3}", security.ToHttpParameter(),
                    Uri.EscapeDataString(password), Uri.EscapeDataString(question), Uri.EscapeDataString(answer));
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
            catch (Exception ex)
            {
                throw ex;
            }
            finally { request = null; }
        }

        private static bool Read(System.IO.Stream stream)
        {
            var xml = XDocument.Load(stream);

            // An <error> under <user> is thrown with its text before the flag is read.
            var error = (from element in xml.Elements("user") select element.Element("error")).First();
            if (error != null)
                throw new Exception(error.Value);

            // The flag goes through XmlValueConverter.ToBool, which decides what counts as true. A
            // root other than <user> makes First throw.
            var results = from element in xml.Elements("user") select XmlValueConverter.ToBool((string)element.Element("private_password_created"));

            return results.First();
        }
    }
}
