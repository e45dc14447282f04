/*
 * Formats a DateTime as an XML date-time string in UTC, using XmlConvert's Utc mode.
 */
using System;
using System.Xml;

namespace SylaNix.Extensions
{
	public static class DateTimeExtensions
	{
		public static string ToRfc3339(this DateTime me)
		{
			return XmlConvert.ToString(me, XmlDateTimeSerializationMode.Utc);
		}
	}
}
