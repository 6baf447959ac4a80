/*
 * Fetches the message list that the msg/listpvtdel/ endpoint returns for one contact, optionally
 * limited by a time mark. List posts the contact's id, and the time mark when one is set. Read
 * turns the XML reply into a ListMessageResultInfo holding the messages and the server's query
 * time. That query time can be passed back as lastSearchDate on a later call.
 */
using System;
using System.Collections.Generic;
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
    /// Metodo de sicronizacao, lista todas mensagens entre um contato e o usuario ja deletadas do servidor.
    /// </summary>
    public class ListMessagesSyncronize
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"msg/listpvtdel/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        /// <summary>
        /// A personTo of 0 is rejected. Passing DateTime.MinValue as lastSearchDate leaves out
        /// time_since; any other date is sent after conversion by UnixTimeConverter.
        /// </summary>
        public static ListMessageResultInfo List(Security security, ulong personTo, DateTime lastSearchDate)
        {
            if (personTo == 0)
                throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var buffer = new StringBuilder();

                buffer.Append(security.ToHttpParameter());
                buffer.AppendFormat("&person_to={0}", personTo);

                if (lastSearchDate != DateTime.MinValue)
                    buffer.AppendFormat("&time_since={0}", UnixTimeConverter.DateTimeToUnixTime(lastSearchDate));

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

            // The string cast gives null when there is no error element, so only an error element
            // that is present throws, even an empty one.
            var errors = from element in xml.Elements("user") select (string)element.Element("error");
            if (errors.First() != null)
                throw new Exception(errors.First().ToString());

            var results = new ListMessageResultInfo();
            // This query is deferred: chat elements are converted each time Messages is
            // enumerated. So a missing chat_id, sent_unixtime, person_from or person_to throws at
            // that point, not here. Chat elements with no children are skipped.
            results.Messages = from element in xml.Descendants("chats").Elements("chat")
                               where element.HasElements
                               select new Message(XmlValueConverter.ToULong(element.Element("chat_id").Value), XmlValueConverter.ToDateTimeFromUnixTime(element.Element("sent_unixtime").Value), XmlValueConverter.ToULong(element.Element("person_from").Value), XmlValueConverter.ToULong(element.Element("person_to").Value));

            var allTimes = from element in xml.Elements("user")
                           where element.HasElements
                           select (string)element.Element("query_unixtime");

            // When query_unixtime is absent, LastSearch is not assigned. A value that cannot be
            // parsed gives DateTime.MinValue, and if that is passed back as lastSearchDate, the
            // next List call leaves out time_since.
            if (allTimes.First() != null)
            {
                results.LastSearch = XmlValueConverter.ToDateTimeFromUnixTime(allTimes.First());
            }

            return results;
        }
    }
}
