/*
 * Holds one calendar and its events. The importer maps each instance to a group, copying Id, Title
 * and Color, and converts its events into activities.
 */
namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarGroup
    {
        private string _id;
        private string _title;
        private int _color;
        private CalendarEvent[] _events;
        
        public string Id { get => _id; set => _id = value; }
        public string Title { get => _title; set => _title = value; }
        public int Color { get => _color; set => _color = value; }
        public CalendarEvent[] CalendarEvents { get => _events; set => _events = value; }
    }
}
