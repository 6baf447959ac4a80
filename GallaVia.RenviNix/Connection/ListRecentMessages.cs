/*
 * Fetches the recent conversations. It posts the session, a language code and optional filters to
 * HOST plus msg/recent/, then reads the <user> reply into a RecentMessages. The two totals go
 * straight onto the result. Each <recent> element becomes one RecentMessage in Recents, in
 * document order.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml.Linq;
using System.Text;
using System.Globalization;

using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Utilitys;

namespace GallaVia.RenviNix.Connection
{
    /// <summary>
    /// Lists the recent conversations, one a person, with their message and not-read counts.
    /// </summary>
    public class ListRecentMessages
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"msg/recent/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        /// <summary>
        /// A personId limits the list to the conversation with that person.
        /// </summary>
        public static RecentMessages List(Security security, string languageCode, bool isPrivate, ulong? personId)
        {
            // Only security is checked. AppendFormat writes a null languageCode as nothing, which
            // gives language_code= with no value.
            if (security == null)
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var buffer = new StringBuilder();

                buffer.Append(security.ToHttpParameter());
                // languageCode is not escaped, so it must already be safe to put in a form.
                buffer.AppendFormat("&language_code={0}", languageCode);

                if (isPrivate)
                    buffer.Append("&private=y");

                // The session prefix already holds person_id, so the body then carries two
                // person_id fields, the session's first, e.g.
                // person_id=7&device_id=1&access_code=x&language_code=en&person_id=9.
                if (personId.HasValue)
                    buffer.AppendFormat("&person_id={0}", personId.Value);

                byte[] postBytes = encoding.GetBytes(buffer.ToString());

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

        private static RecentMessages Read(Stream stream)
        {
            var xml = XDocument.Load(stream);

            // The <user> element is taken once and reused for every field below; a root with
            // another name makes First throw.
            var user = xml.Elements("user").First();
            var error = user.Element("error");
            if (error != null)
                throw new Exception(error.Value);

            var result = new RecentMessages();
            // The totals are taken from the reply as given, not summed from the entries below.
            result.TotalMessages = XmlValueConverter.ToInt((string)user.Element("total_messages"));
            result.TotalMessagesNotRead = XmlValueConverter.ToInt((string)user.Element("total_not_read"));

            // Descendants finds <recents> at any depth under <user>. If there is none, Recents
            // stays the empty collection that the constructor created.
            foreach (var element in user.Descendants("recents").Elements("recent"))
            {
                result.Recents.Add(new RecentMessage()
                {
                    PersonId = XmlValueConverter.ToULong((string)element.Element("person_id")),
                    Name = XmlValueConverter.ToString(element.Element("name")),
                    UserName = XmlValueConverter.ToString(element.Element("username")),
                    ImageUrl = XmlValueConverter.ToString(element.Element("image_url")),
                    LastMessage = XmlValueConverter.ToString(element.Element("last_message")),
                    SentDateLastMessage = XmlValueConverter.ToDateTimeFromUnixTime((string)element.Element("sent_unixtime")),
                    TotalMessages = XmlValueConverter.ToInt((string)element.Element("total_messages")),
                    TotalMessagesNotRead = XmlValueConverter.ToInt((string)element.Element("total_not_read")),
                    IsContact = XmlValueConverter.ToBool((string)element.Element("is_contact"))
                });
            }

            return result;
        }
    }
}
