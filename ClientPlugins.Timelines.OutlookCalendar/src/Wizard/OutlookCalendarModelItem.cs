/*
 * A bindable row that pairs a calendar folder with a check mark. Both setters return early on an
 * unchanged value, so PropertyChanged fires only on a real change.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class OutlookCalendarModelItem : INotifyPropertyChanged
{
    private bool _isChecked;
    private OutlookCalendarFolder? _outlookCalendarFolder;
    /// <summary>
    /// Set to an empty delegate in the constructor, so OnPropertyChanged can invoke it without a
    /// null check even when nothing has subscribed.
    /// </summary>
    private PropertyChangedEventHandler _propertyChanged;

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
            OnPropertyChanged(nameof(IsChecked));
        }
    }

    public OutlookCalendarFolder? OutlookCalendarFolder
    {
        get => _outlookCalendarFolder;
        set
        {
            if (_outlookCalendarFolder == value)
            {
                return;
            }

            _outlookCalendarFolder = value;
            OnPropertyChanged(nameof(OutlookCalendarFolder));
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // Passes this item as the sender, so a listener handling many rows can tell which one
        // changed.
        _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged
    {
        add => _propertyChanged += value;
        remove => _propertyChanged -= value;
    }

    public OutlookCalendarModelItem() => _propertyChanged = delegate { };
}
