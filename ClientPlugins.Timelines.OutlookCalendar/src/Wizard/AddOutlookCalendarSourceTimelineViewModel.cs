using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Environment;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;
        private string updateInterval;
        private string title;
        private List<OutlookCalendarModelItem> outlookCalendars;
        private bool connectionStatusVisible;
        private Exception error;
        private bool useCategories;

        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                if (updateInterval == value) return;
                updateInterval = value;
                OnPropertyChanged(nameof(UpdateInterval));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public List<OutlookCalendarModelItem> OutlookCalendars
        {
            get => outlookCalendars;
            set
            {
                if (outlookCalendars == value) return;
                outlookCalendars = value;
                OnPropertyChanged(nameof(OutlookCalendars));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value) return;
                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => error;
            set
            {
                if (Equals(error, value)) return;
                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        public bool MultipleCalendars => OutlookCalendars != null && OutlookCalendars.Count > 1;

        public bool UseCategories
        {
            get => useCategories;
            set
            {
                if (useCategories == value) return;
                useCategories = value;
                OnPropertyChanged(nameof(UseCategories));
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(
            ITimelineFactory timelineFactory,
            ITimelineEntityFactory timelineEntityFactory,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;

            Name = Translation.Current["Outlook timeline"];
            Title = Translation.Current["Outlook timeline"];
            UpdateInterval = "60000";
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
            UseCategories = true;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            OutlookCalendars = OutlookCalendarImporter.GetAllCalendarFolders()
                .Select(a => new OutlookCalendarModelItem { OutlookCalendarFolder = a })
                .ToList();
            if (OutlookCalendars.Count() == 1) OutlookCalendars[0].IsChecked = true;

            if (State.EditedTimeline != null)
            {
                EnumerableHelper.Each(OutlookCalendars.Where(a => ((OutlookCalendarTimeline) State.EditedTimeline).OutlookCalendars
                        .Any(b => b.OutlookCalendarId == a.OutlookCalendarFolder.Id)),
                    a => a.IsChecked = true);

                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName)
                    ? Translation.Current["Outlook Timeline"]
                    : State.EditedTimeline.DisplayName;
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
                UseCategories = ((OutlookCalendarTimeline)State.EditedTimeline).UseCategories;
            }

            OnPropertyChanged(nameof(MultipleCalendars));
        }

        public override Task<bool> CanMoveToNextPage()
        {
            return Task.Run(() =>
            {
                return Application.Current.Dispatcher.Invoke(() =>
                {
                    if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
                    {
                        UpdateInterval = "1000";
                    }

                    if (TestConnection())
                    {
                        return true;
                    }

                    ConnectionStatusVisible = true;
                    return false;
                });
            });
        }

        private int GetColor(string id)
        {
            if (State.EditedTimeline != null)
            {
                var outlookCalendar =
                    ((OutlookCalendarTimeline)State.EditedTimeline).OutlookCalendars.SingleOrDefault(a =>
                        a.OutlookCalendarId == id);
                if (outlookCalendar != null)
                {
                    return outlookCalendar.Color;
                }
            }


            return ColorHelper.RgbValuesToColor(16, 108, 188);
        }

        private bool TestConnection()
        {
            try
            {
                var outlookCalendars = OutlookCalendars.Where(a => a.IsChecked).Select(a => new OutlookCalendar()
                {
                    Name = a.OutlookCalendarFolder.Name, OutlookCalendarId = a.OutlookCalendarFolder.Id,
                    Color = GetColor(a.OutlookCalendarFolder.Id)
                }).ToList();
                if (outlookCalendars.Count() == 0)
                {
                    return false;
                }

                OutlookCalendarTimeline newTimeline;
                if (State.EditedTimeline == null)
                {
                    newTimeline = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarPlugin.TimelineTypeName, OutlookCalendarPlugin.TimelineTypeName);
                    newTimeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
                }
                else
                {
                    newTimeline = (OutlookCalendarTimeline)State.EditedTimeline;
                }

                newTimeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["Outlook"];
                newTimeline.UpdateInterval =
                    TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 0 : int.Parse(UpdateInterval));
                newTimeline.OutlookCalendars = outlookCalendars;

                newTimeline.SourceAddress = "";
                newTimeline.UseCategories = UseCategories;

                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(newTimeline);
                }
                else
                {
                    State.UpdateTimeline(newTimeline);
                }

                OutlookCalendarImporter.GetEvents(
                    outlookCalendars,
                    UseCategories,
                    () => timelineEntityFactory.Create<Group>(newTimeline),
                    () => timelineEntityFactory.Create<Activity>(newTimeline),
                    Clock.Now().Date,
                    Clock.Now().AddDays(0).Date,
                    globalAppSettings.GetSnapshot().GetDayStartShift());

                return true;
            }
            catch (Exception e)
            {
                Error = e;
                return false;
            }
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;
    }
}
