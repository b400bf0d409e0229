/*
 * Event arguments that carry one Position value, which the constructor sets and callers may later
 * replace.
 */
using System;
using TraceApp.Model;

namespace TraceApp.Services.Interfaces
{
    public class LocationEventArgs : EventArgs
    {
        public LocationEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; set; }
    }
}
