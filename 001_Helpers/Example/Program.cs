using System;
using System.Collections.Generic;
using System.IO;
using Helpers.Classes;
using Helpers.Enums;

// Off Windows, keep the per-user folders of this run in a temp folder instead of the real profile
// (they must exist: a missing special folder reads as "").
if (!OperatingSystem.IsWindows())
{
    var home = Path.Combine(Path.GetTempPath(), "helpers-example");
    foreach (var (variable, folder) in new[] { ("XDG_CONFIG_HOME", "config"), ("XDG_DATA_HOME", "data") })
    {
        Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(home, folder)).FullName);
    }
}

// App settings: loaded from the settings file (created with defaults the first time), changed, saved, read back.
var settings = AppSettings.Instance;
Console.WriteLine($"App settings file: {AppSettings.GetAppSettingsFile()}");
Console.WriteLine($"  language {settings.LanguageId}, web server port {settings.WebserverPort}");
settings.WebserverPort = settings.WebserverPort == 1500 ? 1501 : 1500;
settings.Save();
Console.WriteLine($"  saved port {settings.WebserverPort}, read back {AppSettings.Load().WebserverPort}");

// An event asset id for a landscape animated overlay file named "My Overlay!.webm".
var timeStampId = EventAsset.GetNewTimeStampId(isTemplate: false);
var assetId = EventAsset.BuildEventAssetId(timeStampId, EventAssetTypeEnum.VideoAnimatedOverlayLandscape, "My Overlay!", ".webm");
Console.WriteLine($"Event asset id: {assetId}");

// A video timeline: 3 s at 2x, 1 s at quarter speed, 2 s at normal speed.
var timelines = new List<VideoTimeline>
{
    new() { DurationInMilliseconds = 3000, Speed = 2 },
    new() { DurationInMilliseconds = 1000, Speed = 0.25 },
    new() { DurationInMilliseconds = 2000, Speed = 1 },
};
VideoTimeline.RecalculateOutputAdjustedStartTimes(timelines);
foreach (var t in timelines)
{
    Console.WriteLine($"  {t.DurationStringValue} @ {t.SpeedStringValue}: plays {t.StartTimeStringValue} to {t.EndTimeStringValue}, record at {t.RecommendedFps} fps");
}
Console.WriteLine($"Video timeline: {VideoTimeline.CalculateAdjustedFinalVideoDurationInMilliseconds(timelines)} ms, " +
                  $"{VideoTimeline.CalculateRequiredFramesToGenerateVideoTimelines(timelines, 30, 1)} frames at 30 fps");

// This machine's device id (read from, or minted into, the machine-wide data folder; per-user fallback).
Console.WriteLine($"Device id: {DeviceId.Value()} (again: {DeviceId.Value()})");
