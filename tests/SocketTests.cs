using System;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Client.Plugins;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using Xunit;

namespace Plugins.Tests;

public sealed class SocketHost : IDisposable
{
    public PluginHost Host { get; } = new(typeof(Socket.SocketDocumentRetreiver).Assembly);

    /// <summary>The browser extension's connection, kept open as the extension keeps it.</summary>
    public WebSocket Extension { get; } = new("ws://localhost:2255/");

    public SocketHost() => Extension.Connect();

    public void Dispose()
    {
        ((IDisposable)Extension).Dispose();
        Host.Dispose();
    }
}

public class SocketTests : IClassFixture<SocketHost>
{
    private readonly IDocumentRetreiver _retriever;
    private readonly IApplicationStatusProvider _statusProvider;
    private readonly WebSocket _extension;

    public SocketTests(SocketHost fixture)
    {
        _extension = fixture.Extension;
        _retriever = fixture.Host.DocumentRetreivers.Single();
        _statusProvider = fixture.Host.StatusProviders.Single();
    }

    /// <summary>Sends the message as the browser extension does, then waits until the window's answer changes.</summary>
    private (DocumentInfo Document, ApplicationStatus? Status) SendAndAsk(object message, string processName, int? processId)
    {
        var application = new ApplicationInfo { ProcessName = processName, ProcessId = processId };
        var before = JsonConvert.SerializeObject(_retriever.GetDocument(application));
        _extension.Send(JsonConvert.SerializeObject(message));
        for (var i = 0; i < 50 && JsonConvert.SerializeObject(_retriever.GetDocument(application)) == before; i++)
        {
            Thread.Sleep(100);
        }

        var process = new ActiveProcess { ProcessName = processName, ProcessId = processId };
        return (_retriever.GetDocument(application), _statusProvider.GetApplicationStatus(process, 0));
    }

    [Fact]
    public void UrlOfABrowserWindowIsItsDocument()
    {
        var (document, status) = SendAndAsk(new { ProcessId = 7001, Url = "https://example.org/page?q=1", Title = "Page", IsPrivate = true },
            "chrome.exe", 7001);

        Assert.Equal("example.org", document.DocumentGroupName);
        Assert.Equal("https://example.org/page?q=1", document.DocumentName);
        Assert.Equal(DocumentInfoExtension.Url, document.DocumentType);
        Assert.Equal(ApplicationStatus.Skip, status);
    }

    [Fact]
    public void FileSentUnderAProcessNameIsTheDocumentOfItsMappedProcesses()
    {
        var (document, status) = SendAndAsk(
            new { ProcessName = "MSEdge.exe", DocumentType = DocumentInfoExtension.File, Document = "/home/u/report.pdf", IsPrivate = false },
            "msedgewebview2.exe", 7002);

        Assert.Equal("report.pdf", document.DocumentGroupName);
        Assert.Equal("/home/u/report.pdf", document.DocumentName);
        Assert.Equal(ApplicationStatus.WorkOn, status);
    }

    [Fact]
    public void OtherTypesAreTakenAsSentAndNoPrivacyGivesNoStatus()
    {
        var (document, status) = SendAndAsk(new { ProcessId = 7003, DocumentType = "application/pdf", Document = "Manual" },
            "firefox.exe", 7003);

        Assert.Equal("Manual", document.DocumentGroupName);
        Assert.Equal("Manual", document.DocumentName);
        Assert.Equal("application/pdf", document.DocumentType);
        Assert.Null(status);
    }

    [Fact]
    public void UrlThatIsNotOneGivesNoDocument()
    {
        SendAndAsk(new { ProcessId = 7004, Url = "https://example.org/" }, "opera.exe", 7004);
        var (document, status) = SendAndAsk(new { ProcessId = 7004, Url = "not a url", IsPrivate = false }, "opera.exe", 7004);

        Assert.Null(document);
        Assert.Equal(ApplicationStatus.WorkOn, status);
    }
}
