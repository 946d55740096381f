// Runs the Google Calendar v3 stand-in until it is stopped (Ctrl+C).
// Usage: GoogleCalendarServer <data.json> [port]
using System;
using System.Threading;

using var server = new GoogleCalendarServer.CalendarServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
Console.WriteLine(server.Url);
Thread.Sleep(Timeout.Infinite);
