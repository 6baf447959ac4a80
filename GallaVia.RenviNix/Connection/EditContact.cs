/*
 * Sends a form-encoded POST to the contact relations endpoint to change one contact relation for
 * the person whose credentials come from security. The host is read from the GALLAVIA_HOST
 * environment variable, with a fallback host if it is unset. Edit builds the body, writes it to
 * the request and passes the response stream to Read. Read parses the XML reply and either throws
 * with the server's error text or returns true.
 */
using GallaVia.RenviNix.Exceptions;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using GallaVia.RenviNix.Model;
using System.Xml.Linq;

namespace GallaVia.RenviNix.Connection
{
    public class EditContact
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const String PATH = "user/contact/relations/";

        /// <summary>
        /// HOST and PATH are joined with no separator added, so HOST must end with "/" or the path
        /// segments run together.
        /// </summary>
        private static Uri Url
        {
            get
            {
                return new Uri(String.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH));
            }
        }

        /// <summary>
        /// Only person_id is required. An id of 0 sends no contact_id, and each null flag is left
        /// out of the body so the server receives no value for that setting.
        /// </summary>
        public static Boolean Edit(Model.Security security, UInt64 person_id, UInt64 id = 0, Boolean? isBlock = null, Boolean? isPrivate = null, Boolean? isDelete = null, Boolean? canSeeMeOnline = null)
        {
            // A person_id of 0 is rejected before any request is created.
            if (person_id == 0)
                throw new ArgumentException("Os parâmetros não devem ser nulos ou vazios.");

            var webRequest = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                StringBuilder builder = new StringBuilder();
                // The security parameters lead the body and every later field begins with "&". The
                // numbers and 'y'/'n' values need no form escaping.
                builder.Append(security.ToHttpParameter());
                builder.AppendFormat("&contact_person_id={0}", person_id);

                if (id != 0)
                    builder.AppendFormat("&contact_id={0}", id);

                if(isBlock.HasValue)
                    builder.AppendFormat("&block={0}", isBlock.Value ? 'y' : 'n');

                if(isPrivate.HasValue)
                    builder.AppendFormat("&private={0}", isPrivate.Value ? 'y' : 'n');

                if (isDelete.HasValue)
                    builder.AppendFormat("&delete={0}", isDelete.Value ? 'y' : 'n');

                if (canSeeMeOnline.HasValue)
                    builder.AppendFormat("&can_see_me_online={0}", canSeeMeOnline.Value ? 'y' : 'n');


                var data = encoding.GetBytes(builder.ToString());

                webRequest.Method = "POST";
                // The body is sent at once instead of waiting for a 100 Continue reply.
                webRequest.ServicePoint.Expect100Continue = false;
                // The timeout is in milliseconds, so this is 100 seconds.
                webRequest.Timeout = 100000;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the byte count written below.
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
        /// Reads only the first "user" element, taking its "error" child if there is one.
        /// </summary>
        private static Boolean Read(Stream stream)
        {
            XDocument document = XDocument.Load(stream);
            
            var error =
                from xml in document.Elements("user")
                select xml.Element("error");

            // <user><error>x</error></user> throws an Exception with message "x". <user/> yields
            // null here, so the method returns true.
            if (error.First() != null)
                throw new Exception(error.First().Value);

            return true;
        }
    }
}
