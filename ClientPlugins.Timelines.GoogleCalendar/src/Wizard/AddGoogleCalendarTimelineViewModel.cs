/*
 * Runs the single, final wizard page that adds or edits a Google Calendar timeline. For a new
 * timeline, the Authorize command signs in under a per-instance client id and then fetches the
 * calendar list. For an existing timeline, the list is fetched on load with the timeline's key,
 * and its saved calendars are pre-ticked. Moving on validates on a background task that is
 * marshalled back to the UI dispatcher, builds or updates the timeline from the title and the
 * ticked calendars, and hands it to the wizard state. Cancel acts only while a sign-in is pending.
 */
using Google.Apis.Auth.OAuth2;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory timelineFactory;
		private readonly GoogleCalendarService googleCalendarService;
		/// <summary>
		/// Created once per view model; for a new timeline the same value keys the sign-in and the
		/// calendar fetch and is stored as the TimelineKey, so later edits fetch calendars with the
		/// key used at sign-in.
		/// </summary>
		private readonly string googleAccountClientId = Guid.NewGuid().ToString();
		/// <summary>
		/// Non-null only while OnAuthorize awaits sign-in; OnCancel uses this to tell whether a
		/// sign-in is pending.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;

		private DelegateCommand authorizeCommand;
		public DelegateCommand AuthorizeCommand
		{
			get
			{
				return authorizeCommand;
			}

			private set
			{
				authorizeCommand = value;
			}
		}

		private string title;

		public string Title
		{
			get
			{
				return title;
			}

			set
			{
				if (title == value)
				{
					return;
				}

				title = value;
				OnPropertyChanged("Title");
			}
		}

		private bool connectionStatusVisible;

		public bool ConnectionStatusVisible
		{
			get
			{
				return connectionStatusVisible;
			}

			set
			{
				if (connectionStatusVisible == value)
				{
					return;
				}

				connectionStatusVisible = value;
				OnPropertyChanged("ConnectionStatusSuccessfulVisible");
				OnPropertyChanged("ConnectionStatusWaitingVisible");
			}
		}

		private Exception error;

		public Exception Error
		{
			get
			{
				return error;
			}

			set
			{
				if (error == value)
				{
					return;
				}

				error = value;
				ViewHelper.ShowError(WindowHost, error);
				OnPropertyChanged("ConnectionStatus");
			}
		}

		private GoogleCalendarListItem[] calendarList;

		public GoogleCalendarListItem[] CalendarList
		{
			get
			{
				return calendarList;
			}

			set
			{
				if (calendarList == value)
				{
					return;
				}

				calendarList = value;
				OnPropertyChanged("CalendarList");
			}
		}

		private bool calendarListVisible;

		public bool CalendarListVisible
		{
			get
			{
				return calendarListVisible;
			}

			set
			{
				if (calendarListVisible == value)
				{
					return;
				}

				calendarListVisible = value;
				OnPropertyChanged("CalendarListVisible");
			}
		}

		public bool ConnectionSuccessful
		{
			get
			{
				// Editing an existing timeline counts as connected without a sign-in; otherwise
				// credentials must exist. In either case a recorded Error makes the connection
				// unsuccessful.
				if (this.State.EditedTimeline == null && this.credentials == null)
				{
					return false;
				}

				return this.Error == null;
			}
		}

		private UserCredential credentials;

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;
			this.Name = Translation.Current[GoogleCalendarTimelineStrings.AddTimelineHeader];
			this.Title = Translation.Current[GoogleCalendarTimelineStrings.AddTimelineHeader];
			this.HelpTopic = WebTopics.HelpAddGoogleTimeline;
			this.AuthorizeCommand = new DelegateCommand(OnAuthorize);
		}

		/// <summary>
		/// Async void, so any failure of the list fetch is caught here and stored in Error rather
		/// than propagated.
		/// </summary>
		public async override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			if (this.State.EditedTimeline != null)
			{
				this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName) ? Translation.Current[GoogleCalendarTimelineStrings.DefaultTimelineTitle] : this.State.EditedTimeline.DisplayName;
				try
				{
					await this.RefreshCalendarList();
				}
				catch (Exception ex)
				{
					this.Error = ex;
				}
			}

			// An existing timeline already has its account key, so signing in again is disabled
			// while editing.
			this.AuthorizeCommand.CanExecute = this.State.EditedTimeline == null;
		}

		private async void OnAuthorize()
		{
			// A new sign-in clears the error of the previous one.
			this.Error = null;
			try
			{
				this.IsRefreshing = true;
				this.ShowCancelButton = true;
				this.cancellationTokenSource = new CancellationTokenSource();
				await this.AuthorizeInternal(this.cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				this.credentials = null;
				this.Error = ex;
			}
			finally
			{
				// Reset even on failure, so the cancel button never outlives the sign-in it
				// controls.
				this.ShowCancelButton = false;
				this.IsRefreshing = false;
				this.cancellationTokenSource = null;
			}
				
			// The list fetch runs whether or not sign-in succeeded, and a failure here overwrites
			// any earlier Error.
			try
			{
				await this.RefreshCalendarList();
			}
			catch (Exception ex)
			{
				this.Error = ex;
			}

			// ConnectionSuccessful has no setter, so its change is raised by hand once both steps
			// are done.
			this.OnPropertyChanged("ConnectionSuccessful");
			this.ConnectionStatusVisible = true;
		}

		private async Task RefreshCalendarList()
		{
			if (this.State.EditedTimeline == null)
			{
				this.CalendarList = await this.googleCalendarService.GetCalendarList(this.googleAccountClientId);
			}
			else
			{
				GoogleCalendarTimeline googleCalendarTimeline = (GoogleCalendarTimeline)this.State.EditedTimeline;
				this.CalendarList = await this.googleCalendarService.GetCalendarList(googleCalendarTimeline.TimelineKey);
				if (googleCalendarTimeline.CalendarsToShow != null)
				{
					// Only items whose Id is in CalendarsToShow are ticked; the rest keep whatever
					// IsChecked value they arrived with.
					this.CalendarList.Each(selection => 
					{
						if (googleCalendarTimeline.CalendarsToShow.Contains(selection.Id))
						{
							selection.IsChecked = true;
						}
					});
				}
			}

			this.CalendarListVisible = true;
		}

		private bool CheckConnectionChanged()
		{
			// CanMoveToNextPage calls this from a thread-pool task, so the checks, which touch
			// bound properties, run synchronously on the UI dispatcher and the result is passed
			// back.
			return Application.Current.Dispatcher.Invoke(new Func<bool>(CheckConnectionChangedInternal));
		}

		private bool CheckConnectionChangedInternal()
		{
			// Status is hidden while validating and shown again only when the calendar check
			// fails.
			this.ConnectionStatusVisible = false;

			GoogleCalendarTimeline calendarTimeline;
			if (this.State.EditedTimeline == null)
			{
				// A new timeline without credentials fails without setting Error, so the page
				// stays open with no message.
				if (this.credentials == null)
				{
					return false;
				}

				calendarTimeline = (GoogleCalendarTimeline)this.timelineFactory.Create(GoogleCalendarPlugin.TimelineTypeName, GoogleCalendarTimeline.TYPE_NAME);
				calendarTimeline.TimelineKey = googleAccountClientId;
				calendarTimeline.SourceAddress = string.Empty;
				calendarTimeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
			}
			else
			{
				calendarTimeline = (GoogleCalendarTimeline)this.State.EditedTimeline;
			}

			calendarTimeline.DisplayName = !string.IsNullOrEmpty(this.Title) ? this.Title : Translation.Current[GoogleCalendarTimelineStrings.DefaultTimelineTitle];
			// Title falls back to the default text when empty; the update interval is fixed at
			// five minutes.
			calendarTimeline.UpdateInterval = TimeSpan.FromMinutes(5);
			// At least one calendar must be ticked (none is when the list could not be fetched);
			// otherwise the error is shown and the page stays open.
			if (this.CalendarList == null || !this.CalendarList.Where(s => s.IsChecked).Any())
			{
				this.Error = new ArgumentException(Translation.Current[GoogleCalendarTimelineStrings.ChooseCalendar]);
				this.ConnectionStatusVisible = true;
				return false;
			}

			// For example, ids A, B and C with A and C ticked give ["A","C"].
			calendarTimeline.CalendarsToShow = this.CalendarList.Where(s => s.IsChecked).Select(s => s.Id).ToArray();
			if (this.State.EditedTimeline == null)
			{
				// The choice between adding and updating depends on whether the wizard was opened
				// on an existing timeline.
				this.State.AddTimeline(calendarTimeline);				
			}
			else
			{
				this.State.UpdateTimeline(calendarTimeline);
			}

			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// No page follows this one, matching IsLastPage.
			return null;
		}

		public async override Task<bool> CanMoveToNextPage()
		{
			return await Task.Factory.StartNew(new Func<bool>(CheckConnectionChanged));
		}

		public override bool IsLastPage
		{
			get
			{
				return true;
			}
		}

		protected override void OnCancel()
		{
			// With no sign-in pending, this override does nothing; otherwise it cancels the token
			// and requests the window close with Cancel.
			if (this.cancellationTokenSource != null)
			{
				this.cancellationTokenSource.Cancel();
				this.OnCloseRequested(MessageButtons.Cancel);
			}
		}

		private async Task<bool> AuthorizeInternal(CancellationToken cancellationToken)
		{
			// The result is kept on the field that ConnectionSuccessful and the validation step
			// read.
			this.credentials = await this.googleCalendarService.GetCredentialsAsync(this.googleAccountClientId, cancellationToken);
			return this.credentials != null;
		}
	}
}
