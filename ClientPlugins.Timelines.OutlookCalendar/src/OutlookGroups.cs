using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Represents a list of <see cref="Group"/>s used in a timeline.
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        /// <summary>
        /// Gets the default group. Usually it represents a group for events
        /// which do not fit to any other group defined.
        /// </summary>
        public Group DefaultGroup 
        { 
            get { return defaultGroup; }
        }

        /// <summary>
        /// Stays null until SetDefaultGroup is called, and GetGroup throws while it is null.
        /// </summary>
        private Group defaultGroup;

        /// <summary>
        /// Sets the default group.
        /// </summary>
        /// <param name="defaultGroup">The new default group to set.</param>
        public void SetDefaultGroup(Group defaultGroup)
        {
            // Only the previous default group is removed, so calling this once per calendar leaves
            // exactly one default group in the list. Category groups added directly stay in place.
            if (Contains(this.defaultGroup))
            {
                Remove(this.defaultGroup);
            }

            this.defaultGroup = defaultGroup;

            // The default group is also a list member, so the name match in GetGroup can return it
            // when a category has the same display name.
            Add(this.defaultGroup);
        }

        /// <summary>
        /// Maps an Outlook category color to a timeline color.
        /// </summary>
        /// <param name="outlookColor">The Outlook color.</param>
        /// <returns>Returns the timeline color that corresponds to the given Outlook color.</returns>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            // The colour index selects one fixed RGB triple. Any value outside 0 through 25
            // throws, and the importer makes no attempt to catch that for category colours.
            switch (outlookColor)
            {
                // 0 - No Category
                case 0: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(4), (byte)Constants.GetInt(5), (byte)Constants.GetInt(6));

                // Categories to outlook colors
                case 1: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(7), (byte)Constants.GetInt(8), (byte)Constants.GetInt(9));
                // Some cases reuse the same component constant across channels, and different
                // cases share constants. Editing one constant index can change several colours at
                // once.
                case 2: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(10), (byte)Constants.GetInt(11), (byte)Constants.GetInt(12));
                case 3: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(13), (byte)Constants.GetInt(14), (byte)Constants.GetInt(15));
                case 4: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(16), (byte)Constants.GetInt(17), (byte)Constants.GetInt(18));
                case 5: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(19), (byte)Constants.GetInt(20), (byte)Constants.GetInt(21));
                case 6: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(22), (byte)Constants.GetInt(23), (byte)Constants.GetInt(24));
                case 7: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(25), (byte)Constants.GetInt(26), (byte)Constants.GetInt(27));
                case 8: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(28), (byte)Constants.GetInt(29), (byte)Constants.GetInt(30));
                case 9: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(31), (byte)Constants.GetInt(8), (byte)Constants.GetInt(32));
                case 10: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(33), (byte)Constants.GetInt(34), (byte)Constants.GetInt(35));
                case 11: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(33), (byte)Constants.GetInt(36), (byte)Constants.GetInt(23));
                case 12: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(37), (byte)Constants.GetInt(38), (byte)Constants.GetInt(39));
                case 13: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(40), (byte)Constants.GetInt(40), (byte)Constants.GetInt(40));
                case 14: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(41), (byte)Constants.GetInt(41), (byte)Constants.GetInt(41));
                case 15: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(42), (byte)Constants.GetInt(42), (byte)Constants.GetInt(42));
                case 16: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(43), (byte)Constants.GetInt(44), (byte)Constants.GetInt(45));
                case 17: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(32), (byte)Constants.GetInt(46), (byte)Constants.GetInt(47));
                case 18: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(48), (byte)Constants.GetInt(49), (byte)Constants.GetInt(50));
                case 19: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(51), (byte)Constants.GetInt(52), (byte)Constants.GetInt(1));
                case 20: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(53), (byte)Constants.GetInt(15), (byte)Constants.GetInt(54));
                case 21: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(55), (byte)Constants.GetInt(56), (byte)Constants.GetInt(57));
                case 22: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(58), (byte)Constants.GetInt(59), (byte)Constants.GetInt(60));
                case 23: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(61), (byte)Constants.GetInt(62), (byte)Constants.GetInt(63));
                case 24: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(64), (byte)Constants.GetInt(65), (byte)Constants.GetInt(66));
                case 25: return ColorHelper.RgbValuesToColor((byte)Constants.GetInt(67), (byte)Constants.GetInt(68), (byte)Constants.GetInt(37));

                // Outlook category colour indexes with no mapping land here and end the whole
                // import, because GetEvents does not catch ArgumentOutOfRangeException.
                default: throw new ArgumentOutOfRangeException("outlookColor");
            }
        }

        /// <summary>
        /// Gets the <see cref="Group"/> object matching the <paramref name="categories"/>.
        /// Currently, it takes the first defined category and does not try to match all of them.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <returns>Group</returns>
        /// <exception cref="System.Exception">Theres no default group</exception>
        public Group GetGroup(string categories)
        {
            // This is checked before the empty-categories shortcut, so callers must set a default
            // group even when no item has categories.
            if ( DefaultGroup == null )
            {
                throw new Exception("Theres no default group");
            }

            if ( string.IsNullOrEmpty(categories) )
            {
                return DefaultGroup;
            }

            // Ok, we need some decisive approach - we can choose only ONE group per event, but more categories could be matched.
            // For now just take the first category defined.
            string firstCategory = categories.Split(new [] { ',' }, StringSplitOptions.None).First().Trim();

            // The match is exact and case-sensitive on DisplayName, so "blue" does not match a
            // category group named "Blue".
            var group = this.FirstOrDefault(g => g.DisplayName == firstCategory);
            if (group == null)
            {
                return DefaultGroup;
            }

            return group;
        }
    }
}
