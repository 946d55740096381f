/*
 * View control whose code-behind only loads its XAML-defined layout, so all of its content comes
 * from the markup.
 */
using Finkit.ManicTime.Client.Main.Views;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
    /// </summary>
    public partial class AddExchangeCalendarSourceTimelineView : ViewControl
    {
        public AddExchangeCalendarSourceTimelineView()
        {
            InitializeComponent();
        }
    }
}
