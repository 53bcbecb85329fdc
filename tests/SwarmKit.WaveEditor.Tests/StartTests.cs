/*
 * The mod's start, in the example's way: template, stage count, empty waves folder.
 */
using SwarmKit.WaveEditor.Services;
using Xunit;

namespace SwarmKit.WaveEditor.Tests;

public sealed class StartTests : GameTest
{
    [Fact]
    public void Start_WritesTheTemplateAndLoadsNoOverride()
    {
        Assert.True(File.Exists(Path.Combine(WaveOverrideService.OverrideDirectory, "_exemple.waves.json.txt")));
        Assert.Contains("Template written", StartLog.ToString());
        Assert.Contains("2 stage(s) loaded: Cipanku, Tucma.", Log.ToString());
        Assert.Contains("No wave override in", Log.ToString());
        Assert.Empty(WaveOverrideService.AppliedOverrides);
    }
}
