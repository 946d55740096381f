using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>One calendar of the account as the wizard lists it, with its check box.</summary>
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public string Summary { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public Brush BackgroundColor { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
