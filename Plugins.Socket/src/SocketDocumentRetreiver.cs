using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver : IDocumentRetreiver
{
    private DocumentSocketServer _cache;
    
    public SocketDocumentRetreiver()
    {
        _cache = new DocumentSocketServer();
    }
    public DocumentInfo? GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }
}
