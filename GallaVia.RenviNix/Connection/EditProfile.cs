/*
 * Sends profile changes as a multipart/form-data POST and copies the accepted values onto the
 * given User. Edit builds text parts from the user's security data and from the optional name and
 * cell number. It can add a picture file part, then buffers everything in memory to learn the
 * length before sending. Read parses the XML reply, throws if there is an error element, and
 * returns the file_thumb_url of the first non-empty "user" element. Edit writes name, cell number
 * and that URL onto user only after Read has returned.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace GallaVia.RenviNix.Connection
{
    public class EditProfile
    {
        private static readonly string HOST = Environment.GetEnvironmentVariable("GALLAVIA_HOST") ?? "https://api.chatservice.example/";
        private const String PATH = "user/profileedit/";

        /// <summary>
        /// The URL is built by plain concatenation, so HOST needs a trailing "/".
        /// </summary>
        private static Uri Url
        {
            get
            {
                return new Uri(String.Format(CultureInfo.InvariantCulture, "{0}{1}", HOST, PATH));
            }
        }

        /// <summary>
        /// Name and cell number are sent and written onto the user only when given.
        /// </summary>
        public static void Edit(Model.User user, String fileName = null, String name = null, String cellNumber = null)
        {
            // Blank or null fileName, name and cellNumber mean "leave unchanged". Only user itself
            // is checked.
            if (user == null)
                throw new ArgumentNullException("Os parâmetros não devem ser nulos ou vazios.");

            var webRequest = WebRequest.Create(Url) as HttpWebRequest;
            
            try
            {
                var encoding = new UTF8Encoding();
                // The boundary is clock ticks in hex after a run of dashes. The same string must
                // appear in every part delimiter and in the Content-Type header set below.
                String boundary = "----------------------------" +
                    DateTime.Now.Ticks.ToString("x");
                var bFirstBoundary = encoding.GetBytes("\r\n--" + boundary + "\r\n");
                // Each text part is CRLF, "--boundary", a disposition line, a blank line, then the
                // value. For example, field "name" with value "x" produces
                // "\r\n--{boundary}\r\nContent-Disposition: form-data; name=\"name\";\r\n\r\nx".
                var boundaryFormat = "\r\n--" + boundary +
                    "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
                var builder = new StringBuilder();
                builder.AppendFormat(boundaryFormat, "person_id", user.SecurityData.PersonId);
                builder.AppendFormat(boundaryFormat, "device_id", user.SecurityData.DeviceId);
                builder.AppendFormat(boundaryFormat, "access_code", user.SecurityData.AccessCode);
                // Without a file the current ImageUrl is sent as pic_url. With a file this field
                // is omitted and the file part carries the picture.
                if (String.IsNullOrWhiteSpace(fileName))
                    builder.AppendFormat(boundaryFormat, "pic_url", user.ImageUrl);

                if (!String.IsNullOrWhiteSpace(name))
                    builder.AppendFormat(boundaryFormat, "name", name);

                if (!String.IsNullOrWhiteSpace(cellNumber))
                    builder.AppendFormat(boundaryFormat, "cellnumber", cellNumber);

                var dataByte = encoding.GetBytes(builder.ToString());
                // The body is buffered in memory so its full length is known before ContentLength
                // is set.
                Stream stream = new MemoryStream(); 
                stream.Write(dataByte, 0, dataByte.Length);

                if (!String.IsNullOrWhiteSpace(fileName))
                {
                    //Principal file
                    string file_name = fileName.Split(new string[] { "\\" }, StringSplitOptions.None).Last();
                    stream.Write(bFirstBoundary, 0, bFirstBoundary.Length);
                    // The part is declared as image/jpg whatever the file contains.
                    string headerFormat = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: image/jpg\r\n\r\n";
                    string header = String.Format(headerFormat, "userfile", file_name);
                    byte[] headerBytes = encoding.GetBytes(header);
                    stream.Write(headerBytes, 0, headerBytes.Length);

                    //Reading the file
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // The whole file is read into one array sized to the file length.
                        byte[] file_bytes = new byte[fs.Length];
                        fs.Read(file_bytes, 0, file_bytes.Length);
                        stream.Write(file_bytes, 0, file_bytes.Length);
                    }
                }
                // The closing delimiter ends with "--", which marks the end of the multipart body.
                var bLastBoundary = encoding.GetBytes("\r\n--" + boundary + "--\r\n");
                stream.Write(bLastBoundary, 0, bLastBoundary.Length);

                webRequest.Method = "POST";
                webRequest.ServicePoint.Expect100Continue = false;
                // The timeout is in milliseconds, so 1000000 is about 16.7 minutes.
                webRequest.Timeout = 1000000;
                webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                webRequest.AllowWriteStreamBuffering = true;
                webRequest.ContentLength = stream.Length;
                // Writing left the position at the end, so it is reset first; otherwise the read
                // below would copy nothing.
                stream.Position = 0;
                var tempBuffer = new byte[stream.Length];
                stream.Read(tempBuffer, 0, tempBuffer.Length);
                stream.Close();

                // The request stream is written and closed before GetResponse is called.
                var reqStream = webRequest.GetRequestStream();
                reqStream.Write(tempBuffer, 0, tempBuffer.Length);
                reqStream.Close();

                String serverResponse;
                using (var response = webRequest.GetResponse())
                    serverResponse = Read(response.GetResponseStream());

                // These assignments run only after Read returned without throwing, so a failed
                // request leaves user unchanged.
                if (!String.IsNullOrWhiteSpace(name))
                    user.Name = name;
                if (!String.IsNullOrWhiteSpace(cellNumber))
                    user.CellNumber = cellNumber;
                
                // A blank thumbnail URL keeps the existing ImageUrl.
                if (!String.IsNullOrWhiteSpace(serverResponse))
                    user.ImageUrl = serverResponse;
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

        /// <summary>
        /// Returns the thumbnail URL from the reply or throws with the server's error text.
        /// </summary>
        private static String Read(Stream stream)
        {
            XDocument document = XDocument.Load(stream);

            var error =
                from xml in document.Elements("user")
                select (String)xml.Element("error");

            if (error.First() != null)
                throw new Exception(error.First().ToString());

            var thumbUrls =
                from xml in document.Elements("user") 
                where xml.HasElements
                select GallaVia.RenviNix.Utilitys.XmlValueConverter.ToString(xml.Element("file_thumb_url"));
            return thumbUrls.First();
        }
    }
}
