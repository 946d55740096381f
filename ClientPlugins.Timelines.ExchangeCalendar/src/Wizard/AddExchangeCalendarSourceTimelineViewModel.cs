/*
 * Backs a one-page wizard step that adds or edits a calendar timeline. Its properties raise change
 * notifications for the view. A connection test refreshes an authentication token, then fetches
 * calendar items, and either sets IsAuthSuccess or exposes the failure through Error. When an
 * existing timeline is being edited, OnViewLoaded copies its title and interval, loads its stored
 * token into the shared credentials if one is present, and runs the test. Moving on first repairs
 * the interval text and then relies on SaveTimeline's result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    #region fields

    readonly ITimelineFactory _timelineFactory;
    readonly ITimelineEntityFactory _timelineEntityFactory;
    readonly Office365Authentication _authentication;
    readonly Office365Credentials _credentials;
    readonly Office365CalendarService _office365CalendarService;
    readonly IPE _passwordProtection;
    readonly GlobalAppSettings _globalAppSettings;

    /// <summary>
    /// Set only by OnViewLoaded when a timeline is being edited; TestConnection passes its negation
    /// to RefreshTokenSilentlyAsync.
    /// </summary>
    bool _isExistingTimeline;
    DelegateCommand _testConnectionCommand;
    string _updateInterval;
    string _title;
    bool _connectionStatusVisible;
    bool _isAuthSuccess;
    Exception _error;
    /// <summary>
    /// Interval text is in seconds, matching the TotalSeconds value loaded for an edited timeline.
    /// </summary>
    const string UpdateIntervalDefault = "60";

    #endregion

    #region properties

    /// <summary>
    /// Calendar connection test process command
    /// </summary>
    public DelegateCommand TestConnectionCommand { get => _testConnectionCommand; set => _testConnectionCommand = value; }

    public string UpdateInterval
    {
        get => _updateInterval;
        set
        {
            // The equality check skips PropertyChanged when the value has not changed; the other
            // setters below use the same pattern.
            if (_updateInterval == value) return;

            _updateInterval = value;
            OnPropertyChanged(nameof(UpdateInterval));
        }
    }

    public string Title
    {
        get => _title;
        set
        {
            if (_title == value) return;

            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool ConnectionStatusVisible
    {
        get => _connectionStatusVisible;
        set
        {
            if (_connectionStatusVisible == value) return;

            _connectionStatusVisible = value;
            OnPropertyChanged(nameof(ConnectionStatusVisible));
        }
    }

    public bool IsAuthSuccess
    {
        get => _isAuthSuccess;
        set
        {
            if (_isAuthSuccess == value)
                return;

            _isAuthSuccess = value;
            OnPropertyChanged(nameof(IsAuthSuccess));
        }
    }

    /// <summary>
    /// Error regarding connecting to mailbox
    /// </summary>
    public Exception Error
    {
        get => _error;
        set
        {
            // Compared by reference. TestConnection clears it to null first, so any earlier error
            // is gone before a new test starts.
            if (_error == value)
                return;

            _error = value;
            OnPropertyChanged(nameof(Error));
        }
    }
    #endregion

    #region constructor

    public AddExchangeCalendarSourceTimelineViewModel(
        ITimelineFactory timelineFactory,
        ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials,
        Office365Authentication authentication,
        Office365CalendarService office365CalendarService,
        IPE passwordProtection,
        GlobalAppSettings globalAppSettings)
    {
        _timelineFactory = timelineFactory;
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _authentication = authentication;
        _office365CalendarService = office365CalendarService;
        _passwordProtection = passwordProtection;
        _globalAppSettings = globalAppSettings;

        // Name and Title both start from the translated label; OnViewLoaded may replace Title with
        // the timeline's display name.
        Name = Translation.Current["Exchange Calendar"];
        Title = Translation.Current["Exchange Calendar"];
        UpdateInterval = UpdateIntervalDefault;
        HelpTopic = WebTopics.HelpAddExchangeTimeline;

        IsAuthSuccess = false;
        TestConnectionCommand = new DelegateCommand(TestConnection) { CanExecute = true };
    }

    #endregion

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        // A non-null EditedTimeline means edit mode. The cast below throws if the timeline is not
        // an ExchangeCalendarTimeline.
        if (State.EditedTimeline != null)
        {
            if (string.IsNullOrEmpty(State.EditedTimeline.DisplayName))
                Title = Translation.Current["Exchange Calendar"];
            else
                Title = State.EditedTimeline.DisplayName;

            var exchangeCalendarTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;

            // For example, a five-minute interval becomes "300".
            UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();

            if (exchangeCalendarTimeline.AccessToken != null)
            {
                _credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
            }

            _isExistingTimeline = true;
            TestConnection();
        }
    }

    /// <summary>
    /// async void, so neither the command nor OnViewLoaded waits for it and the properties change
    /// later. Because of ConfigureAwait(false), the code after the first await may run off the UI
    /// thread.
    /// </summary>
    async void TestConnection()
    {
        Error = null;
        ConnectionStatusVisible = false;
        try
        {
            await _authentication.RefreshTokenSilentlyAsync(!_isExistingTimeline).ConfigureAwait(false);
            // The range runs from today's date to the same date and the result is discarded; the
            // call only checks that the refreshed token is accepted.
            await _office365CalendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
            IsAuthSuccess = true;
        }
        catch (Exception ex)
        {
            Error = ex;
            ConnectionStatusVisible = true;
            IsAuthSuccess = false;
            ApplicationLog.WriteError(ex);
        }
    }

    public override Task<bool> CanMoveToNextPage()
    {
        // Task.Run keeps the caller from blocking, while Dispatcher.Invoke runs the check and save
        // on the UI thread that owns the bound properties.
        return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
        {
            // For example, "" or "abc" reverts to "60", while "120" is kept.
            if (string.IsNullOrEmpty(UpdateInterval) ||
                !int.TryParse(UpdateInterval, out _))
            {
                UpdateInterval = UpdateIntervalDefault;
            }

            if (SaveTimeline())
                return true;

            // When saving fails, the status area is shown and the wizard stays on this page.
            ConnectionStatusVisible = true;
            return false;
        }));
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage()
    {
        // No further page; this matches IsLastPage returning true.
        return null;
    }

    /// <summary>
    /// Returns true as we expect only one page
    /// </summary>
    public override bool IsLastPage => true;
}
