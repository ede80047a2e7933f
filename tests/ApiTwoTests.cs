/*
 * Exercises ApiTwo through its NATS subject esperanti-subject, using the shared Wolverine caller
 * from Nats. Results are observed over HTTP, in the log sink, on captured stdout and through
 * command-line runs of the built project. Users() posts to /publish/user-document and reads back
 * the list of stored user documents.
 */
extern alias ApiTwo;
using System.Diagnostics;
using System.Net.Http.Json;
using Messages;
using Microsoft.Extensions.Logging;
using Wolverine;
using Xunit;

public class ApiTwoTests(Service<ApiTwo::Program> service) : IClassFixture<Service<ApiTwo::Program>>
{
    private Task<IDestinationEndpoint> Subject() => Nats.Subject("esperanti-subject");

    private async Task<List<UserDocument>> Users()
        => (await (await service.Client.PostAsync("/publish/user-document", null)).Content.ReadFromJsonAsync<List<UserDocument>>())!;

    [Fact]
    public async Task Stores_overwrites_renames_and_lists_users()
    {
        var id = Guid.NewGuid();
        var subject = await Subject();
        await subject.SendAsync(new UserDocument(id, "Ann"));
        await subject.SendAsync(new UserDocument(id, "Ann Two"));
        await subject.SendAsync(new UserNameChanged(id, "Bob"));

        // Messages are handled asynchronously, so this polls every 100 ms, up to 150 times (about
        // 15 s), until the rename shows. The second document for the same id must overwrite the
        // first rather than add a row, hence Assert.Single below.
        for (var i = 0; i < 150 && (await Users()).SingleOrDefault(u => u.Id == id)?.Name != "Bob"; i++) await Task.Delay(100);
        Assert.Equal(new UserDocument(id, "Bob"), Assert.Single(await Users(), u => u.Id == id));
    }

    /// <summary>
    /// InvokeAsync waits for a reply routed back to the caller's reply subject; 2 + 3 gives
    /// NumbersAdded(5).
    /// </summary>
    [Fact]
    public async Task Replies_with_the_sum()
        => Assert.Equal(new NumbersAdded(5), await (await Subject()).InvokeAsync<NumbersAdded>(new AddThem([2, 3])));

    [Fact]
    public async Task Logs_sent_messages()
    {
        await (await Subject()).SendAsync(new SendMessage("hello api two"));
        await service.Logs.WaitFor(LogLevel.Information, "Message Published: hello api two.");
    }

    [Fact]
    public async Task Logs_the_sql_of_sessions()
    {
        // Marten's console logger writes the session SQL to Console.Out, so stdout is redirected
        // into a synchronized writer while Users() runs and restored before asserting.
        var console = Console.Out;
        var written = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(written));
        await Users();
        Console.SetOut(console);
        Assert.Contains("select d.id, d.data from users.mt_doc_userdocument", written.ToString());
    }

    [Theory]
    [InlineData("help", "resources")]
    [InlineData("describe", "About ApiTwo")]
    [InlineData("resources list", "marten://store")]
    public async Task Runs_commands(string command, string expected)
    {
        // From the test output folder (tests/bin/Debug/<framework>/), four levels up reach the
        // folder that holds both tests and ApiTwo.
        var project = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../ApiTwo"));
        // With --no-build the project must already be built; the arguments after -- go to the
        // app's command line, and exit code 0 plus the expected text are checked.
        using var process = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project {project} -- {command}")
            { RedirectStandardOutput = true })!;
        var output = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();

        Assert.Equal(0, process.ExitCode);
        Assert.Contains(expected, output);
    }
}
