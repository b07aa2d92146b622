using System.Configuration;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Xunit;

namespace CalnoVo.Agent.Tests;

/// <summary>The server stand-in of stubs/CalnoVoServer, started on the tests' ServerUrl.</summary>
public sealed class StandIn : IDisposable
{
    private static readonly string Url = ConfigurationManager.AppSettings["ServerUrl"];
    private static readonly HttpClient Http = new();
    private readonly Process _process;

    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "calnovo-" + Guid.NewGuid().ToString("N"));

    public StandIn()
    {
        var dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/CalnoVoServer/bin/Debug/net10.0/CalnoVoServer.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --DataDir \"{DataDir}\"") { UseShellExecute = false };
        start.EnvironmentVariables["Logging__LogLevel__Default"] = "Warning";
        _process = Process.Start(start)!;
        for (var tries = 0; ; tries++)
        {
            try { Agents(); return; }
            catch when (tries < 100) { Thread.Sleep(200); }
        }
    }

    public JsonElement Agents() => JsonDocument.Parse(Http.GetStringAsync(Url + "/agents").Result).RootElement;

    public JsonElement Agent(string id) => Agents().EnumerateArray().Single(a => a.GetProperty("id").GetString() == id);

    public void Post(string path, string json = "") =>
        Http.PostAsync(Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}

[CollectionDefinition("stand-in")]
public class StandInCollection : ICollectionFixture<StandIn> { }
