/*
 * Models one segment of a video timeline, holding its source duration and start, its playback
 * speed, and display strings derived from them. Setters raise change notifications for every
 * derived property that depends on them, because those properties have no setters and bindings
 * refresh only on these names. Output timings divide the source duration by speed. Static helpers
 * sum these timings over a list to get the total length and the frame count, and chain output
 * start times in list order. The class converts to and from LBTimeline, using invariant-culture
 * strings measured in seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Helpers.Classes.EventPreferences;
using Helpers.Localization;

namespace Helpers.Classes;

public class VideoTimeline : BaseClass
{
    public double Speed
    {
        get => _speed;
        // Besides the display strings, this also notifies the start and end strings and the output
        // duration, because the end time is computed from duration divided by speed.
        set
        {
            _speed = value;

            NotifyPropertyChanged("Speed");
            NotifyPropertyChanged("SpeedStringValue");
            NotifyPropertyChanged("IsTurtleIconVisible");
            NotifyPropertyChanged("IsRabbitIconVisible");
            NotifyPropertyChanged("RecommendedFps");
            NotifyPropertyChanged("RecommendedFpsText");
            NotifyPropertyChanged("UserSpecifiedDurationAndSpeedStringValue");
            NotifyPropertyChanged("OutputAdjustedDurationInMilliseconds");
            NotifyPropertyChanged("StartTimeStringValue");
            NotifyPropertyChanged("EndTimeStringValue");
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string UserSpecifiedDurationAndSpeedStringValue =>
        UserSpecifiedDurationStringValue + " @ " + SpeedStringValue;

    /// <summary>
    /// Speed is matched against the table's double keys exactly, so an unlisted value such as 0.3
    /// falls back to the dictionary's first value.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string SpeedStringValue =>
        _speedAndStringDictionary.ContainsKey(Speed)
            ? _speedAndStringDictionary[Speed]
            : _speedAndStringDictionary.Values.First();

    /// <summary>
    /// The multiplier is roughly the reciprocal of speed, for example 2x gives "0.5". Any speed not
    /// in the table falls back to the 1x entry, "1".
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string PtsMultiplierValue =>
        _speedAndPtsMultiplierValuesDictionary.ContainsKey(Speed)
            ? _speedAndPtsMultiplierValuesDictionary[Speed]
            : _speedAndPtsMultiplierValuesDictionary[1];

    /// <summary>
    /// At speeds strictly between 0.75 and 1.25, such as 1.0, neither this nor the rabbit icon
    /// shows.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public bool IsTurtleIconVisible => Speed <= 0.75;

    [Newtonsoft.Json.JsonIgnore]
    public bool IsRabbitIconVisible => Speed >= 1.25;

    /// <summary>
    /// Width is a 150 base plus one unit per 25 ms, so 5000 ms gives 350.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public double RectangleWidth => 150 + (DurationInMilliseconds / 25.0);

    public int DurationInMilliseconds
    {
        get => _durationInMilliseconds;
        // Output duration and end time are both derived from this value, so they are notified here
        // too.
        set
        {
            _durationInMilliseconds = value;

            NotifyPropertyChanged("DurationInMilliseconds");
            NotifyPropertyChanged("DurationInSeconds");
            NotifyPropertyChanged("RectangleWidth");
            NotifyPropertyChanged("EndTimeStringValue");
            NotifyPropertyChanged("DurationStringValue");
            NotifyPropertyChanged("OutputAdjustedDurationInMilliseconds");
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public double DurationInSeconds => DurationInMilliseconds / 1000.0;

    public int StartTimeInMilliseconds
    {
        get => _startTimeInMilliseconds;
        set
        {
            _startTimeInMilliseconds = value;

            NotifyPropertyChanged("StartTimeInMilliseconds");
            NotifyPropertyChanged("StartTimeStringValue");
            NotifyPropertyChanged("EndTimeStringValue");
        }
    }

    /// <summary>
    /// Not serialized. RecalculateOutputAdjustedStartTimes sets this from the segments before it.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public double OutputAdjustedStartTimeInMilliseconds
    {
        get => _outputAdjustedStartTimeInMilliseconds;
        set
        {
            _outputAdjustedStartTimeInMilliseconds = value;

            NotifyPropertyChanged("OutputAdjustedStartTimeInMilliseconds");
            NotifyPropertyChanged("StartTimeStringValue");
            NotifyPropertyChanged("EndTimeStringValue");
        }
    }

    /// <summary>
    /// A zero speed yields 0 instead of dividing. Otherwise 3000 ms at 0.5x gives 6000 ms.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public double OutputAdjustedDurationInMilliseconds => Speed == 0 ? 0 : DurationInMilliseconds / Speed;

    [Newtonsoft.Json.JsonIgnore]
    public string StartTimeStringValue
    {
        get { return string.Format(CultureInfo.InvariantCulture, "{0}s", OutputAdjustedStartTimeInMilliseconds / 1000d); }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string EndTimeStringValue
    {
        // For example, an output start of 2000 and 3000 ms at 2x gives (2000 + 1500) / 1000, which
        // is "3.5s".
        get { return string.Format(CultureInfo.InvariantCulture, "{0}s", (OutputAdjustedStartTimeInMilliseconds + OutputAdjustedDurationInMilliseconds) / 1000d); }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string DurationStringValue
    {
        get { return string.Format(CultureInfo.InvariantCulture, "{0}s", DurationInMilliseconds / 1000d); }
    }

    [Newtonsoft.Json.JsonIgnore]
    public int UserSpecifiedDurationInMilliseconds
    {
        get => _userSpecifiedDurationInMilliseconds;
        set
        {
            _userSpecifiedDurationInMilliseconds = value;

            NotifyPropertyChanged("UserSpecifiedDurationStringValue");
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string UserSpecifiedDurationStringValue
    {
        get { return string.Format(CultureInfo.InvariantCulture, "{0}s", UserSpecifiedDurationInMilliseconds / 1000d); }
    }

    public bool IsLast
    {
        get => _isLast;
        set
        {
            _isLast = value;

            NotifyPropertyChanged("IsLast");
        }
    }

    [Newtonsoft.Json.JsonIgnore]
    public string OriginalSpeedVideoFileFullPath { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public string AdjustedSpeedVideoFileFullPath { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public int RecommendedFps
    {
        // The first two checks are exact matches. Any other speed up to 0.75, including 0.5 and 0,
        // gets 60; everything above gets 30.
        get
        {
            if (Speed == 0.125) return 240;
            if (Speed == 0.25) return 120;
            if (Speed <= 0.75) return 60;
            return 30;
        }
    }

    /// <summary>
    /// Substitutes the {fps} placeholder in the localized label with the invariant-culture number.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string RecommendedFpsText =>
        SettingsText.Instance.SettingsVideoLabel_Recommended_framerate_fps.Replace("{fps}",
            RecommendedFps.ToString(CultureInfo.InvariantCulture));

    [Newtonsoft.Json.JsonIgnore]
    public int AdjustedSpeedVideoStartTimeInMilliseconds { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public int AdjustedSpeedVideoDurationInMilliseconds { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public int AdjustedSpeedVideoEndTimeInMilliseconds { get; set; }

    /// <summary>
    /// Each source duration is divided by its speed and the results are summed, with a single
    /// round-up at the end. For example, 1000 ms at 2x plus 1000 ms at 0.75x is 500 + 1333.33,
    /// which rounds up to 1834.
    /// </summary>
    public static int CalculateAdjustedFinalVideoDurationInMilliseconds(List<VideoTimeline> videoTimelines)
    {
        return (int)Math.Ceiling(videoTimelines.Select(v => v.DurationInMilliseconds / v.Speed).Sum());
    }

    /// <summary>
    /// Starts follow enumeration order. Each segment's start is the sum of the output durations
    /// before it, so 4000 ms at 2x followed by another segment gives starts of 0 and 2000.
    /// </summary>
    public static void RecalculateOutputAdjustedStartTimes(IEnumerable<VideoTimeline> videoTimelines)
    {
        var start = 0d;

        foreach (var t in videoTimelines)
        {
            t.OutputAdjustedStartTimeInMilliseconds = start;

            start += t.OutputAdjustedDurationInMilliseconds;
        }
    }

    /// <summary>
    /// Per segment, the frame count is the duration divided by speed and by the applied ratio,
    /// times fps, divided by 1000. The counts are summed and then rounded up. For example, 2000 ms
    /// at 0.5x with ratio 1 at 30 fps gives 2000 * 2 * 30 / 1000 = 120.
    /// </summary>
    public static int CalculateRequiredFramesToGenerateVideoTimelines(List<VideoTimeline> videoTimelines,
        double frameRateInFps, double speedRatioAppliedInVideo)
    {
        return (int)Math.Ceiling(
            videoTimelines.Select(v => ((v.DurationInMilliseconds * (1 / v.Speed / speedRatioAppliedInVideo)) *
                                        frameRateInFps) / 1000d).Sum());
    }

    /// <summary>
    /// Writes the source start, not the output-adjusted start, converted to seconds.
    /// </summary>
    public LBTimeline ConvertToLBTimeline()
    {
        return new LBTimeline
        {
            Duration = DurationInSeconds.ToString(CultureInfo.InvariantCulture),
            Speed = Speed.ToString(CultureInfo.InvariantCulture),
            StartTime = (StartTimeInMilliseconds / 1000d).ToString(CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// double.Parse throws on null or malformed text. The int cast truncates fractional
    /// milliseconds. Speed is parsed as given, so it must equal a table key to get its label and
    /// multiplier.
    /// </summary>
    public static VideoTimeline BuildFromLBTimeline(LBTimeline timeline)
    {
        return new VideoTimeline
        {
            DurationInMilliseconds = (int)(double.Parse(timeline.Duration, CultureInfo.InvariantCulture) * 1000),
            Speed = double.Parse(timeline.Speed, CultureInfo.InvariantCulture),
            StartTimeInMilliseconds = (int)(double.Parse(timeline.StartTime, CultureInfo.InvariantCulture) * 1000)
        };
    }

    #region Private Members

    /// <summary>
    /// Display labels keyed by the exact speeds the property lookups recognise.
    /// </summary>
    private Dictionary<double, string> _speedAndStringDictionary = new()
    {
        { 0.125, "0.125x" },
        { 0.25, "0.25x" },
        { 0.50, "0.50x" },
        { 0.75, "0.75x" },
        { 1, "1x" },
        { 1.25, "1.25x" },
        { 1.50, "1.50x" },
        { 1.75, "1.75x" },
        { 2, "2x" },
        { 4, "4x" },
        { 5, "5x" },
        { 6, "6x" },
        { 7, "7x" },
        { 8, "8x" }
    };

    /// <summary>
    /// Reciprocals of speed kept as text, with inexact ones cut short, such as 0.66 for 1.5x.
    /// </summary>
    private Dictionary<double, string> _speedAndPtsMultiplierValuesDictionary = new()
    {
        { 0.125, "8" },
        { 0.25, "4" },
        { 0.50, "2" },
        { 0.75, "1.33" },
        { 1, "1" },
        { 1.25, "0.8" },
        { 1.50, "0.66" },
        { 1.75, "0.57" },
        { 2, "0.5" },
        { 4, "0.25" },
        { 5, "0.2" },
        { 6, "0.166" },
        { 7, "0.142" },
        { 8, "0.125" }
    };
    /// <summary>
    /// Backing fields for the notifying properties above. Only the JSON-visible ones, speed,
    /// duration, start and IsLast, are persisted.
    /// </summary>
    private double _speed;
    private int _durationInMilliseconds;
    private int _startTimeInMilliseconds;
    private double _outputAdjustedStartTimeInMilliseconds;
    private int _userSpecifiedDurationInMilliseconds;
    private bool _isLast;

    #endregion
}
