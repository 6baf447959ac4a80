/*
 * Fills a User with its own profile. It posts only the session parameters to HOST plus
 * user/profile/ and parses the <user> reply into a temporary Person. It then copies name, email,
 * image URL and cell number onto the User, but only after the request and the parsing have both
 * succeeded.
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
    /// Reads the signed-in user's own profile onto the given user.
    /// </summary>
    public class GetUserProfile
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const string PATH = @"user/profile/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        public static void Get(User user)
        {
            // Both the user and its SecurityData are required, because the request body is built
            // from SecurityData alone.
            if (user == null || user.SecurityData == null)
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                byte[] postBytes = encoding.GetBytes(user.SecurityData.ToHttpParameter());

                request.Method = "POST";
                request.ServicePoint.Expect100Continue = false;
                request.Timeout = 100000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;

                using (var requestStream = request.GetRequestStream())
                    requestStream.Write(postBytes, 0, postBytes.Length);

                // The reply is read into profile inside the using, so the response is closed
                // before the User is changed.
                Person profile;
                using (var response = request.GetResponse())
                    profile = Read(response.GetResponseStream());

                // Only these four fields are copied, and every other property of the User keeps
                // its value. A missing element gives whatever XmlValueConverter.ToString makes of
                // null.
                user.Name = profile.Name;
                user.Email = profile.Email;
                user.ImageUrl = profile.ImageUrl;
                user.CellNumber = profile.CellNumber;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally { request = null; }
        }

        private static Person Read(System.IO.Stream stream)
        {
            var xml = XDocument.Load(stream);

            // An <error> is thrown with its text, so a failed call leaves the User unchanged.
            var error = (from element in xml.Elements("user") select element.Element("error")).First();
            if (error != null)
                throw new Exception(error.Value);

            var results = from element in xml.Elements("user")
                          select new Person()
                          {
                              Name = XmlValueConverter.ToString(element.Element("name")),
                              Email = XmlValueConverter.ToString(element.Element("email")),
                              ImageUrl = XmlValueConverter.ToString(element.Element("image_url")),
                              CellNumber = XmlValueConverter.ToString(element.Element("cellnumber"))
                          };

            // Only the first <user> element counts; a root with another name makes First throw.
            return results.First();
        }
    }
}
