// Stand-in for what the host tells a plug-in about where it lives: the folder its assembly was
// loaded from and the plug-in's own content folder.
namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public partial class PluginContext
    {
        public string AssemblyDir { get; set; }
        public string ContentDir { get; set; }
    }
}
