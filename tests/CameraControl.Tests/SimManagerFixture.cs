using System.Text.Json;
using CameraControl.Core;
using DalleVik;
using Xunit;

namespace CameraControl.Tests;

/// <summary>
/// One real UniversalCameraManager over three simulated cameras (one of each maker), started once
/// for the tests of the "manager" collection; its HTTP server listens on a port of its own.
/// </summary>
public sealed class SimManagerFixture : IDisposable
{
    public const int Port = 58451;
    public const string CanonSerial = "CN001", NikonId = "NK001", SonyId = "SN001";
    public const string Cameras = "Canon|Sim C1|CN001;Nikon|Sim N1|NK001;Sony|Sim S1|SN001";

    private readonly bool _mmfExisted;

    public SimManagerFixture()
    {
        // The stand-ins read the setting on each look, so it is set before the manager discovers.
        Environment.SetEnvironmentVariable("CAMERA_SIM", Cameras);
        Manager = new UniversalCameraManager(Port);
        _mmfExisted = File.Exists(Manager.MmfFallback.FilePath);
        if (!Manager.InitializeAsync().GetAwaiter().GetResult())
            throw new InvalidOperationException("UniversalCameraManager.InitializeAsync returned false");
        // The Canon id is made from its index and model; the others are their serials.
        CanonId = Manager.GetConnectedCameras().Single(c => c.SerialNumber == CanonSerial).Id;
        Folder = new TempFolder();
    }

    public UniversalCameraManager Manager { get; }
    public string CanonId { get; }
    public TempFolder Folder { get; }

    /// <summary>
    /// One command through the program's public entry point, answered as parsed JSON; "{canon}" in
    /// the command stands for the Canon camera's id.
    /// </summary>
    public JsonElement Run(string json, Action<object>? onEvent = null) =>
        JsonDocument.Parse(Program.ProcessCommandJsonAsync(Manager, json.Replace("{canon}", CanonId), onEvent).GetAwaiter().GetResult()).RootElement;

    public string Id(string idOrPlaceholder) => idOrPlaceholder == "{canon}" ? CanonId : idOrPlaceholder;

    public void Dispose()
    {
        string mmf = Manager.MmfFallback.FilePath;
        Manager.Dispose();
        if (!_mmfExisted) { try { File.Delete(mmf); } catch (IOException) { } }
        Folder.Dispose();
    }
}

[CollectionDefinition("manager")]
public sealed class ManagerCollection : ICollectionFixture<SimManagerFixture> { }
