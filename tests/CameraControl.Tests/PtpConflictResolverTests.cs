using System.Reflection;
using CameraControl.Core;
using Xunit;

namespace CameraControl.Tests;

/// <summary>Which running programs count as vendor utilities holding the camera's USB interface.</summary>
public class PtpConflictResolverTests
{
    /// <summary>The names the resolver lists exactly, read from the class rather than copied here.</summary>
    private static IReadOnlyCollection<string> ListedNames() =>
        (IReadOnlyCollection<string>)typeof(PtpConflictResolver)
            .GetField("ExactCompetingProcessNames", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    [Fact]
    public void Listed_names_match_in_any_case_with_spaces_and_an_exe_suffix()
    {
        var names = ListedNames();
        Assert.NotEmpty(names);
        foreach (var name in names)
        {
            Assert.True(PtpConflictResolver.IsCompetingProcessName(name), name);
            Assert.True(PtpConflictResolver.IsCompetingProcessName($"  {name.ToUpperInvariant()}.exe "), name + " (upper case, .exe, spaces)");
        }
        // Versioned variants of some listed utilities are caught by their name prefix.
        Assert.Contains(names, n => PtpConflictResolver.IsCompetingProcessName(n + " 9"));
    }

    [Theory]
    [InlineData("Remote", "C:\\Program Files\\Sony\\Remote\\Remote.exe", true)]
    [InlineData("Remote", "C:\\Tools\\Desktop Helper\\Remote.exe", false)]
    [InlineData("Remote", null, false)]
    [InlineData("explorer", "Sony", false)]
    [InlineData("", null, false)]
    [InlineData("   ", null, false)]
    public void Other_names_match_only_by_the_remote_rule(string processName, string? metadata, bool expected)
    {
        Assert.Equal(expected, PtpConflictResolver.IsCompetingProcessName(processName, () => metadata));
    }

}
