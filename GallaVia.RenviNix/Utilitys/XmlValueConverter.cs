/*
 * Converts text and elements from the server's XML replies into typed values. When the text is
 * missing or malformed it falls back to a default instead of throwing. The Connection classes use
 * it while mapping replies into model objects.
 */
using System;
using System.Xml.Linq;

using GallaVia.RenviNix.Model;

namespace GallaVia.RenviNix.Utilitys
{
    public static class XmlValueConverter
    {
        /// <summary>
        /// TryParse leaves 0 on failure, so "abc", "-5" and "18446744073709551616" (one past
        /// ulong.MaxValue) all give 0.
        /// </summary>
        public static ulong ToULong(string value)
        {
            ulong result = 0;
            ulong.TryParse(value, out result);

            return result;
        }

        /// <summary>
        /// Same fallback as ToULong: "2147483648" overflows int and gives 0.
        /// </summary>
        public static int ToInt(string value)
        {
            int result = 0;
            int.TryParse(value, out result);

            return result;
        }

        /// <summary>
        /// The match is case-sensitive and exact: only "y" is true, while "Y", "yes", " y", null
        /// and blank text give false.
        /// </summary>
        public static bool ToBool(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            return value.Equals("y") ? true : false;
        }

        /// <summary>
        /// The timestamp is parsed as an int. Blank text, text that is not a number, or a value
        /// above 2147483647 all give DateTime.MinValue without calling UnixTimeConverter.
        /// </summary>
        public static DateTime ToDateTimeFromUnixTime(string value)
        {
            DateTime result = DateTime.MinValue;

            int unixTimeValue = 0;

            if (int.TryParse(value, out unixTimeValue))
            {
                result = UnixTimeConverter.UnixTimeToDateTime(unixTimeValue);
            }

            return result;
        }

        /// <summary>
        /// Transforma o valor enviado em string
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string ToString(XElement element)
        {
            // Gives the element's text, or an empty string when the element is absent, so callers
            // need no null check.
            if (element != null)
                return element.Value;

            return string.Empty;    
        }

        /// <summary>
        /// Converte o valor para o enumerador do filetype
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static FileContentType ToFileContent(XElement element)
        {
             FileContentType result = FileContentType.Undefined;
             // A null element or blank text skips the switch and the result stays Undefined.
             if (element != null && !string.IsNullOrWhiteSpace(element.Value))
             {
                 // Matching is case-sensitive. Both location and map give Location, and any
                 // unlisted text, such as "PDF", falls to Undefined.
                 switch (element.Value)
                 {
                     case "location":
                     case "map": result = FileContentType.Location;
                         break;
                     case "text": result = FileContentType.Text;
                         break;
                     case "file": result = FileContentType.File;
                         break;
                     case "application": result = FileContentType.Application;
                         break;
                     case "media": result = FileContentType.Media;
                         break;
                     case "image": result = FileContentType.Image;
                         break;
                     case "video": result = FileContentType.Video;
                         break;
                     case "audio": result = FileContentType.Audio;
                         break;
                     case "pdf": result = FileContentType.Pdf;
                         break;
                     case "word": result = FileContentType.Word;
                         break;
                     case "excel": result = FileContentType.Excel;
                         break;
                     case "powerpoint": result = FileContentType.Powerpoint;
                         break;
                     case "pages": result = FileContentType.Pages;
                         break;
                     case "numbers": result = FileContentType.Numbers;
                         break;
                     case "keynote": result = FileContentType.Keynote;
                         break;
                     case "compressed": result = FileContentType.Compressed;
                         break;
                     default: result = FileContentType.Undefined;
                         break;
                 }
             }

             return result;
        }
    }
}
