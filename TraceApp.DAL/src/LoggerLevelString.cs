/*
 * Maps a LoggerLevel to its tag by reading the DescriptionAttribute on the matching enum field,
 * giving an empty string when the field has none.
 */
using System;
using TraceApp.Model.Attributes;

namespace TraceApp.DAL
{
    public static class LoggerLevelString
    {
        static public String ToLoggerTag(this LoggerLevel level)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])level.GetType().GetField(level.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
