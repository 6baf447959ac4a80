/*
 * Posts one url-encoded user name to HOST plus user/checkusername/ and reads the <user> reply. It
 * returns true unless the reply holds an <error>, whose text is then thrown as the exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Globalization;

namespace GallaVia.RenviNix.Connection
{
    /// <summary>
    /// Asks whether a user name is still free before an account is created with it.
    /// </summary>
    public class CheckUsername
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const string PATH = @"user/checkusername/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        /// <summary>
        /// Returns true when the name is free; a taken name comes back as an error and throws.
        /// </summary>
        public static bool IsFree(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                // The name is escaped, so "a b&c" is sent as username=a%20b%26c and the '&' stays
                // inside the value.
                byte[] postBytes = encoding.GetBytes(string.Format("username={0}", Uri.EscapeDataString(username)));

                request.Method = "POST";
                request.ServicePoint.Expect100Continue = false;
                // 100000 ms, which is 100 seconds.
                request.Timeout = 100000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;

                // Disposing the request stream ends the body before GetResponse sends the request.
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
            // Read never returns false. A taken name arrives as <error> and throws, and a root
            // other than <user> makes First throw.
            var xml = XDocument.Load(stream);

            var error = (from element in xml.Elements("user") select element.Element("error")).First();
            if (error != null)
                throw new Exception(error.Value);

            return true;
        }
    }
}
