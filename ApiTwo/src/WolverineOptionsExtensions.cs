using Marten;
using Wolverine;

namespace ApiTwo;

public static class WolverineOptionsExtensions
{
    /// <summary>
    /// Marten's own console logger writes the SQL that each session runs.
    /// </summary>
    public static void UseMartenSessionLogging(this WolverineOptions options)
        => options.Services.ConfigureMarten(marten => marten.Logger(new ConsoleMartenLogger()));
}
