/*
 * Shared plumbing for the tests. Service boots a program in-process with WebApplicationFactory and
 * feeds everything it logs into a LogSink. Nats offers a Wolverine host for sending to subjects,
 * and a raw subscriber for reading what a service publishes. Test parallelization is off for the
 * assembly, so the static JasperFx settings that each Service writes, the Console.Out swap and the
 * shared NATS subjects are used by one test at a time.
 */
using System.Collections.Concurrent;
using JasperFx;
using JasperFx.CommandLine;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NATS.Client.Core;
using Wolverine;
using Wolverine.Nats;
using Wolverine.Runtime.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A service started as its Program joins it, with what it logs kept for the test to read.</summary>
public sealed class Service<TProgram> : IDisposable where TProgram : class
{
    public Service()
    {
        // ApiTwo's Program ends in RunJasperFxCommands, which starts the host only when told to.
        JasperFxEnvironment.AutoStartHost = true;
        // Wolverine keeps one application assembly per process, so each host here names its own.
        JasperFxOptions.RememberedApplicationAssembly = typeof(TProgram).Assembly;
        // Logs is assigned by its initializer before this body runs, so the provider passed here
        // is never null; every category and level of the host's logging reaches it.
        Factory = new WebApplicationFactory<TProgram>().WithWebHostBuilder(b => b.ConfigureLogging(l => l.AddProvider(Logs)));
        Client = Factory.CreateClient();
    }

    public LogSink Logs { get; } = new();
    public WebApplicationFactory<TProgram> Factory { get; }
    public HttpClient Client { get; }

    public void Dispose() => Factory.Dispose();
}

public sealed class LogSink : ILoggerProvider, ILogger
{
    /// <summary>
    /// A concurrent queue because host threads append entries while the test thread scans them.
    /// </summary>
    private readonly ConcurrentQueue<(LogLevel Level, string Text)> _entries = new();

    public async Task WaitFor(LogLevel level, string text)
    {
        // Polls every 100 ms, up to 150 times (about 15 s). The closing Assert.Contains then fails
        // with the collected entries if the text never appeared.
        for (var i = 0; i < 150 && !_entries.Any(e => e.Level == level && e.Text.Contains(text)); i++) await Task.Delay(100);
        Assert.Contains(_entries, e => e.Level == level && e.Text.Contains(text));
    }

    /// <summary>
    /// One instance serves every category, and the category name is dropped.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => this;
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => _entries.Enqueue((logLevel, formatter(state, exception)));
    public void Dispose() { }
}

/// <summary>A Wolverine caller and a plain reader on the NATS server at localhost:4222.</summary>
public static class Nats
{
    private static readonly Lazy<Task<IHost>> Caller = new(() => Host.CreateDefaultBuilder().UseWolverine(o => o.UseNats()).StartAsync());

    public static async Task<IDestinationEndpoint> Subject(string subject)
        => (await Caller.Value).Services.GetRequiredService<IMessageBus>().EndpointFor(NatsTransport.UriFor(subject));

    public static async Task<List<Envelope>> Read(string subject, int count, Func<Task> act)
    {
        // A NatsConnection with default options targets localhost:4222. The subscription opens
        // before act runs, because core NATS does not keep messages for subscribers that arrive
        // later.
        await using var connection = new NatsConnection();
        await using var subscription = await connection.SubscribeCoreAsync<byte[]>(subject);
        await act();
        // One 15-second deadline covers all count reads; when it passes, ReadAsync is cancelled
        // and the test fails.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        var envelopes = new List<Envelope>();
        while (envelopes.Count < count)
        {
            // Each message body is decoded as a Wolverine envelope, giving its MessageType and raw
            // Data.
            envelopes.Add(EnvelopeSerializer.Deserialize((await subscription.Msgs.ReadAsync(timeout.Token)).Data!));
        }
        return envelopes;
    }
}
