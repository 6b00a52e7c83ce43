/*
 * Starts one plugin host per test class and sends its log lines into a shared in-memory queue that
 * tests inspect, clear and poll.
 */
using System.Collections.Concurrent;
using CMS.Plugin.WareCmsUtilityApi.Domain.Samples;
using CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CMS.Plugin.WareCmsUtilityApi.Tests;

/// <summary>The example started on MariaDB with its own settings, as a user starts it.</summary>
public class PluginFixture : IAsyncLifetime
{
    public LogCapture Logs { get; } = new();
    public WebApplication App { get; private set; } = null!;

    public async Task InitializeAsync() => App = await PluginHost.StartAsync([], Logs);

    public Task DisposeAsync() => App.DisposeAsync().AsTask();

    /// <summary>Stores two more samples and answers how many are stored.</summary>
    public async Task<long> AddSamplesAsync()
    {
        using var scope = App.Services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<CMSPluginDbContext>();
        dbContext.Samples.AddRange(new Sample { Name = "A", Code = "1" }, new Sample { Name = "B", Code = "2" });
        await dbContext.SaveChangesAsync();
        // Counted after saving, so the figure includes samples that earlier tests added to the
        // same database.
        return await dbContext.Samples.LongCountAsync();
    }
}

/// <summary>
/// Acts as both provider and logger: every category except the HTTP client's gets this same
/// instance, so all lines land in one queue.
/// </summary>
public class LogCapture : ILoggerProvider, ILogger
{
    public ConcurrentQueue<(LogLevel Level, string Message)> Entries { get; } = new();

    public bool Has(string text) => Entries.Any(x => x.Message.Contains(text));

    public async Task WaitForAsync(string text)
    {
        // Polls up to 100 times, 100 ms apart, so it gives up after about ten seconds.
        for (var i = 0; i < 100 && !Has(text); i++) await Task.Delay(100);
        Assert.True(Has(text), $"not logged: {text}");
    }

    // The HTTP client's own lines may trail a test, so they are left out.
    public ILogger CreateLogger(string categoryName) => categoryName.StartsWith("System.Net.Http") ? NullLogger.Instance : this;
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    /// <summary>
    /// The formatter runs at once, so each entry holds the final message text.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        Entries.Enqueue((logLevel, formatter(state, exception)));
    public void Dispose() { }
}
