/*
 * Sets up a plugin that keeps the jump-list recent-file retriever's enabled flag in step with
 * global app settings and prepares the rules file for custom titles. The constructor subscribes to
 * settings changes and applies the current snapshot once. It then moves any rules file from the
 * data directory to the title retriever's local path and makes sure a file exists there. Dispose
 * ends the subscription and disposes the title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle;

[Plugin]
public partial class CustomTitlePlugin : IDisposable
{
    private readonly CustomTitleRetreiver _customTitleRetreiver;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
    private readonly IDisposable _subscription;

    public CustomTitlePlugin(GlobalAppSettings appSettings, JumpListRecentFileRetriever jumpListRecentFileRetriever, CustomTitleRetreiver customTitleRetreiver)
    {
        // Must be assigned before the subscription and the direct call below, because
        // AppSettingsChanged uses this field.
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        _subscription = appSettings.SafeSubscribe<IGlobalAppSettingsSnapshot>(AppSettingsChanged);
        _customTitleRetreiver = customTitleRetreiver;
        var appSettingsSnapshot = appSettings.GetSnapshot();
        // Applies the current values now, so the flag is set without waiting for a change
        // notification.
        AppSettingsChanged(appSettingsSnapshot);

        var oldRulesFile = Path.Combine(appSettingsSnapshot.DataDir(), RulesFileName);
        var localRulesFile = _customTitleRetreiver.GetLocalRulesFilePath();

        MoveRulesFiles(oldRulesFile, localRulesFile);
        EnsureRuleFile(_customTitleRetreiver.GetLocalRulesFilePath());
    }

    private void AppSettingsChanged(IGlobalAppSettingsSnapshot appSettings)
    {
        var enabled = appSettings.Get<bool?>(IsEnabledSetting);
        // An unset value (null) counts as disabled.
        _jumpListRecentFileRetriever.SetIsEnabled(enabled ?? false);
    }

    private void MoveRulesFiles(string oldFile, string localFile)
    {
        try
        {
            if (!File.Exists(oldFile)) return;

            // Exactly "{}" counts as an empty rule set; any other text, even extra whitespace,
            // counts as real rules.
            var isOldCleaned = File.ReadAllText(oldFile) == "{}";

            if (isOldCleaned)
            {
                File.Delete(oldFile);
            }
            else
            {
                if (File.Exists(localFile))
                {
                    var isLocalCleaned = File.ReadAllText(localFile) == "{}";

                    // The local file already holds real rules, so it is kept and the old file
                    // stays where it is.
                    if (!isLocalCleaned)
                        return;

                    // File.Move throws if the destination exists, so the empty local file is
                    // removed first.
                    File.Delete(localFile);
                }
                else
                {
                    EnsureDirectory(localFile);
                }

                File.Move(oldFile, localFile);
            }
        }
        catch (Exception e)
        {
            // Errors are logged and swallowed, so the constructor still goes on to EnsureRuleFile.
            ApplicationLog.WriteError(e);
        }
    }

    private void EnsureRuleFile(string filePath)
    {
        try
        {
            if (File.Exists(filePath)) return;

            EnsureDirectory(filePath);
            // Writes the same "{}" placeholder that MoveRulesFiles treats as empty.
            File.WriteAllText(filePath, "{}");
            ApplicationLog.WriteInfo("Plugin CustomTitle. Created directory for rule. DirectoryPath: {filePath}", filePath);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }
    }

    private static void EnsureDirectory(string filePath)
    {
        var directoryPath = Path.GetDirectoryName(filePath);
        // GetDirectoryName returns null for a root path, and then nothing is created.
        if (directoryPath != null && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
    }

    public void Dispose()
    {
        _subscription.Dispose();
        _customTitleRetreiver.Dispose();
    }
}
