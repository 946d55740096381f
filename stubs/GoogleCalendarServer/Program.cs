// Runs the Google Calendar v3 stand-in until standard input closes.
// Usage: GoogleCalendarServer <data.json> [port]
using System;

using var server = new GoogleCalendarServer.CalendarServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
Console.WriteLine(server.Url);
Console.In.ReadToEnd();
