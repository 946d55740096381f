using System;
using System.Collections.Generic;
using System.IO;
using System.Timers;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

/// <summary>
///     Browser message.
/// </summary>
public class BrowserMessage
{
    /// <summary>
    ///     Gets or sets a value indicating the process name.
    /// </summary>
    public string? ProcessName { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating the process Id.
    /// </summary>
    public int? ProcessId { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating the title.
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    ///     Gets or sets a value representing if window is private or not. If null, private is not supported by browser
    /// </summary>
    public bool? IsPrivate { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating the url on the browser.
    /// </summary>
    public string? Url { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating the type of document.
    /// </summary>
    public string? DocumentType { get; set; }

    /// <summary>
    ///     Gets or sets a value indicating the document.
    /// </summary>
    public string? Document { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating the name of the document.
    /// </summary>
    public string? DocumentName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating the group of the document
    /// </summary>
    public string? DocumentGroup { get; set; }
}

/// <summary>
///     The socket server for browsers.
/// </summary>
public partial class DocumentSocketServer
{
    private static LruCache<int?, BrowserMessage>? _documentCacheById;
    private static LruCache<string, BrowserMessage>? _documentCacheByProcessName;
    private int _portNo;
    private WebSocketServer? _webSocketServer;

    /// <summary>
    ///     Gets the cached browser messages by process id.
    /// </summary>
    public static LruCache<int?, BrowserMessage>? DocumentCacheById
    {
        get => _documentCacheById;

        private set => _documentCacheById = value;
    }

    public static LruCache<string, BrowserMessage>? DocumentCacheByProcessName
    {
        get => _documentCacheByProcessName;

        private set => _documentCacheByProcessName = value;
    }

    /// <summary>
    ///     Constructor for the browser socket server.
    /// </summary>
    public DocumentSocketServer()
    {
        _portNo = 2255;

        var cacheTimeSpan = TimeSpan.FromMinutes(5);
        _documentCacheByProcessName = new LruCache<string, BrowserMessage>(
            null,
            cacheTimeSpan,
            null,
            null,
            null
        );

        _documentCacheById = new LruCache<int?, BrowserMessage>(
            null,
            cacheTimeSpan,
            null,
            null,
            null
        );

        var timer = new Timer
        {
            AutoReset = true,
            Interval = 30000
        };

        timer.Elapsed += TimerOnElapsed;
        timer.Start();

        Initialize();
    }

    /// <summary>
    ///     Gets the currently opened browser tab information.
    /// </summary>
    /// <param name="processName">process name of the application that the url is loaded.</param>
    /// <param name="processId">process Id of the browser.</param>
    /// <returns>A valid document info, null otherwise.</returns>
    public static DocumentInfo? GetDocument(string processName, int? processId)
    {
        var browserMessage = GetBrowserMessage(processName, processId);
        if (browserMessage == null)
        {
            return null;
        }

        return GetDocumentInfo(browserMessage);
    }

    private static DocumentInfo? GetDocumentInfo(BrowserMessage browserMessage)
    {
        if (browserMessage.DocumentType == null)
        {
            return GetBrowserUrl(browserMessage);
        }

        var mime = browserMessage.DocumentType;
        var documentName = browserMessage.DocumentName ?? GetDocumentName(browserMessage.Document, mime);
        if (documentName == null)
        {
            return null;
        }
        
        var documentGroup = browserMessage.DocumentGroup ?? GetDocumentGroup(documentName, mime);
        
        var result = new DocumentInfo
        {
            DocumentGroupName = documentGroup,
            DocumentName = documentName,
            DocumentType = mime,
            Title = browserMessage.Title
        };
        return result;
    }

    private static DocumentInfo? GetBrowserUrl(BrowserMessage browserMessage)
    {
        browserMessage.Document = browserMessage.Url;
        browserMessage.DocumentType = DocumentInfoExtension.Url;
        return GetDocumentInfo(browserMessage);
    }

    private static string? GetDocumentName(string? document, string? mime)
    {
        if (mime != DocumentInfoExtension.Url)
        {
            return document;
        }
        
        var uri = UrlHelper.ExtractUrl(document);
        if (uri  == null)
        {
            return null;
        }

        return uri.ToString();
    }

    private static string? GetDocumentGroup(string documentName, string? mime)
    {
        if (mime == DocumentInfoExtension.Url)
        {
            var uri = UrlHelper.ExtractUrl(documentName);
            if (uri == null)
            {
                return null;
            }

            return uri.Host;
        }
        if(mime != DocumentInfoExtension.File)
        {
            return documentName;
        }
        
        return Path.GetFileName(documentName);
    }

    /// <summary>
    /// Gets a value representing if application window is private or not
    /// </summary>
    /// <param name="processName">process name of the application that the url is loaded.</param>
    /// <param name="processId">process Id of the browser.</param>
    /// <returns>True if the window is private, false if not, null if unknown.</returns>
    public static bool? IsPrivate(string processName, int? processId)
    {
        var browserMessage = GetBrowserMessage(processName, processId);
        if (browserMessage == null)
        {
            return null;
        }
        
        return browserMessage.IsPrivate;
    }


    private static BrowserMessage? GetBrowserMessage(string processName, int? processId)
    {
        var browserMessage = DocumentCacheById?.GetValueOrDefault(processId);
        
        if (browserMessage == null)
        {
            var providedName = _mapProcessNames?.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower();
            browserMessage = DocumentCacheByProcessName?.GetValueOrDefault(providedName);
        }

        return browserMessage;
    }

    private void TimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        Initialize();
    }

    /// <summary>
    ///     ProcessName to provided dictionary. when a new plugin provides value implement dictionary
    /// </summary>
    public static Dictionary<string,string> _mapProcessNames = new()
    {
        {"msedgeupdate.exe", "msedge.exe"}, 
        {"chrome_proxy.exe", "msedge.exe"}, 
        {"browser_broker.exe", "msedge.exe"}, 
        {"msedgewebview2.exe", "msedge.exe"}, 
        {"opera.exe", "msedge.exe"}
    };
}
