/*
 * Code-behind for a WPF view whose constructor only loads its XAML-defined content.
 */
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Main.Views;

// ReSharper disable once CheckNamespace
namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

public partial class AddGoogleCalendarTimelineView
{
    public AddGoogleCalendarTimelineView()
    {
        InitializeComponent();
    }
}
