using System;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client.Plugins;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Plugins.Brave;
using Plugins.Common;
using UIAComWrapper;
using Xunit;

namespace Plugins.Tests;

public class BraveTests
{
    private const string Url = "https://search.example/find?q=tracker";
    private readonly PluginHost _host = new(typeof(Brave89Automation).Assembly);

    /// <summary>The automation path that the class builds from its rules.</summary>
    private AutomationPath PathOf(Type automation) =>
        (AutomationPath)automation.GetField("path", BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetValue(Activator.CreateInstance(automation, _host.Resolve<ILoggerFactory>()));

    private static AutomationElement E(ControlType type, params AutomationElement[] children) => new(type, null, null, children);

    /// <summary>
    /// A window whose address bar is below the given number of panes, a toolbar and a group; a branch
    /// before it starts the same way and leads nowhere.
    /// </summary>
    private static nint Window(nint handle, int panes)
    {
        var chain = E(ControlType.ToolBar, E(ControlType.Button), E(ControlType.Group, new AutomationElement(ControlType.Edit, "Address", Url)));
        var decoy = E(ControlType.Group, E(ControlType.Edit));
        for (var i = 0; i < panes; i++)
        {
            chain = E(ControlType.Pane, chain);
            decoy = E(ControlType.Pane, decoy);
        }

        AutomationElement.SetWindow(handle, E(ControlType.Pane, decoy, chain));
        return handle;
    }

    [Theory]
    [InlineData(typeof(Brave89Automation), 3)]
    [InlineData(typeof(Brave92Automation), 4)]
    public void AddressBarAtTheEndOfTheChainGivesTheUrlText(Type automation, int panes)
    {
        var path = PathOf(automation);
        var window = Window(8900 + panes, panes);

        Assert.True(path.TestPath(window));
        Assert.Equal(Url, path.GetTextValue(window));
    }

    [Fact]
    public void EachChainMissesTheOtherVersionsWindowAndUnknownWindows()
    {
        var path89 = PathOf(typeof(Brave89Automation));
        var path92 = PathOf(typeof(Brave92Automation));

        Assert.False(path89.TestPath(Window(8990, 4)));
        Assert.Null(path89.GetTextValue(8990));
        Assert.False(path92.TestPath(Window(8991, 3)));
        Assert.False(path92.TestPath(8992));
        Assert.Null(path92.GetTextValue(8992));
    }

    [Fact]
    public void HostCreatesTheJobsAndEachStopsAtTheHiddenProcessName()
    {
        var application = new ApplicationInfo { ProcessName = "brave.exe", ProductMajorPart = 95, WindowHandle = 8993 };

        Assert.Equal(new[] { "Brave89UrlRetreiver", "Brave92UrlRetreiver" }, _host.DocumentRetreivers.Select(r => r.GetType().Name).Order());
        foreach (var retriever in _host.DocumentRetreivers)
            Assert.Equal("b.ao", Assert.Throws<NotSupportedException>(() => retriever.GetDocument(application)).Message);
        var provider = Assert.IsType<Brave70ApplicationStatusProvider>(Assert.Single(_host.StatusProviders));
        Assert.Equal("b.ao", Assert.Throws<NotSupportedException>(
            () => provider.GetApplicationStatus(new ActiveProcess { ProcessName = "brave.exe", ProductMajorPart = 95 }, 8993)).Message);
    }
}
