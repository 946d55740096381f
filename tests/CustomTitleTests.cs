using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Xunit;

namespace Plugins.Tests;

public class CustomTitleTests : IDisposable
{
    private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
    private readonly string _root = Path.Combine(Path.GetTempPath(), "CustomTitleTests-" + Guid.NewGuid().ToString("N"));
    private readonly string _jumpList = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        "Microsoft", "Windows", "Recent", "AutomaticDestinations", Guid.NewGuid().ToString("N") + ".automaticDestinations-ms");
    private readonly List<string> _madeDirs = new();
    private readonly List<PluginHost> _hosts = new();
    private GlobalAppSettings _settings;

    private string AssemblyDir => Path.Combine(_root, "assembly");
    private string DataDir => Path.Combine(_root, "data");
    private string ContentDir => Path.Combine(_root, "content");
    private string LocalRules => Path.Combine(ContentDir, "CustomTitleRulesLocal.txt");
    private string OldRules => Path.Combine(DataDir, CustomTitlePlugin.RulesFileName);

    public CustomTitleTests()
    {
        Directory.CreateDirectory(AssemblyDir);
        Directory.CreateDirectory(DataDir);
        File.Copy(Path.Combine(Data, "CustomTitleRulesCommon.txt"), Path.Combine(AssemblyDir, "CustomTitleRulesCommon.txt"));
    }

    public void Dispose()
    {
        _hosts.ForEach(x => x.Dispose());
        Directory.Delete(_root, true);
        if (File.Exists(_jumpList)) File.Delete(_jumpList);
        _madeDirs.ForEach(x => Directory.Delete(x));
    }

    private IDocumentRetreiver Start(bool? jumpList = null)
    {
        var values = new Dictionary<string, string>();
        if (jumpList != null) values[CustomTitlePlugin.IsEnabledSetting] = jumpList.ToString();
        _settings = new GlobalAppSettings(DataDir, values);
        var host = new PluginHost(typeof(CustomTitlePlugin).Assembly,
            new PluginContext { AssemblyDir = AssemblyDir, ContentDir = ContentDir }, _settings);
        _hosts.Add(host);
        return host.DocumentRetreivers.Single();
    }

    private static ApplicationInfo Window(string process, string title, int handle = 1) =>
        new() { ProcessName = process, WindowTitle = title, ProcessId = Environment.ProcessId, WindowHandle = handle };

    private void WriteJumpList(params string[] recentFiles)
    {
        for (var dir = Path.GetDirectoryName(_jumpList); !Directory.Exists(dir); dir = Path.GetDirectoryName(dir))
            _madeDirs.Add(dir);
        Directory.CreateDirectory(Path.GetDirectoryName(_jumpList)!);
        File.WriteAllLines(_jumpList, recentFiles.Prepend(Process.GetCurrentProcess().MainModule!.FileName));
    }

    [Fact]
    public void RulesFilesGiveDocumentsFromTitles()
    {
        Directory.CreateDirectory(ContentDir);
        File.Copy(Path.Combine(Data, "CustomTitleRulesLocal.txt"), LocalRules);
        var retriever = Start();
        string Get(string process, string title) =>
            retriever.GetDocument(Window(process, title)) is { } d ? $"{d.DocumentGroupName}|{d.DocumentName}|{d.DocumentType}" : null;

        Assert.Equal("cat.png|cat.png|custom", Get("MSPaint.exe", "cat.png - Paint"));
        Assert.Equal("Budget.xlsx|Budget|custom", Get("excel.exe", "Budget.xlsx - Excel"));
        Assert.Equal("Shop|Shop/main.cs|custom", Get("code.exe", "main.cs - Shop - Code"));
        Assert.Equal("Notes: todo.txt|Notes: todo.txt|custom", Get("notepad.exe", "todo.txt - Notepad")); // local first
        Assert.Null(Get("winword.exe", "Letter.docx - Word")); // a comment line
        Assert.Null(Get("wordpad.exe", "todo.txt - Notepad"));
        Assert.Null(Get("mspaint.exe", "cat.png - Photos"));
    }

    [Fact]
    public void StartMovesTheOldRulesFileAndMakesAMissingLocalFile()
    {
        const string rules = "notepad.exe;^(.*) - Notepad$;;Old: $1";
        File.WriteAllText(OldRules, rules);
        var retriever = Start();
        Assert.False(File.Exists(OldRules));
        Assert.Equal(rules, File.ReadAllText(LocalRules));
        Assert.Equal("Old: a.txt", retriever.GetDocument(Window("notepad.exe", "a.txt - Notepad")).DocumentName);

        File.WriteAllText(OldRules, "excel.exe;(.*)");
        Start();
        Assert.True(File.Exists(OldRules)); // local rules are kept
        Assert.Equal(rules, File.ReadAllText(LocalRules));

        File.WriteAllText(OldRules, "{}");
        File.Delete(LocalRules);
        Start();
        Assert.False(File.Exists(OldRules));
        Assert.Equal("{}", File.ReadAllText(LocalRules));

        File.WriteAllText(OldRules, rules);
        Start();
        Assert.False(File.Exists(OldRules));
        Assert.Equal(rules, File.ReadAllText(LocalRules)); // an empty local file gives way
    }

    [Fact]
    public void EditingTheLocalRulesFileChangesTheNextAnswer()
    {
        var retriever = Start();
        var window = Window("notepad.exe", "todo.txt - Notepad");
        Assert.Equal("todo.txt", retriever.GetDocument(window).DocumentName);

        File.WriteAllText(LocalRules, "notepad.exe;^(.*) - Notepad$;;Edited: $1");
        var name = "";
        for (var i = 0; i < 50 && name != "Edited: todo.txt"; i++, Thread.Sleep(100))
            name = retriever.GetDocument(window).DocumentName;
        Assert.Equal("Edited: todo.txt", name);

        // An editor that saves by renaming a temporary file onto the rules file.
        var saved = Path.Combine(ContentDir, "rules.tmp");
        File.WriteAllText(saved, "notepad.exe;^(.*) - Notepad$;;Saved: $1");
        File.Move(saved, LocalRules, true);
        for (var i = 0; i < 50 && name != "Saved: todo.txt"; i++, Thread.Sleep(100))
            name = retriever.GetDocument(window).DocumentName;
        Assert.Equal("Saved: todo.txt", name);
    }

    [Fact]
    public void WithTheJumpListSettingOnTheNameIsTheRecentFilesPath()
    {
        WriteJumpList("/pictures/dog.png", "/pictures/cat.png");

        Assert.Equal("/pictures/cat.png", Start(true).GetDocument(Window("mspaint.exe", "cat.png - Paint")).DocumentName);
        var off = Start(false);
        Assert.Equal("cat.png", off.GetDocument(Window("mspaint.exe", "cat.png - Paint")).DocumentName);

        _settings.Set(CustomTitlePlugin.IsEnabledSetting, "true");
        Assert.Equal("/pictures/cat.png", off.GetDocument(Window("mspaint.exe", "cat.png - Paint", 2)).DocumentName);
    }

    [Fact]
    public void AWindowLooksInTheJumpListAgainUntilItsRetriesAreSpent()
    {
        WriteJumpList("/pictures/dog.png");
        var retriever = Start(true);
        var early = Window("mspaint.exe", "new.png - Paint");
        Assert.Equal("new.png", retriever.GetDocument(early).DocumentName);
        WriteJumpList("/pictures/new.png");
        Assert.Equal("/pictures/new.png", retriever.GetDocument(early).DocumentName);

        var late = Window("mspaint.exe", "late.png - Paint");
        for (var i = 0; i < 3; i++) Assert.Equal("late.png", retriever.GetDocument(late).DocumentName);
        WriteJumpList("/pictures/late.png");
        Assert.Equal("late.png", retriever.GetDocument(late).DocumentName);
    }
}
