/*
 * Drives ApiOne over HTTP and checks what it publishes by reading the NATS subject
 * api-one-service-subject directly. Each of the four requests should publish exactly one message,
 * in request order. A user id that does not parse as a Guid should give 404.
 */
extern alias ApiOne;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Messages;
using Xunit;

public class ApiOneTests(Service<ApiOne::Program> service) : IClassFixture<Service<ApiOne::Program>>
{
    [Fact]
    public async Task Publishes_what_each_endpoint_receives()
    {
        var id = Guid.NewGuid();
        // The subscription opens before the requests run, so all four publications are caught;
        // Read stops after 4 envelopes or fails after 15 seconds.
        var published = await Nats.Read("api-one-service-subject", 4, async () =>
        {
            (await service.Client.PostAsJsonAsync("/send", new { message = "hi" })).EnsureSuccessStatusCode();
            (await service.Client.PostAsJsonAsync("/add", new { numbers = new[] { 1, 2, 3 } })).EnsureSuccessStatusCode();
            (await service.Client.PostAsJsonAsync("/users", new { name = "Ann" })).EnsureSuccessStatusCode();
            (await service.Client.PutAsJsonAsync($"/users/{id}", new { name = "Bob" })).EnsureSuccessStatusCode();
        });
        // Index i is the i-th request's message; bodies are read with web (camelCase) JSON
        // options.
        T Read<T>(int index) => JsonSerializer.Deserialize<T>(published[index].Data, JsonSerializerOptions.Web)!;

        Assert.Equal(new SendMessage("hi"), Read<SendMessage>(0));
        Assert.Equal([1, 2, 3], Read<AddThem>(1).Numbers);
        var user = Read<UserDocument>(2);
        Assert.Equal("Ann", user.Name);
        // The service picks the new user's id, so the test can only check that it is set.
        Assert.NotEqual(Guid.Empty, user.Id);
        Assert.Equal(new UserNameChanged(id, "Bob"), Read<UserNameChanged>(3));
    }

    [Fact]
    public async Task A_user_id_that_is_not_a_guid_is_not_found()
        => Assert.Equal(HttpStatusCode.NotFound, (await service.Client.PutAsJsonAsync("/users/not-a-guid", new { name = "Bob" })).StatusCode);
}
