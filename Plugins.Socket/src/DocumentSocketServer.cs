using System;
using System.Net;
using Finkit.ManicTime.Shared.Logging;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>
    ///     Starts the server for the browser extensions; a server that already listens is kept.
    /// </summary>
    private void Initialize()
    {
        if (_webSocketServer?.IsListening == true)
        {
            return;
        }

        try
        {
            _webSocketServer = new WebSocketServer(IPAddress.Loopback, _portNo, false);
            _webSocketServer.AddWebSocketService<DocumentExtension>("/");
            _webSocketServer.Start();
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
        }
    }
}
