// Stand-in for Wolverine's NATS transport package (WolverineFx.Nats), which no registry here serves:
// a small transport over core NATS (NATS.Net) with only the members that the services call.
using JasperFx.Core;
using NATS.Client.Core;
using Wolverine.Configuration;
using Wolverine.Runtime;
using Wolverine.Runtime.Serialization;
using Wolverine.Transports;
using Wolverine.Transports.Sending;

namespace Wolverine.Nats;

public static class NatsTransportExtensions
{
    public static NatsTransport UseNats(this WolverineOptions options, string url = "nats://localhost:4222")
    {
        var transport = new NatsTransport(url);
        options.Transports.Add(transport);
        return transport;
    }

    public static IListenerConfiguration ListenToNatsSubject(this WolverineOptions options, string subject)
        => options.ListenForMessagesFrom(NatsTransport.UriFor(subject));

    public static ISubscriberConfiguration ToNatsSubject(this IPublishToExpression publishing, string subject)
        => publishing.To(NatsTransport.UriFor(subject));
}

public class NatsTransport : TransportBase<NatsEndpoint>
{
    private readonly Cache<string, NatsEndpoint> _endpoints;
    private readonly NatsEndpoint _replies;

    public NatsTransport(string url) : base("nats", "NATS", [])
    {
        Connection = new NatsConnection(new NatsOpts { Url = url });
        _endpoints = new Cache<string, NatsEndpoint>(subject => new NatsEndpoint(this, subject, EndpointRole.Application));
        _replies = new NatsEndpoint(this, $"wolverine.replies.{Guid.NewGuid():N}", EndpointRole.System)
            { IsListener = true, IsUsedForReplies = true };
        _endpoints[_replies.Subject] = _replies;
    }

    public NatsConnection Connection { get; }

    public static Uri UriFor(string subject) => new($"nats://subject/{subject}");

    // Core NATS subjects need no creating and keep no messages: nothing to provision or purge.
    public NatsTransport AutoProvision() => this;
    public NatsTransport AutoPurgeOnStartup() => this;

    public override Endpoint ReplyEndpoint() => _replies;

    protected override IEnumerable<NatsEndpoint> endpoints() => _endpoints;

    protected override NatsEndpoint findEndpointByUri(Uri uri) => _endpoints[uri.AbsolutePath.Trim('/')];
}

public class NatsEndpoint(NatsTransport transport, string subject, EndpointRole role)
    : Endpoint(NatsTransport.UriFor(subject), role)
{
    public string Subject { get; } = subject;

    public override async ValueTask<IListener> BuildListenerAsync(IWolverineRuntime runtime, IReceiver receiver)
    {
        var subscription = await transport.Connection.SubscribeCoreAsync<byte[]>(Subject);
        return new NatsListener(Uri, subscription, receiver).Start();
    }

    protected override ISender CreateSender(IWolverineRuntime runtime) => new NatsSender(Uri, Subject, transport.Connection);
}

public class NatsSender(Uri destination, string subject, NatsConnection connection) : ISender
{
    public bool SupportsNativeScheduledSend => false;
    public Uri Destination => destination;
    public Task<bool> PingAsync() => Task.FromResult(true);
    public ValueTask SendAsync(Envelope envelope) => connection.PublishAsync(subject, EnvelopeSerializer.Serialize(envelope));
}

public class NatsListener(Uri address, INatsSub<byte[]> subscription, IReceiver receiver) : IListener
{
    private Task _receiving = Task.CompletedTask;

    public Uri Address => address;
    public IHandlerPipeline? Pipeline => receiver.Pipeline;

    public NatsListener Start()
    {
        _receiving = Task.Run(async () =>
        {
            await foreach (var message in subscription.Msgs.ReadAllAsync())
            {
                if (message.Data != null) await receiver.ReceivedAsync(this, EnvelopeSerializer.Deserialize(message.Data));
            }
        });
        return this;
    }

    // Core NATS has no acknowledgement or redelivery.
    public ValueTask CompleteAsync(Envelope envelope) => ValueTask.CompletedTask;
    public ValueTask DeferAsync(Envelope envelope) => ValueTask.CompletedTask;

    public ValueTask StopAsync() => subscription.UnsubscribeAsync();

    public async ValueTask DisposeAsync()
    {
        await subscription.DisposeAsync();
        await _receiving;
    }
}
