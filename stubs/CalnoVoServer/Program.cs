// STAND-IN for the CalnoVo server, to run and test the agent on this machine only. The real server is a
// relay that commands other machines; this one keeps its agents in memory, serves the agent's hub
// contract at /hub, plays the helper through plain HTTP on loopback, and writes what it receives
// (the last tiles, uploaded files) under its data folder (setting DataDir, default ./data).
//   GET  /agents                          every agent and what it sent
//   POST /agents/{id}/session?viewer=NAME  a helper asks for a session
//   POST /agents/{id}/input               an InputPacket as JSON
//   POST /agents/{id}/keyframe            asks for a full frame
//   POST /agents/{id}/end                 the helper ends the session
//   POST /files/{id}?name=NAME            the agent sends a file (the body)
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using CalnoVo.Shared;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = TransferLimits.MaxFileSize);
builder.Services.AddSignalR(o => o.MaximumReceiveMessageSize = 64 * 1024 * 1024);
var app = builder.Build();
Store.DataDir = Path.GetFullPath(app.Configuration["DataDir"] ?? "data");
var hub = app.Services.GetRequiredService<IHubContext<AgentHub>>();

IResult Tell(string id, string method, params object[] args)
{
    if (!Store.Agents.TryGetValue(id, out var agent) || agent.ConnectionId is not { } connection) return Results.NotFound();
    hub.Clients.Client(connection).SendCoreAsync(method, args);
    return Results.Ok();
}

app.MapHub<AgentHub>("/hub");
app.MapGet("/agents", () => Store.Agents.Values);
app.MapPost("/agents/{id}/session", (string id, string viewer) =>
{
    if (Store.Agents.TryGetValue(id, out var agent)) agent.Session = "requested";
    return Tell(id, ClientEvents.SessionRequested, viewer);
});
app.MapPost("/agents/{id}/input", (string id, InputPacket input) => Tell(id, ClientEvents.Input, input));
app.MapPost("/agents/{id}/keyframe", (string id) => Tell(id, ClientEvents.RequestKeyFrame));
app.MapPost("/agents/{id}/end", (string id) =>
{
    if (Store.Agents.TryGetValue(id, out var agent)) agent.Session = "ended";
    return Tell(id, ClientEvents.SessionEnded);
});
app.MapPost("/files/{id}", async (string id, string name, HttpRequest request) =>
{
    if (!Store.Agents.TryGetValue(id, out var agent)) return Results.NotFound();
    var files = Directory.CreateDirectory(Path.Combine(Store.DataDir, id, "files"));
    await using (var file = File.Create(Path.Combine(files.FullName, Path.GetFileName(name))))
        await request.Body.CopyToAsync(file);
    agent.Files.Enqueue(name);
    return Results.Ok();
});
app.Run();

static class Store
{
    public static readonly ConcurrentDictionary<string, Agent> Agents = new();
    public static string DataDir = "";
}

class Agent
{
    public string Id { get; init; } = "";
    public string Label { get; set; } = "";
    public string Edition { get; set; } = "";
    public string Version { get; set; } = "";
    public string Session { get; set; } = "none";
    public int FramesReceived { get; set; }
    public FrameInfo? LastFrame { get; set; }
    public ConcurrentQueue<string> Files { get; } = new();
    [JsonIgnore] public string? ConnectionId { get; set; }
}

record FrameInfo(int ScreenWidth, int ScreenHeight, bool KeyFrame, int Tiles);

class AgentHub : Hub
{
    Agent? Caller => Store.Agents.Values.FirstOrDefault(a => a.ConnectionId == Context.ConnectionId);

    public string? RegisterAgent(string? agentId, string edition, string label, string version)
    {
        if (!AgentEditions.IsValid(edition) || string.IsNullOrWhiteSpace(label)) return null;
        if (agentId == null || !Store.Agents.TryGetValue(agentId, out var agent))
            agent = Store.Agents.GetOrAdd(Random.Shared.Next(100_000_000, 1_000_000_000).ToString(), id => new Agent { Id = id });
        agent.Edition = edition;
        agent.Label = label;
        agent.Version = version;
        agent.ConnectionId = Context.ConnectionId;
        return agent.Id;
    }

    public void AnswerSession(bool accepted)
    {
        if (Caller is { } agent) agent.Session = accepted ? "active" : "denied";
    }

    public async Task SendFrame(FramePacket frame)
    {
        if (Caller is not { } agent) return;
        agent.FramesReceived++;
        agent.LastFrame = new(frame.ScreenWidth, frame.ScreenHeight, frame.KeyFrame, frame.Tiles.Count);
        var tiles = Directory.CreateDirectory(Path.Combine(Store.DataDir, agent.Id, "tiles"));
        foreach (var tile in frame.Tiles)
            await File.WriteAllBytesAsync(Path.Combine(tiles.FullName, $"{tile.X}_{tile.Y}.jpg"), tile.Data);
        await Clients.Caller.SendAsync(ClientEvents.FrameAck);
    }

    public void EndSession()
    {
        if (Caller is { } agent) agent.Session = "ended";
    }
}
