/*
 * Fetches the messages of one conversation. It posts the session, the other person's id and
 * optional filters to HOST plus msg/list/ and turns the XML reply into a ListMessageResultInfo.
 * Read maps each <chat> to a Message, appends a typing marker when the reply says so, and keeps
 * the server's query time. Passing that LastSearch back as lastSearchDate makes the next call send
 * it as time_since.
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
    /// Lists the messages of the conversation with one person, optionally only those changed since
    /// lastSearchDate.
    /// </summary>
    public class ListMessages
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"msg/list/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        public static ListMessageResultInfo List(Security security, ulong personTo, DateTime lastSearchDate, bool isPrivate)
        {
            // personTo 0 is refused. lastSearchDate and isPrivate need no check, because each has
            // a value that means no filter.
            if (security == null || personTo == 0)
                throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var buffer = new StringBuilder();

                buffer.Append(security.ToHttpParameter());
                buffer.AppendFormat("&person_to={0}", personTo);

                // DateTime.MinValue means time_since is left out, so the whole conversation comes
                // back. Any other date is sent as unix time through UnixTimeConverter.
                if (lastSearchDate != DateTime.MinValue)
                    buffer.AppendFormat("&time_since={0}", UnixTimeConverter.DateTimeToUnixTime(lastSearchDate));

                // private is sent only as private=y; when isPrivate is false the field is left
                // out.
                if (isPrivate)
                    buffer.Append("&private=y");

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

        private static ListMessageResultInfo Read(Stream stream)
        {
            var xml = XDocument.Load(stream);

            // The query is lazy and is run by each First call. A root other than <user> makes
            // First throw.
            var errors = from element in xml.Elements("user") select (string)element.Element("error");
            if (errors.First() != null)
                throw new Exception(errors.First());

            var results = new ListMessageResultInfo();
            // Descendants finds <chats> at any depth, and HasElements skips an empty <chat/>.
            // chat_id is read through .Value, so a <chat> with children but no chat_id throws
            // NullReferenceException. The other fields that are missing reach the converters as
            // null.
            var messages = (from element in xml.Descendants("chats").Elements("chat")
                            where element.HasElements
                            select new Message(
                                XmlValueConverter.ToULong(element.Element("chat_id").Value),
                                XmlValueConverter.ToDateTimeFromUnixTime((string)element.Element("created_unixtime")),
                                XmlValueConverter.ToDateTimeFromUnixTime((string)element.Element("sent_unixtime")),
                                XmlValueConverter.ToULong((string)element.Element("person_to")),
                                XmlValueConverter.ToString(element.Element("message")),
                                XmlValueConverter.ToULong((string)element.Element("person_from")),
                                XmlValueConverter.ToBool((string)element.Element("read")),
                                XmlValueConverter.ToBool((string)element.Element("pushed")),
                                XmlValueConverter.ToString(element.Element("file_url")),
                                XmlValueConverter.ToString(element.Element("file_thumb_url")),
                                XmlValueConverter.ToFileContent(element.Element("file_type")))).ToList();

            // The other person is typing: a typing notice follows the messages.
            var typing = from element in xml.Elements("user") select (string)element.Element("typing");
            // The typing marker is added after all messages, so when present it is the last item.
            if (XmlValueConverter.ToBool(typing.First()))
                messages.Add(new Message(true));

            results.Messages = messages;

            var allTimes = from element in xml.Elements("user") select (string)element.Element("query_unixtime");
            // Without query_unixtime, LastSearch stays default(DateTime), which equals
            // DateTime.MinValue. Handing that back as lastSearchDate makes the next call
            // unfiltered.
            if (allTimes.First() != null)
                results.LastSearch = XmlValueConverter.ToDateTimeFromUnixTime(allTimes.First());

            return results;
        }
    }
}
