namespace Plugins.CustomTitle;

public partial class CustomTitlePlugin
{
    /// <summary>The rules file's name in the data folder, where it was kept before the local rules file.</summary>
    public const string RulesFileName = "CustomTitleRules.txt";

    /// <summary>The setting that, when true, names a document by its recent file from the program's jump list.</summary>
    public const string IsEnabledSetting = "CustomTitle.JumpListRecentFileEnabled";
}
