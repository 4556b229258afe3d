/*
 * Tests for loading the plugin through BepInEx and for KLogger's severity filter. Each test runs
 * with a fresh temporary folder as the current directory, so the config file is written and read
 * there. Dispose restores the previous folder. Setting KLogger.mls to null clears any logger left
 * by an earlier test.
 */
using System;
using System.IO;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using Xunit;

namespace BrireVio.Tests;

public class PluginTests : HostTest
{
    /// <summary>
    /// A new empty folder for each test instance, so no earlier config file is read.
    /// </summary>
    private readonly string gameFolder = Directory.CreateTempSubdirectory().FullName;
    private readonly string previousFolder = Directory.GetCurrentDirectory();

    public PluginTests() => Directory.SetCurrentDirectory(gameFolder);

    /// <summary>
    /// The config file BepInEx keeps under the plugin's GUID.
    /// </summary>
    private string ConfigPath => Path.Combine(gameFolder, "BepInEx", "config", "brasatix.BrireVio.cfg");

    private static void LoadPlugin() => Chainloader.LoadPlugins(typeof(BrireVio).Assembly);

    [Fact]
    public void BepInExLoadsThePluginWhichWritesItsConfigAndLogsAtTheDefaultLevel()
    {
        KLogger.mls = null;

        LoadPlugin();

        Assert.Contains("Logging Output = User", File.ReadAllText(ConfigPath));
        Assert.Equal(LogSeverity.User, KLogger.CurrentSeverity);
        Assert.Contains("[Info: BrireVio] [Info] BrireVio v0.11.4 loaded successfully. :3", Output.ToString());
        Assert.True(Chainloader.PluginInfos.ContainsKey("brasatix.BrireVio"));
    }

    [Fact]
    public void TheLevelInTheConfigFileIsTheOneKLoggerStartsAt()
    {
        // The config is written before loading, so the plugin starts at the Bravenix level.
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllText(ConfigPath, "[Logging]\nLogging Output = Bravenix\n");

        LoadPlugin();

        Assert.Equal(LogSeverity.Bravenix, KLogger.CurrentSeverity);
        Assert.Contains("[Bravenix] Hi, I hope you like logs.", Output.ToString());
    }

    [Fact]
    public void ChangingTheSettingAtRunTimeMovesTheLevel()
    {
        LoadPlugin();
        // The entry is a private instance field, read by reflection from the loaded plugin.
        var entry = (ConfigEntry<LogSeverity>)typeof(BrireVio).GetField("logSeverityConfig", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(BrireVio.Instance);

        entry.Value = LogSeverity.ImportantOnly;
        KLogger.Info("dropped now");

        Assert.Equal(LogSeverity.ImportantOnly, KLogger.CurrentSeverity);
        Assert.Contains("LogSeverity changed to ImportantOnly", Output.ToString());
        Assert.DoesNotContain("dropped now", Output.ToString());
    }

    [Fact]
    public void MessagesAboveTheLevelAreDroppedAndImportantOnesAreWrittenAsErrorAndWarning()
    {
        KLogger.Init(new ManualLogSource("Levels"), LogSeverity.User);

        KLogger.Debug("a debug line");
        KLogger.Info("an info line");
        KLogger.Warning("a warning");

        var output = Output.ToString();
        Assert.DoesNotContain("a debug line", output);
        Assert.Contains("[Info: Levels] [Info] an info line", output);
        // At the User level a warning passes and is written twice, once as an error and once as a
        // warning.
        Assert.Contains("[Error: Levels] a warning", output);
        Assert.Contains("[Warning: Levels] a warning", output);
    }

    [Fact]
    public void NothingIsLoggedBeforeInit()
    {
        KLogger.mls = null;

        KLogger.Error("too early");

        // With no logger set, even an error writes nothing.
        Assert.Equal("", Output.ToString());
    }

    public override void Dispose()
    {
        // Restored before the base cleanup, so later tests run in the previous folder.
        Directory.SetCurrentDirectory(previousFolder);
        base.Dispose();
    }
}
