using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GoogleCalendarImporter googleCalendarImporter;

		public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
		}

		public void BeginLoad(
			Dictionary<Timeline, object> timelinesWithTimestamps,
			DateTime fromLocalTime,
			DateTime toLocalTime,
			Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// Loading runs off the calling thread, so onLoadComplete is invoked from a worker
			// thread.
			ThreadHelper.QueueUserWorkItem(() =>
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						// A failure on one timeline is reported for that timeline alone, and the
						// loop goes on to the rest.
						try
						{
							var activities = googleCalendarImporter.GetEvents(
								((GoogleCalendarTimeline)timeline).TimelineKey,
								() => timelineEntityFactory.Create<Group>(timeline),
								() => timelineEntityFactory.Create<Activity>(timeline),
								((GoogleCalendarTimeline)timeline).CalendarsToShow,
								fromLocalTime, toLocalTime);

							// Results are reported one timeline per callback, never as a single
							// combined dictionary.
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(activities, new Folder[0], null)), null);
						}
						catch (Exception e)
						{
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
						}
					}
				}
				catch (Exception e)
				{
					// Reached only by errors outside the per-timeline handler; every timeline is
					// then reported with a null result, including any already reported.
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
				}
			});
		}
	}
}
