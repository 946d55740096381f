/*
 * Loads calendar activities for a day view in the background. BeginLoad queues a work item that
 * fetches activities for a single timeline over the requested local time range and reports back
 * through onLoadComplete. Each branch of that work item ends in one call to the callback, either
 * with a result per timeline or with null results and an exception (or no exception). The fetch,
 * GetActivitiesFromOffice365Api, is defined in another part of this partial class and uses the
 * stored dependencies.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Shared.Helpers;
using System.Linq;

using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar;
public partial class ExchangeCalendarDayViewLoader : IDayViewLoader
{
	private readonly ITimelineEntityFactory _timelineEntityFactory;
	private readonly Office365Credentials _credentials;
	private readonly Office365CalendarService _office365CalendarService;
	private readonly IPE _passwordProtection;
	private readonly GlobalAppSettings _globalAppSettings;

	public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE passwordProtection, GlobalAppSettings globalAppSettings)
	{
		_timelineEntityFactory = timelineEntityFactory;
		_credentials = credentials;
		_office365CalendarService = office365CalendarService;
		_passwordProtection = passwordProtection;
		_globalAppSettings = globalAppSettings;
	}

	/// <summary>
	/// Only the keys of timelinesWithTimestamps are used; their values are ignored. The callback
	/// runs inside the queued work item, not on the caller's thread.
	/// </summary>
	public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
	{
		ThreadHelper.QueueUserWorkItem(() =>
		{
			var timelines = timelinesWithTimestamps.Keys.ToList();

			// Zero or several timelines go to the else branch. For example, 2 keys give null
			// results for both, plus an exception that names the count.
			if (timelines.Count == 1)
			{
				// A failed import is handed to the callback with a null result for the timeline.
				Activity[] activities;
				try
				{
					activities = GetActivitiesFromOffice365Api(timelines.First(), fromLocalTime, toLocalTime);
				}
				catch (Exception ex)
				{
					onLoadComplete(timelines.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
					return;
				}
				// A null return is reported with null results and no exception, so the caller
				// cannot tell it apart from an empty load by the exception alone.
				if (activities == null)
				{
					onLoadComplete(timelines.ToDictionary(a => a, a => (DayViewLoadResult)null), null);
					return;
				}
				// The single timeline gets the fetched activities and an empty folder array.
				var result = timelines.ToDictionary(a => a, a => new DayViewLoadResult(activities, new Folder[0], null));

				onLoadComplete(result, null);
			}
			else
			{
				var errorMessage = $"Weird, {timelines.Count} calendars were found. We needs 1";
				// With zero timelines the result dictionary is empty, and the exception is still
				// passed.
				onLoadComplete(timelines.ToDictionary(a => a, a => (DayViewLoadResult)null), new Exception(errorMessage));
			}
		});
	}

}
