/*
 * Imports calendar appointments from Outlook through late-bound COM calls and turns them into
 * timeline activities, and separately lists the calendar folders in Outlook's folder tree.
 * GetEvents attaches to a running Outlook or creates one, and builds category groups from the
 * default folder. For each requested calendar it restricts the items to the date window and walks
 * them with GetFirst/GetNext. Each included appointment becomes an Activity, grouped by its first
 * category or by its subject. GetAllCalendarFolders hands the top-level Folders collection to the
 * recursive AddMapiFolders, and every COM call in both paths goes through InvokeMethod.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// This class provides static calendar import method also taking into account the Outlook categories.
    /// </summary>
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Gets the Outlook calendar events.
        /// </summary>
        /// <param name="outlookCalendars">The specific Outlook calendars to be imported.</param>
        /// <param name="useCategories">Divide Outlook appointments into timeline groups per category.</param>
        /// <param name="getNewGroup">The get new group.</param>
        /// <param name="getNewActivity">The get new activity.</param>
        /// <param name="from">The start date.</param>
        /// <param name="to">The end date.</param>
        /// <param name="dayStartShift">The day start shift.</param>
        /// <returns>Calendar Events (Appointments)</returns>
        public static Activity[] GetEvents(
            List<OutlookCalendar> outlookCalendars,
            bool useCategories,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            // Declared outside the try so the finally block can release it; if attaching and
            // creating both fail it stays null and nothing is released.
            object outlookInstance = null;

            try
            {
                try
                {
                    try
                    {
                        // Attaching to an already running Outlook is tried first; creating a new
                        // instance is the fallback in the COMException handler.
                        outlookInstance = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException e)
                    {
                        // Only a FileNotFoundException whose message contains this text is logged
                        // and retried once; any other is rethrown. A COMException from the retry
                        // still reaches the outer handler, which then creates an instance.
                        if (!e.Message.Contains("Library not registered."))
                        {
                            throw;
                        }

                        ApplicationLog.WriteError(e);

                        outlookInstance = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException e)
                {
                    // Is Outlook not running?
                    ApplicationLog.WriteError(e);

                    // Try creating it.
                    outlookInstance = Activator.CreateInstance(
                        Type.GetTypeFromProgID("Outlook.Application"));
                }

                // Get the MAPI namespace object.
                object mapiNamespace = InvokeMethod(outlookInstance, "GetNamespace", (BindingFlags)Constants.GetInt(70));

                // Collects activities from every calendar, in the order the calendars and their
                // items are visited.
                List<Activity> events = new List<Activity>();

                // Prepare default group
                var groups = new OutlookGroups();
                // Its Categories are read below, and it is released only after the loop over
                // calendars has finished.
                object mapiFolder = InvokeMethod(mapiNamespace, "GetDefaultFolder", (BindingFlags)Constants.GetInt(71), LocalizedStrings.GetString(36124));

                try // The calendar module in Outlook does not support categories - so this may not be #defined
                {
                    // If this throws a COMException, the list holds only the per-calendar default
                    // groups added later, so with useCategories every activity gets its calendar's
                    // default group.
                    IEnumerable defaultFolderColorCategories = (IEnumerable)InvokeMethod(mapiFolder, "Categories", (BindingFlags)Constants.GetInt(70));

                    foreach (var colorCategory in defaultFolderColorCategories)
                    {
                        // Each group carries the category name in DisplayName, DisplayKey and
                        // SourceId, because GetGroup later matches an item's first category
                        // against DisplayName. MapOutlookColorToColor accepts only 0 to 25 and
                        // throws ArgumentOutOfRangeException otherwise, which this COMException
                        // handler does not catch.
                        Group group = getNewGroup();
                        group.Color = OutlookGroups.MapOutlookColorToColor((int)InvokeMethod(colorCategory, "Color", (BindingFlags)Constants.GetInt(70)));
                        group.DisplayName = InvokeMethod(colorCategory, "Name", (BindingFlags)Constants.GetInt(70)).ToString();
                        group.DisplayKey = group.DisplayName;
                        group.SourceId = group.DisplayName;
                        groups.Add(group);
                        Marshal.ReleaseComObject(colorCategory);
                    }

                    Marshal.ReleaseComObject(defaultFolderColorCategories);
                }
                catch (COMException) { } // Calendar probably does not support categories - defaults should be used

                // Boundaries for retrieving events - Outlook has a provision for recurrent events and so it needs to be handled explicitly.
                string filterString = "[MessageClass] = \"IPM.Appointment\" AND [Start] < '" + to.ToString(LocalizedStrings.GetString(36197)) + "' AND [End] > '" + from.ToString(LocalizedStrings.GetString(36197)) + "'";

                // Get calendar entries
                foreach (OutlookCalendar outlookCalendar in outlookCalendars)
                {
                    object mapiFolderToUse;

                    // A non-null id is passed to GetFolderFromID unchanged.
                    if (outlookCalendar.OutlookCalendarId == null)
                    {
                        // A null calendar id means the default calendar, looked up on the namespace.
                        mapiFolderToUse = InvokeMethod(mapiNamespace, "GetDefaultFolder", (BindingFlags)Constants.GetInt(71), 9); // 9 == OlDefaultFolders.olFolderCalendar
                    }
                    else
                    {
                        mapiFolderToUse = InvokeMethod(mapiNamespace, "GetFolderFromID", (BindingFlags)Constants.GetInt(71), outlookCalendar.OutlookCalendarId);
                    }

                    object folderItems = InvokeMethod(mapiFolderToUse, "Items", (BindingFlags)Constants.GetInt(71));

                    // The default group of the calendar
                    Group defaultGroupForCalendar = getNewGroup();
                    // SourceId is null for the default calendar, because it copies
                    // OutlookCalendarId.
                    defaultGroupForCalendar.DisplayName = outlookCalendar.Name;
                    defaultGroupForCalendar.DisplayKey = defaultGroupForCalendar.DisplayName;
                    defaultGroupForCalendar.Color = outlookCalendar.Color;
                    defaultGroupForCalendar.SourceId = outlookCalendar.OutlookCalendarId;
                    // SetDefaultGroup removes the previous calendar's default group from the list
                    // before adding this one. Activities already assigned to the earlier group
                    // keep their reference to it.
                    groups.SetDefaultGroup(defaultGroupForCalendar);

                    // Sort by Start with false for the descending argument, so the order is
                    // ascending. Both calls change folderItems before Restrict builds the filtered
                    // collection from it.
                    InvokeMethod(folderItems, "Sort", (BindingFlags)Constants.GetInt(71), "[Start]", false);
                    InvokeMethod(folderItems, LocalizedStrings.GetString(36507), (BindingFlags)Constants.GetInt(77), true);

                    // The filter keeps appointments that start before to and end after from. With
                    // from Mon 00:00 and to Tue 00:00, a Sun 23:00 to Mon 01:00 meeting is kept,
                    // but one that ends exactly at Mon 00:00 is not.
                    object folderItemsFiltered = InvokeMethod(folderItems, "Restrict", (BindingFlags)Constants.GetInt(71), filterString);

                    // Dictionary for mapping sources to groups
                    Dictionary<string, Group> sourceGroupMappings = new Dictionary<string, Group>();

                    // The walk runs until GetNext returns null; an empty restricted collection
                    // gives null here and adds nothing.
                    object item = InvokeMethod(folderItemsFiltered, "GetFirst", (BindingFlags)Constants.GetInt(71));

                    while (item != null)
                    {
                        DateTime startInDisplayIntervalDateTimeKindIndependent =
                            (DateTime)InvokeMethod(item, "Start", (BindingFlags)Constants.GetInt(70));
                        DateTime endInDisplayIntervalDateTimeKindIndependent =
                            (DateTime)InvokeMethod(item, "End", (BindingFlags)Constants.GetInt(70));

                        // Non-recurring example with from 09:00 and to 17:00: 08:00 to 10:00
                        // passes, 17:30 to 18:00 fails, and a zero-length 10:00 to 10:00 item
                        // fails the strict start-before-end check.
                        bool isRecurring = (bool)InvokeMethod(item, "IsRecurring", (BindingFlags)Constants.GetInt(70));

                        // Single items must lie within the requested range, recurring items must not start after the start of the requested day.
                        bool isIncluded = isRecurring
                            ? DateTimeHelper.FromUnshiftedDateTime(startInDisplayIntervalDateTimeKindIndependent) <=
                              from.AsStartDate(dayStartShift)
                            : startInDisplayIntervalDateTimeKindIndependent <= to
                              && endInDisplayIntervalDateTimeKindIndependent >= from
                              && startInDisplayIntervalDateTimeKindIndependent < endInDisplayIntervalDateTimeKindIndependent;

                        if (isIncluded)
                        {
                            // The subject is the base of the display name and, when categories are
                            // off, also the grouping key.
                            string mapiSubject = InvokeMethod(item, "Subject", (BindingFlags)Constants.GetInt(70)).ToString();

                            Activity activity = getNewActivity();
                            activity.SourceId = InvokeMethod(item, "EntryID", (BindingFlags)Constants.GetInt(70)).ToString();

                            string companyName = InvokeMethod(item, "CompanyName", (BindingFlags)Constants.GetInt(70)).ToString();
                            string mapiBillingInformation = InvokeMethod(item, "BillingInformation", (BindingFlags)Constants.GetInt(70)).ToString();
                            string mapiBody = InvokeMethod(item, "Body", (BindingFlags)Constants.GetInt(70)).ToString();

                            // Subject "Review" with company "Sales" gives "Review (Sales)"; an
                            // empty company leaves the subject unchanged.
                            activity.DisplayName = mapiSubject + (!string.IsNullOrEmpty(companyName) ? string.Format(" ({0})", companyName) : "");

                            string mapiCategories = InvokeMethod(item, "Categories", (BindingFlags)Constants.GetInt(70)).ToString();

                            if (useCategories)
                            {
                                // Categories "Blue, Red" give the group named "Blue". An empty
                                // string, or a first category with no group of that exact name,
                                // gives the current calendar's default group.
                                activity.Group = groups.GetGroup(mapiCategories);
                            }
                            else
                            {
                                // Groups are keyed by the lowercased subject, so "Standup" and
                                // "standup" share one group whose name is the first spelling seen.
                                // The dictionary is rebuilt for each calendar, so the same subject
                                // in two calendars gets two group objects.
                                string sourceIdToUse = mapiSubject;
                                if (!sourceGroupMappings.ContainsKey(sourceIdToUse.ToLower()))
                                {
                                    Group group = getNewGroup();
                                    group.DisplayName = sourceIdToUse;
                                    group.DisplayKey = group.DisplayName;
                                    group.Color = RandomColorGenerator.GetRandomColor(sourceIdToUse);
                                    group.SourceId = sourceIdToUse;
                                    sourceGroupMappings.Add(sourceIdToUse.ToLower(), group);
                                }

                                activity.Group = sourceGroupMappings[sourceIdToUse.ToLower()];
                            }

                            // Both fields empty gives "". Only a body gives the body. Only billing
                            // gives "Description: " plus billing. Both give the billing line, a
                            // newline, then the body.
                            activity.AdditionalData = !string.IsNullOrEmpty(mapiBillingInformation)
                                                       || !string.IsNullOrEmpty(mapiBody)
                                                          ?
                                                              (string.IsNullOrEmpty(mapiBillingInformation)
                                                                   ? mapiBody
                                                                   :
                                                                       (string.IsNullOrEmpty(mapiBody)
                                                                            ? "Description: " + mapiBillingInformation
                                                                            :
                                                                                "Description: " + mapiBillingInformation +
                                                                                Environment.NewLine + mapiBody)
                                                              )
                                                              : "";

                            // A recurring item is not clipped to its own times; it covers the
                            // whole requested window and is marked inactive.
                            if (isRecurring)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Non-recurring items are clipped to the window: with from 09:00
                                // and to 17:00, an item from 08:00 to 10:00 becomes 09:00 to
                                // 10:00.
                                activity.StartTime = (from > startInDisplayIntervalDateTimeKindIndependent
                                                          ? from
                                                          : startInDisplayIntervalDateTimeKindIndependent);
                                activity.EndTime = (to < endInDisplayIntervalDateTimeKindIndependent
                                                        ? to
                                                        : endInDisplayIntervalDateTimeKindIndependent);
                            }

                            events.Add(activity);
                        }

                        // Each item is released before the next one is fetched, so only one item
                        // object is held at a time.
                        Marshal.ReleaseComObject(item);
                        item = InvokeMethod(folderItemsFiltered, "GetNext", (BindingFlags)Constants.GetInt(71));
                    }

                    // The per-calendar COM objects are released once that calendar's walk ends.
                    Marshal.ReleaseComObject(folderItemsFiltered);
                    Marshal.ReleaseComObject(folderItems);
                    Marshal.ReleaseComObject(mapiFolderToUse);
                }

                Marshal.ReleaseComObject(mapiFolder);
                Marshal.ReleaseComObject(mapiNamespace);

                // Groups are not returned separately; each activity holds a reference to its
                // group.
                return events.ToArray();
            }
            finally
            {
                // Runs whether the import returned or threw, releasing the Outlook instance
                // obtained above.
                if (outlookInstance != null)
                {
                    Marshal.ReleaseComObject(outlookInstance);
                }
            }
        }

        /// <summary>
        /// Gets the Outlook calendar folders.
        /// </summary>
        /// <returns>OutlookCalendarFolder list</returns>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            // Unlike GetEvents, this always creates an instance through Activator and does not try
            // to attach to a running one first.
            object outlookInstance = null;

            try
            {
                // Start Outlook using late binding.
                outlookInstance = Activator.CreateInstance(
                    Type.GetTypeFromProgID("Outlook.Application"));

                // Get the MAPI namespace object.
                object mapiNamespace = InvokeMethod(outlookInstance, "GetNamespace", (BindingFlags)Constants.GetInt(70));

                // Get the top-level folders.
                object mapiFolders = InvokeMethod(mapiNamespace, "Folders", (BindingFlags)Constants.GetInt(70));

                List<OutlookCalendarFolder> foldersDetailed = new List<OutlookCalendarFolder>();
                // The walk starts with an empty path prefix at level 0, so top-level folders are
                // named without a backslash.
                AddMapiFolders(foldersDetailed, "", mapiFolders, 0);

                Marshal.ReleaseComObject(mapiNamespace);
                Marshal.ReleaseComObject(mapiFolders);

                return foldersDetailed;
            }
            finally
            {
                if (outlookInstance != null)
                {
                    Marshal.ReleaseComObject(outlookInstance);
                }
            }
        }

        #region Obtaining calendar folders

        /// <summary>
        /// Walks one Folders collection and adds each folder whose DefaultItemType is 1, with its
        /// path and EntryId. It recurses into subfolders when the folder has that type or level is
        /// 0 or 1. So "Mailbox\Calendar\Team" is found, but a calendar under a non-calendar folder
        /// at level 2 or deeper is not reached.
        /// </summary>
        private static void AddMapiFolders(List<OutlookCalendarFolder> list, string startText, object mapiFolders, int level)
        {
            object mapiFolder = InvokeMethod(mapiFolders, "GetFirst", (BindingFlags)Constants.GetInt(71));

            while (mapiFolder != null)
            {
                // An exception on one folder is logged and that folder is skipped. The finally
                // block still releases it and advances, so its sibling folders are still visited.
                try
                {
                    object folderType = InvokeMethod(mapiFolder, "DefaultItemType", (BindingFlags)Constants.GetInt(70));
                    object folderName = InvokeMethod(mapiFolder, "Name", (BindingFlags)Constants.GetInt(70));

                    if ((int)folderType == 1) // 1 == OlItemType.olAppointmentItem
                    {
                        object folderId = InvokeMethod(mapiFolder, "EntryId", (BindingFlags)Constants.GetInt(70));

                        // A top-level folder gets its bare name; deeper folders append their name
                        // to the parent path after a backslash, for example "Mailbox" then
                        // "Mailbox\Calendar".
                        list.Add(new OutlookCalendarFolder()
                        {
                            Name = string.IsNullOrEmpty(startText) ? folderName.ToString() : (startText + "\\" + (folderName != null ? folderName.ToString() : null)),
                            Id = folderId.ToString()
                        });
                    }

                    object folders = InvokeMethod(mapiFolder, "Folders", (BindingFlags)Constants.GetInt(70));

                    // This builds the same path string as the entry above and passes it down as
                    // the prefix for the child folders.
                    if ((int)folderType == 1 || level <= 1)
                    {
                        AddMapiFolders(list, string.IsNullOrEmpty(startText) ? folderName.ToString() : (startText + "\\" + (folderName != null ? folderName.ToString() : null)), folders, level + 1);
                    }

                    Marshal.ReleaseComObject(folders);
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                }
                finally
                {
                    Marshal.ReleaseComObject(mapiFolder);
                    // If GetNext itself throws, the exception leaves this method, because it is
                    // raised in the finally block outside the catch.
                    mapiFolder = InvokeMethod(mapiFolders, "GetNext", (BindingFlags)Constants.GetInt(71));
                }
            }
        }

        #endregion

        #region Invoking common methods

        /// <summary>
        /// Performs a late-bound call through Type.InvokeMember with no binder. The binding flags
        /// decide whether the name is called as a method or read or set as a property, and args are
        /// passed through unchanged. A null obj throws NullReferenceException at GetType.
        /// </summary>
        private static object InvokeMethod(object obj, string methodName, BindingFlags bindingFlags, params object[] args)
        {
            return obj.GetType().InvokeMember(methodName,
                bindingFlags,
                null,
                obj,
                args);
        }

        #endregion
    }
}
