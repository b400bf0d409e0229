/*
 * Holds a type string and a value string, both set by its only constructor.
 */
using System;

namespace TraceApp.Model
{
    public class ScanCallBackModel
    {
        public string Type { get; set; }
        public string Value { get; set; }

        public ScanCallBackModel(string type, string value)
        {
            Type = type;
            Value = value;
        }
    }
}
