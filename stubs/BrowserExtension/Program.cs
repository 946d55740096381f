// Stand-in for the browser extension: connects to the Socket plug-in's WebSocket server and sends
// one browser message as JSON, built from Name=value arguments (ProcessName, ProcessId, Title,
// IsPrivate, Url, DocumentType, Document, DocumentName, DocumentGroup).
// Usage: BrowserExtension [--server ws://localhost:2255/] Name=value...
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;

var hasServer = args.Length > 1 && args[0] == "--server";
var server = hasServer ? args[1] : "ws://localhost:2255/";
var message = new JObject();
foreach (var pair in args.Skip(hasServer ? 2 : 0).Select(a => a.Split('=', 2)))
{
    message[pair[0]] = pair[0] switch
    {
        "ProcessId" => int.Parse(pair[1]),
        "IsPrivate" => bool.Parse(pair[1]),
        _ => pair[1]
    };
}

using var socket = new WebSocket(server);
socket.Connect();
if (socket.ReadyState != WebSocketState.Open)
{
    Console.Error.WriteLine($"can't connect to {server}");
    return 1;
}

socket.Send(message.ToString());
// The server drops what it has not handled yet when the socket closes.
Thread.Sleep(1000);
Console.WriteLine($"sent {message.ToString(Newtonsoft.Json.Formatting.None)}");
socket.Close();
return 0;
