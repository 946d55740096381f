/*
 * Pairs a jump-list automatic destination with a DateTime in an immutable holder; both values are
 * set once by the constructor, unchecked, and exposed only through read-only properties.
 */
using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        private readonly AutomaticDestination _AutomaticDestination;
        private readonly DateTime _Timestamp;

        public AutomaticDestination AutomaticDestination => _AutomaticDestination;

        public DateTime Timestamp => _Timestamp;

        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
        {
            _AutomaticDestination = automaticDestination;
            _Timestamp = timestamp;
        }
    }
}
