/*
 * Deletes chat messages on the server, either listed ids or a whole conversation. The public
 * Delete turns a message list into receiver, sender and a comma-separated id list, and passes them
 * to a private overload that validates and posts them. DeleteAll posts a fixed all marker to a
 * separate endpoint. Both bodies start with the session's security parameters, and both replies go
 * to Read, which returns true or throws.
 */
using GallaVia.RenviNix.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace GallaVia.RenviNix.Connection
{
    /// <summary>
    /// Deletes selected messages or the whole conversation with one person.
    /// </summary>
    public class DeleteMessage
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const String PATH = "msg/delete/";
        /// <summary>
        /// A separate endpoint from PATH, used only by DeleteAll.
        /// </summary>
        private const String PATH_ALL = "msg/deleteall/";

        /// <summary>
        /// Sender and receiver are taken from the first message only; all messages are assumed to
        /// belong to the same pair.
        /// </summary>
        public static Boolean Delete(Model.Security security, List<Model.Message> messages)
        {
            // The security argument is not checked here.
            if (messages == null || messages.Count == 0)
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            try
            {
                // These stay zero only until the first loop pass, which always runs because the
                // list is known to be non-empty.
                UInt64 idPersonTo = 0;
                UInt64 idPersonFrom = 0;
                var chatIds = new StringBuilder();
                // Builds a comma list of ids, for example ids 5, 9 and 12 give "5,9,12".
                for (int i = 0; i < messages.Count(); i++)
                {
                    // The first id is written without a leading comma, and each later id gets one.
                    if (i == 0)
                    {
                        idPersonTo = messages[i].To;
                        idPersonFrom = messages[i].From;
                        chatIds.AppendFormat("{0}", messages[i].Id);
                    }
                    else
                    {
                        chatIds.AppendFormat(",{0}", messages[i].Id);
                    }
                }
                // The private overload validates the values, so a first message whose To or From
                // is zero makes the whole call throw ArgumentException.
                return Delete(security, idPersonTo, idPersonFrom, chatIds.ToString());
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static Boolean Delete(Model.Security security, UInt64 idPersonTo, UInt64 idPersonFrom, String chatIds)
        {
            // Ids are unsigned, so the test only rejects zero.
            if (idPersonTo <= 0 || idPersonFrom <= 0 || String.IsNullOrWhiteSpace(chatIds))
                throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

            // The address is built inside the method on each call, since this class has no Url
            // property.
            var url = new Uri(String.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH));
            var webRequest = WebRequest.Create(url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                // The ids are numeric, so nothing is escaped, for example the body ends
                // "&person_to=7&person_from=3&chat_id=5,9,12".
                var builder = new StringBuilder(security.ToHttpParameter());
                builder.AppendFormat("&person_to={0}", idPersonTo);
                builder.AppendFormat("&person_from={0}", idPersonFrom);
                builder.AppendFormat("&chat_id={0}", chatIds);
                var data = encoding.GetBytes(builder.ToString());

                webRequest.Method = "POST";
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.Timeout = 100000;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = data.Length;

                using (var stream = webRequest.GetRequestStream())
                    stream.Write(data, 0, data.Length);

                // Read runs inside the using block, before the response is disposed.
                using (var response = webRequest.GetResponse())
                    return Read(response.GetResponseStream());
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                webRequest = null;
            }
        }

        /// <summary>
        /// Sends chat_id=all to clear the whole conversation with the given person.
        /// </summary>
        public static Boolean DeleteAll(Model.Security security, UInt64 idPersonTo)
        {
            // Only the receiver is needed here; no sender id is sent.
            if (idPersonTo == 0)
                throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

            var url = new Uri(String.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH_ALL));
            var webRequest = WebRequest.Create(url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var builder = new StringBuilder(security.ToHttpParameter());
                builder.AppendFormat("&person_to={0}", idPersonTo);
                // The literal all takes the place of an id list.
                builder.Append("&chat_id=all");
                var data = encoding.GetBytes(builder.ToString());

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
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                webRequest = null;
            }
        }

        /// <summary>
        /// Returns true or throws; an error element becomes a plain Exception.
        /// </summary>
        private static Boolean Read(Stream stream)
        {
            // The reply must have a root element named user, otherwise First throws
            // InvalidOperationException.
            XDocument document = XDocument.Load(stream);

            var error =
                from xml in document.Elements("user")
                select xml.Element("error");

            // Value is the error element's text, which becomes the exception message.
            if (error.First() != null)
                throw new Exception(error.First().Value);

            return true;
        }
    }
}
