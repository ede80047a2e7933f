/*
 * Runs a web host whose Wolverine messaging connects to a local NATS server, listens on three
 * subjects, and logs received messages through static handlers.
 */
using Messages;
using Wolverine;
using Wolverine.Nats;

var builder = WebApplication.CreateBuilder(args);

builder.Host.UseWolverine(options =>
{
	options.UseNats("nats://localhost:4222");
	options.ListenToNatsSubject("test");
	options.ListenToNatsSubject("Users");
	options.ListenToNatsSubject("ders");
});

var app = builder.Build();

await app.RunAsync();

public static class MessageHandler
{
	/// <summary>
	/// Wolverine picks a handler by message type, not by subject, so the bracketed subject names in
	/// these log lines are only fixed text.
	/// </summary>
	public static void Handle(SendMessage message, ILogger logger)
	{
		logger.LogWarning("[test] Received Message: {Message}", message);
	}

	public static void Handle(UserDocument user, ILogger logger)
	{
		logger.LogWarning("[Users] Received UserDocument: {Message}", user);
	}
}
