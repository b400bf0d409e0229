using System;

namespace TraceApp.Model
{
    /// <summary>
    /// A server the app can sign in to, by display name and address.
    /// </summary>
    public class Region
    {
        public Region(string name, Uri uri)
        {
            Name = name;
            Uri = uri;
        }

        public string Name { get; }

        public Uri Uri { get; }

        public override string ToString() => Name;
    }
}
