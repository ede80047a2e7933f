/*
 * Hosts a web app whose Wolverine messaging runs over NATS, with one greeting endpoint.
 */
using Wolverine;
using Wolverine.Nats;

var builder = WebApplication.CreateBuilder(args);
builder.Host.UseWolverine(opts => {
    opts.UseNats(builder.Configuration.GetConnectionString("nats")!)
    .AutoProvision()
    .AutoPurgeOnStartup();
        // Every published message goes to the outbox.incoming subject, buffered in memory rather
        // than stored durably.
        opts.PublishAllMessages().ToNatsSubject("outbox.incoming").BufferedInMemory();
        opts.ListenToNatsSubject("outbox.outgoing");
});

WebApplication app = builder.Build();

app.MapGet("/greet/{name}", (string name) => $"Hello {name}");

app.Run();

public partial class Program;
