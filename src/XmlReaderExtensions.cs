using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace Nordetra.ServiceModel
{
    public static class XmlReaderExtensions
    {
        private static readonly Regex Rfc822 = new Regex(
            @"^(?:[A-Za-z]{3},\s*)?(\d{1,2}\s+[A-Za-z]{3}\s+\d{2,4}\s+\d{1,2}:\d{2}(?::\d{2})?)\s*(?:GMT|UT|Z|([+-]\d{2})(\d{2}))$");

        private static readonly string[] Rfc822Formats =
        {
            "d MMM yyyy H:mm:ss zzz", "d MMM yyyy H:mm zzz", "d MMM yy H:mm:ss zzz", "d MMM yy H:mm zzz"
        };

        /// <summary>
        /// Reads on at least once, then past whitespace, so the reader stands on the first real
        /// content of the element it stood on.
        /// </summary>
        public static void SkipWhitespace(this XmlReader reader)
        {
            while (reader.Read() &&
                   (reader.NodeType == XmlNodeType.Whitespace ||
                    reader.NodeType == XmlNodeType.SignificantWhitespace)) ;
        }

        /// <summary>
        /// Parses the current node's value, without moving the reader, as an Atom (ISO 8601) or
        /// RSS (RFC 822) date; other text throws FormatException.
        /// </summary>
        public static DateTimeOffset ReadValueAsDateTimeOffset(this XmlReader reader)
        {
            var text = reader.Value.Trim();
            DateTimeOffset date;
            if (DateTimeOffset.TryParseExact(text, "yyyy-MM-ddTHH:mm:ss.FFFFFFFK",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            var match = Rfc822.Match(text);
            if (!match.Success)
            {
                throw new FormatException(string.Format("'{0}' is not an RFC 822 or ISO 8601 date", text));
            }
            var zone = match.Groups[2].Success ? match.Groups[2].Value + ":" + match.Groups[3].Value : "+00:00";
            return DateTimeOffset.ParseExact(
                Regex.Replace(match.Groups[1].Value, @"\s+", " ") + " " + zone,
                Rfc822Formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
