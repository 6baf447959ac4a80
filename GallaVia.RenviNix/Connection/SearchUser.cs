/*
 * Searches registered users by a text term through a form-encoded POST to user/searchuser/,
 * returning User objects with id, username, name and image URL. Search sends the security
 * parameters and the escaped term. Read checks the reply for an error and maps each person element
 * that has children.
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
    /// <summary>
    /// Pesquisa todos os usuários cadastrados na rede Selmevia
    /// </summary>
    public class SearchUser
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"user/searchuser/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        public static IEnumerable<User> Search(Security security, string username)
        {
            // Only security is checked; an empty username is still posted as "search=".
            if (security == null)
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var buffer = new StringBuilder();

                buffer.Append(security.ToHttpParameter());
                buffer.AppendFormat("&search={0}", Uri.EscapeDataString(username));

                byte[] postBytes = encoding.GetBytes(buffer.ToString());

                request.Method = "POST";
                // Disabling Expect: 100-continue sends the body with the headers rather than
                // waiting for an interim response.
                request.ServicePoint.Expect100Continue = false;
                request.Timeout = 100000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postBytes.Length;

                // The request stream is written and closed before GetResponse is called, so the
                // whole body has gone out before the reply is read.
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
        /// Unlike ListUser.Read, this skips person elements that have no children.
        /// </summary>
        private static IEnumerable<User> Read(System.IO.Stream stream)
        {
            var xml = XDocument.Load(stream);

            // First needs a user root element. An error child, even an empty one, throws an
            // Exception with its text.
            var error = (from element in xml.Elements("user") select element.Element("error")).First();
            if (error != null)
                throw new Exception(error.Value);

            // Conversion runs only when the caller enumerates the result. At that point, a person
            // with children but missing person_id, username, name or image_url throws. An id that
            // cannot be parsed becomes 0.
            var results = from element in xml.Descendants("people").Elements("person")
                          where element.HasElements
                          select new User(XmlValueConverter.ToULong(element.Element("person_id").Value), element.Element("username").Value)
                          {
                              Name = element.Element("name").Value,
                              ImageUrl = element.Element("image_url").Value
                          };

            return results;
        }
    }
}
