/*
 * Sends to the subjects test, Users and ders, and waits for the Listener service to log each
 * message at Warning level. Matches use the record's ToString text. For UserDocument only the name
 * part is matched, since its id is random.
 */
extern alias Listener;
using Messages;
using Microsoft.Extensions.Logging;
using Xunit;

public class ListenerTests(Service<Listener::Program> service) : IClassFixture<Service<Listener::Program>>
{
    [Fact]
    public async Task Messages_on_each_subject_are_logged_as_warnings()
    {
        await (await Nats.Subject("test")).SendAsync(new SendMessage("to test"));
        await (await Nats.Subject("Users")).SendAsync(new UserDocument(Guid.NewGuid(), "to Users"));
        await (await Nats.Subject("ders")).SendAsync(new SendMessage("to ders"));

        await service.Logs.WaitFor(LogLevel.Warning, "SendMessage { Message = to test }");
        await service.Logs.WaitFor(LogLevel.Warning, "Name = to Users }");
        await service.Logs.WaitFor(LogLevel.Warning, "SendMessage { Message = to ders }");
    }
}
