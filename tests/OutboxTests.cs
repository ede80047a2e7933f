/*
 * Checks the Outbox service: its HTTP greeting, its logging of each message type arriving on
 * outbox.outgoing, and where it sends AddThem results.
 */
extern alias Outbox;
using System.Text.Json;
using Messages;
using Microsoft.Extensions.Logging;
using Wolverine;
using Xunit;

public class OutboxTests(Service<Outbox::Program> service) : IClassFixture<Service<Outbox::Program>>
{
    [Fact]
    public async Task Greets_by_name()
        => Assert.Equal("Hello Ann", await service.Client.GetStringAsync("/greet/Ann"));

    [Fact]
    public async Task Logs_messages_sent_to_outbox_outgoing()
    {
        var outgoing = await Nats.Subject("outbox.outgoing");
        var id = Guid.NewGuid();
        await outgoing.SendAsync(new SendMessage("hello outbox"));
        await outgoing.SendAsync(new UserDocument(id, "Ann"));
        await outgoing.SendAsync(new UserNameChanged(id, "Bob"));

        await service.Logs.WaitFor(LogLevel.Information, "Sent: hello outbox");
        // Doubled braces give literal braces, matching the record's ToString form with the
        // generated id.
        await service.Logs.WaitFor(LogLevel.Information, $"Got user: UserDocument {{ Id = {id}, Name = Ann }}");
        await service.Logs.WaitFor(LogLevel.Information, $"User {id} changed name to Bob");
    }

    [Fact]
    public async Task Sends_the_sum_to_outbox_incoming_or_back_to_the_caller()
    {
        var outgoing = await Nats.Subject("outbox.outgoing");
        // 2 + 3 + 4 = 9 should be published to outbox.incoming as a NumbersAdded envelope. This is
        // checked by type name and JSON body.
        var published = await Nats.Read("outbox.incoming", 1, () => outgoing.SendAsync(new AddThem([2, 3, 4])).AsTask());

        Assert.Equal(typeof(NumbersAdded).FullName, published[0].MessageType);
        Assert.Equal(new NumbersAdded(9), JsonSerializer.Deserialize<NumbersAdded>(published[0].Data, JsonSerializerOptions.Web));
        // When the caller invokes with an empty list, the sum 0 comes back as the reply instead.
        Assert.Equal(new NumbersAdded(0), await outgoing.InvokeAsync<NumbersAdded>(new AddThem([])));
    }
}
