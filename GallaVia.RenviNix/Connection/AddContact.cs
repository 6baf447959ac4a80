/*
 * Posts a new contact for the authenticated user as a form-encoded request to user/contact/add/
 * and turns the XML reply into a Contact. Create builds the body from the security parameters
 * followed by the contact fields, sends it, and passes the response stream to Read. Read throws on
 * a server error element, or returns a Contact holding the ids of the new entry. Create then
 * copies the first name and e-mail it was given onto that Contact.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Net;
using System.Globalization;

using GallaVia.RenviNix.Model;
using GallaVia.RenviNix.Utilitys;
using GallaVia.RenviNix.Exceptions;

namespace GallaVia.RenviNix.Connection
{
    public class AddContact
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.gallavia.example/";
        private const string PATH = @"user/contact/add/";

        private static Uri Url
        {
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH)); }
        }

        /// <summary>
        /// Only userName is validated. Any optional argument left at its default is left out of the
        /// body: for example, isPrivate null sends nothing, true sends private=y and false sends
        /// private=n.
        /// </summary>
        public static Contact Create(Security security, string userName, ContactType contactType, bool? isPrivate = null, bool? isBlocked = null, string email = "", string firstName = "", GenderType gender = GenderType.Undefined, 
            string cellNumber = "", string imageUrl = "", string lastName = "", int comIdUserName = 0, short person_id = 0)
        {
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var request = WebRequest.Create(Url) as HttpWebRequest;
            try
            {
                var encoding = new UTF8Encoding();
                var buffer = new StringBuilder();

                // The security parameters open the body, so every field after them starts with an
                // ampersand.
                buffer.Append(security.ToHttpParameter());
                buffer.AppendFormat("&username={0}", Uri.EscapeDataString(userName));
                buffer.AppendFormat("&com_type={0}", (int)contactType);

                if (isPrivate.HasValue)
                    buffer.AppendFormat("&private={0}", isPrivate.Value ? "y" : "n");
                if (isBlocked.HasValue)
                    buffer.AppendFormat("&blocked={0}", isBlocked.Value ? "y" : "n");
                // Zero or negative ids count as not given and are omitted.
                if (comIdUserName > 0)
                    buffer.AppendFormat("&com_id={0}", comIdUserName);
                if (person_id > 0)
                    buffer.AppendFormat("&contact_person_id={0}", person_id);
                if (!string.IsNullOrWhiteSpace(email))
                    buffer.AppendFormat("&email={0}", Uri.EscapeDataString(email));
                if (!string.IsNullOrWhiteSpace(imageUrl))
                    buffer.AppendFormat("&image_url={0}", Uri.EscapeDataString(imageUrl));

                if (!string.IsNullOrWhiteSpace(firstName))
                    buffer.AppendFormat("&first={0}", Uri.EscapeDataString(firstName));
                if (!string.IsNullOrWhiteSpace(lastName))
                    buffer.AppendFormat("&last={0}", Uri.EscapeDataString(lastName));
                // The gender enum is cast to char, so the field carries the character whose code
                // is the enum's underlying value.
                if (gender != GenderType.Undefined)
                    buffer.AppendFormat("&gender={0}", (char)gender);
                if (!string.IsNullOrWhiteSpace(cellNumber))
                    buffer.AppendFormat("&cellnumber={0}", Uri.EscapeDataString(cellNumber));

                byte[] postBytes = encoding.GetBytes(buffer.ToString());

                request.Method = "POST";
                request.ServicePoint.Expect100Continue = false;
                request.Timeout = 100000;
                request.ContentType = "application/x-www-form-urlencoded";
                // This must equal the number of bytes written to the request stream below, which
                // is why it is taken from postBytes rather than from the string length.
                request.ContentLength = postBytes.Length;

                using (var requestStream = request.GetRequestStream())
                    requestStream.Write(postBytes, 0, postBytes.Length);
                Contact result;
                using (var response = request.GetResponse())
                    result = Read(response.GetResponseStream());

                // Name and Email are overwritten with the arguments whatever the reply said, so an
                // omitted first name or e-mail becomes an empty string.
                result.Name = firstName; // caso não seja retornado na criação do contato caso não exista
                result.Email = email;
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally { request = null; }
        }

        /// <summary>
        /// Expects a user root element, or First throws. An error child raises an Exception
        /// carrying its text. Otherwise contact_id and person_id must both be present, and an id
        /// that cannot be parsed becomes 0.
        /// </summary>
        private static Contact Read(System.IO.Stream stream)
        {
            var xml = XDocument.Load(stream);

            var error = (from element in xml.Elements("user") select element.Element("error")).First();
            if (error != null)
                throw new Exception(error.Value);

            var results = from element in xml.Elements("user")
                          select new Contact()
                          {
                              Id = XmlValueConverter.ToULong(element.Element("contact_id").Value),
                              PersonId = XmlValueConverter.ToULong(element.Element("person_id").Value)
                          };

            return results.First();
        }
    }
}
