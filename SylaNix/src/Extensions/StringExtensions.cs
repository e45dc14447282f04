/*
 * String helpers that check for non-blank text and parse RFC 3339 timestamps into UTC DateTime
 * values.
 */
using System;
using System.Xml;

namespace SylaNix.Extensions {
    public static class StringExtensions {
        public static bool IsValid(this string me) => !string.IsNullOrWhiteSpace(me);
        public static DateTime FromRfc3339(this string me) {
            XmlDateTimeSerializationMode mode = XmlDateTimeSerializationMode.Local;
            // A "Z" anywhere in the text makes it parse as UTC; otherwise it parses as local time,
            // and either way the result is converted to UTC.
            if (me.Contains("Z")) {
                 mode = XmlDateTimeSerializationMode.Utc;
            }

            return XmlConvert.ToDateTime(me, mode).ToUniversalTime();
        }
    }
}
