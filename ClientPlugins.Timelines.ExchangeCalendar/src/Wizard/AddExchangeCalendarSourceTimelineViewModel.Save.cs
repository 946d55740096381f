using System;
using System.Linq;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineViewModel
{
    /// <summary>
    /// Creates the timeline (or takes the edited one), gives it the title, the update interval and
    /// the signed-in credentials, and adds or updates it in the wizard's state; false when there
    /// is no working sign-in or the save fails.
    /// </summary>
    bool SaveTimeline()
    {
        if (!IsAuthSuccess)
            return false;

        try
        {
            ExchangeCalendarTimeline timeline;
            if (_isExistingTimeline)
            {
                timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
            }
            else
            {
                timeline = (ExchangeCalendarTimeline)_timelineFactory.Create(
                    ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName);
                timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
                timeline.SourceAddress = string.Empty;
            }

            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["Exchange Calendar"] : Title;
            timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
            timeline.AccessToken = _credentials.AccessToken;
            timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntil);
            timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

            if (_isExistingTimeline)
                State.UpdateTimeline(timeline);
            else
                State.AddTimeline(timeline);
            return true;
        }
        catch (Exception ex)
        {
            Error = ex;
            ApplicationLog.WriteError(ex);
            return false;
        }
    }
}
