/*
 * Supplies a timeline's activities for a date range by calling GetActivitiesFromOffice365Api,
 * which is defined in another part of this partial class, and returns them sorted by end time. The
 * constructor just stores its injected dependencies in fields for that call to use.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Time;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar;
public partial class ExchangeCalendarActivityFetcher : IActivityFetcher
{
	private readonly ITimelineEntityFactory _timelineEntityFactory;
	private readonly Office365Credentials _credentials;
	private readonly Office365CalendarService _office365CalendarService;
	private readonly IPE _passwordProtection;
	private readonly GlobalAppSettings _globalAppSettings;

	public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalendarService, IPE passwordProtection, GlobalAppSettings globalAppSettings)
	{
		_timelineEntityFactory = timelineEntityFactory;
		_office365CalendarService = office365CalendarService;
		_credentials = credentials;
		_passwordProtection = passwordProtection;
		_globalAppSettings = globalAppSettings;
	}

	/// <summary>
	/// Because this is an iterator, nothing is fetched until the caller starts enumerating.
	/// startDate and endDate are passed to the fetch unchanged.
	/// </summary>
	public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
	{
		// query and matchAdditionalData do not narrow what the calendar service returns.
		var activities = GetActivitiesFromOffice365Api(timeline, startDate, endDate);

		// OrderBy reads the whole fetched set before yielding the first item. Activities with
		// equal EndTime keep the order the fetch gave them.
		foreach (var activity in activities.OrderBy(a => a.EndTime))
		{
			yield return activity;
		}
	}
}
