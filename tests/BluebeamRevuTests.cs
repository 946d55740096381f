using System;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Xunit;

namespace Plugins.Tests;

public class BluebeamRevuTests : IDisposable
{
    // A major version of its own, so the metadata file the test writes is its alone.
    private const int Version = 9004;
    private readonly string _folder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), $"Revu.{Version}");
    private readonly IDocumentRetreiver _retriever =
        new PluginHost(typeof(BluebeamRevu.BluebeamRevuRetriever).Assembly).DocumentRetreivers.Single();

    public BluebeamRevuTests()
    {
        Directory.CreateDirectory(_folder);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "PRMMetadata.dat"), Path.Combine(_folder, "PRMMetadata.dat"), true);
    }

    public void Dispose() => Directory.Delete(_folder, true);

    private DocumentInfo Get(string title, string process = "Revu.exe", int? version = Version) =>
        _retriever.GetDocument(new ApplicationInfo { ProcessName = process, WindowTitle = title, ProductMajorPart = version });

    [Fact]
    public void ProjectOfTheWindowTitleIsTheDocument()
    {
        var document = Get("Revu - Tower A - Studio Session");

        Assert.Equal("Tower A.bfx", document.DocumentGroupName);
        Assert.Equal("/projects/Tower/Tower A.bfx", document.DocumentName);
        Assert.Equal("PROJECT", document.DocumentType);
    }

    [Fact]
    public void StandaloneAndUnsavedTitlesFindTheirProjects()
    {
        Assert.Equal("/projects/Bridge/Bridge.bfx", Get("Revu - Bridge+Studio", "bluebeamcloud.exe").DocumentName);
        Assert.Equal("/projects/Plaza/Plaza North.bfx", Get("Revu - Plaza North* - Studio Session").DocumentName);
    }

    [Fact]
    public void OtherProgramsUnknownProjectsAndMissingFilesGiveNone()
    {
        Assert.Null(Get("Revu - Tower A - Studio Session", "notepad.exe"));
        Assert.Null(Get("Revu - Nowhere - Studio Session"));
        Assert.Null(Get("Revu - Tower A - Studio Session", version: null));
        Assert.Null(Get("Revu - Tower A - Studio Session", version: Version + 1));
    }
}
