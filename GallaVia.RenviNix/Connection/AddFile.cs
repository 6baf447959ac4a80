/*
 * Uploads one local file to a person as a multipart/form-data POST to HOST plus msg/file/ and
 * turns the XML reply into a Message. Add builds the whole body in a MemoryStream before it
 * touches the request. The body holds five text parts with the session, the recipient and the file
 * type, then a part with the file bytes, then the closing delimiter, so ContentLength is known in
 * advance. Read throws with the text of any <error> under <user>, or else builds the Message from
 * the first <chat>.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Utilitys;

namespace GallaVia.RenviNix.Connection
{
    /// <summary>
    /// Sends a file to a person as a multipart form and returns the message that carries it.
    /// </summary>
    public class AddFile
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const string PATH = "msg/file/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        public static Message Add(Security security, string fileName, FileType fileType, ulong idPersonTo)
        {
            // fileType is not checked here. A fileName that passes this check but names no file
            // fails later, in ReadAllBytes.
            if (security == null || string.IsNullOrWhiteSpace(fileName) || idPersonTo == 0)
                throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

            var webRequest = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                // The tick count in hex changes from call to call. The same string goes into every
                // delimiter and into the Content-Type header, and the server uses it to split the
                // parts.
                string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
                var bFirstBoundary = encoding.GetBytes("\r\n--" + boundary + "\r\n");
                // Each text part is CRLF, --boundary, CRLF, a Content-Disposition header ending in
                // ';', a blank line and then the value. Because each part opens with CRLF, the
                // body itself starts with a CRLF before the first delimiter.
                var boundaryFormat = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
                var builder = new StringBuilder();
                builder.AppendFormat(boundaryFormat, "person_id", security.PersonId);
                builder.AppendFormat(boundaryFormat, "device_id", security.DeviceId);
                builder.AppendFormat(boundaryFormat, "access_code", security.AccessCode);
                builder.AppendFormat(boundaryFormat, "person_to", idPersonTo);
                // Sent as the enum's number, so Chat_Person goes as 1.
                builder.AppendFormat(boundaryFormat, "file_type", (int)fileType);

                var stream = new MemoryStream();
                var dataByte = encoding.GetBytes(builder.ToString());
                stream.Write(dataByte, 0, dataByte.Length);

                // The file part is written by hand rather than through boundaryFormat, because it
                // needs a filename and a Content-Type header.
                stream.Write(bFirstBoundary, 0, bFirstBoundary.Length);
                // Only the file name without its folders is sent, so a path ending in photo.png
                // goes as photo.png, while the full path is still used to read the bytes.
                string header = string.Format("Content-Disposition: form-data; name=\"userfile\"; filename=\"{0}\"\r\nContent-Type: application/octet-stream\r\n\r\n", Path.GetFileName(fileName));
                var headerBytes = encoding.GetBytes(header);
                stream.Write(headerBytes, 0, headerBytes.Length);
                var fileBytes = System.IO.File.ReadAllBytes(fileName);
                stream.Write(fileBytes, 0, fileBytes.Length);
                var bLastBoundary = encoding.GetBytes("\r\n--" + boundary + "--\r\n");
                stream.Write(bLastBoundary, 0, bLastBoundary.Length);

                webRequest.Method = "POST";
                webRequest.ServicePoint.Expect100Continue = false;
                // 1000000 ms is about 16.7 minutes, against 100000 ms in the other connection
                // calls.
                webRequest.Timeout = 1000000;
                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                // This must equal the bytes copied by WriteTo below, which is why the whole body
                // is built in memory first.
                webRequest.ContentLength = stream.Length;

                var reqStream = webRequest.GetRequestStream();
                stream.WriteTo(reqStream);
                // The request stream is closed before GetResponse sends the request and waits for
                // the reply.
                reqStream.Close();

                // The reply carries no sender or recipient, so Read is given the session's person
                // as sender and idPersonTo as recipient.
                using (var response = webRequest.GetResponse())
                    return Read(response.GetResponseStream(), security.PersonId, idPersonTo);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                webRequest = null;
            }
        }

        private static Message Read(Stream stream, ulong personFrom, ulong personTo)
        {
            XDocument document = XDocument.Load(stream);

            // A root other than <user> leaves the sequence empty, and First throws
            // InvalidOperationException. An <error> that is present is thrown as a plain Exception
            // with its text.
            var error = (from xml in document.Elements("user") select (string)xml.Element("error")).First();
            if (error != null)
                throw new Exception(error);

            // The query is lazy. Each Message uses sent_unix for both its created and sent times,
            // an empty text, read and pushed set to false, and the file URLs and content type.
            var chats = from chat in document.Elements("user").Elements("chat")
                        let sent = XmlValueConverter.ToDateTimeFromUnixTime((string)chat.Element("sent_unix"))
                        select new Message(XmlValueConverter.ToULong((string)chat.Element("chat_id")), sent, sent, personTo, string.Empty, personFrom, false, false,
                            XmlValueConverter.ToString(chat.Element("file_url")), XmlValueConverter.ToString(chat.Element("file_thumb_url")), XmlValueConverter.ToFileContent(chat.Element("file_type")));

            // Only the first <chat> is used; if there is none, First throws.
            return chats.First();
        }
    }
}
