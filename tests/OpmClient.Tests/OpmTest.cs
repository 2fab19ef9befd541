using System.Text.Json;
using LorviVia.wibuKeyUtils;
using Microsoft.AspNetCore.Builder;
using OpmServer;
using WIBUKEYLib;
using Xunit;

namespace OpmClient.Tests;

[CollectionDefinition("OPM", DisableParallelization = true)]
public class OpmCollection { }

/// <summary>
/// Each test gets the stand-in server freshly started with the tests' seed, and its own boxes file
/// for the key device (one collection: they share the port and WIBUKEY_BOXES).
/// </summary>
[Collection("OPM")]
public abstract class OpmTest : IDisposable
{
    private WebApplication server;
    private readonly string boxes = Path.GetTempFileName();

    protected OpmTest()
    {
        StartServer("test-key");
        Environment.SetEnvironmentVariable("WIBUKEY_BOXES", boxes);
        File.WriteAllText(boxes, "[]");
        WibuKeyHandler.ResetActiveKeys();
    }

    protected void StartServer(string apiKey)
    {
        StopServer();
        server = OpmServerApp.Create(new[] { "--urls", "http://127.0.0.1:5081", "--seed", Path.Combine(AppContext.BaseDirectory, "seed.json"), "--apikey", apiKey });
        server.StartAsync().GetAwaiter().GetResult();
    }

    protected void StopServer()
    {
        server?.StopAsync().GetAwaiter().GetResult();
        server = null;
    }

    /// <summary>Connects one box per context text "serial slot=firmcode:usercode ...".</summary>
    protected void Connect(params string[] contexts)
        => File.WriteAllText(boxes, JsonSerializer.Serialize(contexts.Select(Box.FromContext)));

    /// <summary>The connected boxes as context texts.</summary>
    protected string[] Connected()
        => JsonSerializer.Deserialize<List<Box>>(File.ReadAllText(boxes)).Select(b => b.ToContext()).ToArray();

    public void Dispose()
    {
        StopServer();
        File.Delete(boxes);
    }
}
