/*
 * Exercises the plugin end to end through the shared fixture host and, where start settings
 * matter, through separate hosts that each have their own log capture. Checks cover the choice of
 * provider module, the sample migration, the enum endpoint over HTTP, the flow handlers, the
 * background job, flow service registration, variable watching in the project service and the
 * worker's OEE figure. Most tests clear the fixture's log queue and then assert on the exact lines
 * that follow, so they depend on running one at a time.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http.Json;
using CMS.Plugin.FlowManagement.Abstractions;
using CMS.Plugin.FlowManagement.Abstractions.Models;
using CMS.Plugin.MesSuite.Abstractions.Events;
using CMS.Plugin.WareCmsUtilityApi.Abstractions;
using CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;
using CMS.Plugin.WareCmsUtilityApi.EventHandlers;
using CMS.Plugin.WareCmsUtilityApi.Jobs;
using CMS.Plugin.WareCmsUtilityApi.MySQL;
using CMS.Plugin.WareCmsUtilityApi.PostgreSql;
using CMS.Plugin.WareCmsUtilityApi.Services;
using CMS.Plugin.WareCmsUtilityApi.Workers;
using CMS.Project;
using CMS.Project.Abstractions;
using CMS.Unit.RuntimeValue.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp;
using Volo.Abp.BackgroundJobs;
using WELDEREX.Flow.Kernel;
using Xunit;

namespace CMS.Plugin.WareCmsUtilityApi.Tests;

/// <summary>
/// One member has a description and one does not, and the values skip 2, so the endpoint's output
/// shows the real numbers and a null description.
/// </summary>
public enum TestShift
{
    [Description("Morning shift")] Morning = 1,
    Night = 3,
}

public class PluginTests(PluginFixture fixture) : IClassFixture<PluginFixture>
{
    private IServiceProvider Services => fixture.App.Services;
    private LogCapture Logs => fixture.Logs;

    [Fact]
    public async Task Start_initializes_the_application_with_the_MySQL_module_and_runs_the_worker()
    {
        // A separate capture and host keep this start's lines apart from the fixture, and port 0
        // lets the system pick a free port.
        var logs = new LogCapture();
        await using var app = await PluginHost.StartAsync(["--Urls=http://127.0.0.1:0"], logs);
        var application = app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>();
        // With no database type among the arguments, the MySQL module is the one loaded.
        Assert.Contains(application.Modules, x => x.Type == typeof(CMSPluginMySQLModule));
        Assert.DoesNotContain(application.Modules, x => x.Type == typeof(CMSPluginPostgreSqlModule));
        Assert.True(logs.Has("Initialized all ABP modules."));

        Assert.Equal(300_000, app.Services.GetRequiredService<WareCmsUtilityApiWorker>().Timer.Period);
        // The timer period is 300000, yet the worker logs a run within the ten-second wait, so it
        // runs soon after start.
        await logs.WaitForAsync("WareCmsUtilityApiWorker ran");
        Assert.DoesNotContain(logs.Entries, x => x.Level >= LogLevel.Error);
    }

    [Theory]
    [InlineData("mysql", "Server=127.0.0.1;Database=warecms;User=warecms;Password=warecms", typeof(CMSPluginMySQLModule))]
    [InlineData("postgresql", "Host=127.0.0.1;Database=warecms;Username=warecms;Password=warecms", typeof(CMSPluginPostgreSqlModule))]
    public async Task Upgrade_creates_the_samples_table_once(string databaseType, string connectionString, Type providerModule)
    {
        var logs = new LogCapture();
        await using var app = await PluginHost.StartAsync(
            [$"--DatabaseType={databaseType}", $"--ConnectionStrings:Default={connectionString}", "--Urls=http://127.0.0.1:0"], logs);
        Assert.Contains(app.Services.GetRequiredService<IAbpApplicationWithExternalServiceProvider>().Modules, x => x.Type == providerModule);
        using var scope = app.Services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<CMSPluginDbContext>();
        // Reverting to the initial state removes every applied migration, so each run starts from
        // an empty history.
        await dbContext.GetService<IMigrator>().MigrateAsync(Migration.InitialDatabase);
        Assert.Empty(await dbContext.Database.GetAppliedMigrationsAsync());

        var project = new Project(new ProjectInfo("p1"));
        var migrator = scope.ServiceProvider.GetRequiredService<IProjectRuntimeMigrator>();
        // Upgrading twice checks that a second upgrade leaves the single migration in place and
        // still succeeds.
        for (var run = 0; run < 2; run++)
        {
            await migrator.UpgradeAsync(project, scope.ServiceProvider);
            Assert.Equal(["20261213000000_Initial"], await dbContext.Database.GetAppliedMigrationsAsync());
            // Querying the samples shows that the table exists after each upgrade.
            await dbContext.Samples.CountAsync();
        }
        Assert.True(logs.Has("Start p1 WareCmsUtilityApi dbcontext create"));
        Assert.False(logs.Has("Create WareCmsUtilityApi db failed"));
    }

    [Fact]
    public async Task Upgrade_logs_a_failed_migration_and_the_start_goes_on()
    {
        var logs = new LogCapture();
        await using var app = await PluginHost.StartAsync(
            ["--ConnectionStrings:Default=Server=127.0.0.1;Database=warecms;User=warecms;Password=wrong", "--Urls=http://127.0.0.1:0"], logs);
        // The wrong password makes the migration fail, yet StartAsync still returns a host and the
        // exact error line is logged.
        Assert.Contains(logs.Entries, x => x.Level == LogLevel.Error && x.Message == "Create WareCmsUtilityApi db failed");
    }

    [Fact]
    public async Task WmsEnum_lists_the_members_of_an_enum()
    {
        var response = await PostEnumAsync(nameof(TestShift));
        // Names are camel-cased, and values are the enum's numbers rather than positions.
        Assert.Equal("""[{"name":"Morning","value":1,"description":"Morning shift"},{"name":"Night","value":3,"description":null}]""",
            await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task WmsEnum_answers_an_unknown_or_empty_name_with_the_error_body()
    {
        foreach (var name in new[] { "NoSuchEnum", "" })
        {
            var response = await PostEnumAsync(name);
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            // The unknown name and the empty name both produce the same message shape with status
            // 500.
            Assert.Equal($$$"""{"error":{"message":"No enum named '{{{name}}}' was found"}}""", await response.Content.ReadAsStringAsync());
        }
        // A good request after the failures shows that the errors leave the endpoint working.
        Assert.Equal(HttpStatusCode.OK, (await PostEnumAsync(nameof(TestShift))).StatusCode);
    }

    /// <summary>
    /// This fixed address belongs to the fixture host, since the other hosts here listen on ports
    /// the system chooses.
    /// </summary>
    private static Task<HttpResponseMessage> PostEnumAsync(string name) =>
        new HttpClient().PostAsJsonAsync("http://127.0.0.1:5080/api/v1/WareCmsUtilityApi/WmsEnum", new { name });

    [Fact]
    public async Task EventHandler_counts_the_samples_for_its_activity()
    {
        // The count comes from the same database, so the expected line holds however many samples
        // earlier tests left.
        var count = await fixture.AddSamplesAsync();
        Logs.Entries.Clear();
        await Services.GetRequiredService<WareCmsUtilityApiEventHandler>().HandleEventAsync(new ProcessFlowEto { Activity = "步骤名称" });
        // The handler logs its activity line first and the sample count after it.
        Assert.Equal(["SampleEventHandler: Activity=步骤名称", $"ProcessAsync，Count={count}"], Logs.Entries.Select(x => x.Message));
    }

    [Fact]
    public async Task FlowProcessor_counts_the_samples_for_its_activity()
    {
        var count = await fixture.AddSamplesAsync();
        Logs.Entries.Clear();
        var args = new ProcessflowEventArgs();
        // The instance id stored under this key appears in the processor's log line.
        args.DataItems["Instance_ProcID"] = 42;
        await Services.GetRequiredService<IFlowProcessor>().OnExecuteAsync(new FlowProcessor { ProcName = "Proc" }, new Activity { Name = "第三方系统合格判断" }, args);
        // Here the count line comes before the processor's execution line.
        Assert.Equal([$"ProcessAsync，Count={count}", "执行流程：实例=42 -> Proc -> 第三方系统合格判断 ProductionFlowProcessor"], Logs.Entries.Select(x => x.Message));
    }

    [Fact]
    public async Task Other_activities_are_passed_over()
    {
        Logs.Entries.Clear();
        await Services.GetRequiredService<WareCmsUtilityApiEventHandler>().HandleEventAsync(new ProcessFlowEto { Activity = "其他步骤" });
        var args = new ProcessflowEventArgs();
        args.DataItems["Instance_ProcID"] = 42;
        await Services.GetRequiredService<IFlowProcessor>().OnExecuteAsync(new FlowProcessor(), new Activity { Name = "其他步骤" }, args);
        // Neither the handler nor the processor logs anything for an activity it does not watch.
        Assert.Empty(Logs.Entries);
    }

    [Fact]
    public async Task Job_is_recorded_by_its_arguments_and_counts_the_samples()
    {
        var count = await fixture.AddSamplesAsync();
        // The background job options map the argument type to the job type, which is how the job
        // is found for its arguments.
        Assert.Equal(typeof(WareCmsUtilityApiJob), Services.GetRequiredService<IOptions<AbpBackgroundJobOptions>>().Value.Jobs[typeof(WareCmsUtilityApiArgs)]);
        Services.GetRequiredService<WareCmsUtilityApiJob>().Execute(new WareCmsUtilityApiArgs { Subject = "S", Body = "B" });
        Assert.True(Logs.Has($"WareCmsUtilityApiJob Execute，Subject=S，Body=B，Count={count}"));
    }

    [Fact]
    public async Task FlowService_is_added_where_none_is_and_processes()
    {
        // On an empty collection, the flow service is registered by its type.
        Assert.Equal(typeof(WareCmsUtilityApiFlowService), new ServiceCollection().TryAddWareCmsUtilityApi().Single().ImplementationType);
        var existing = new ServiceCollection().AddSingleton<IWareCmsUtilityApiFlowService>(_ => null!);
        // A factory registration has no implementation type, and Single shows that nothing was
        // added beside it.
        Assert.Null(existing.TryAddWareCmsUtilityApi().Single().ImplementationType);

        Logs.Entries.Clear();
        await Services.GetRequiredService<IWareCmsUtilityApiFlowService>().ProcessAsync(new ProcessflowEventArgs());
        Assert.True(Logs.Has("WareCmsUtilityApiFlowService：ProcessAsync()"));
    }

    [Fact]
    public async Task ProjectService_reports_a_watched_variable_counts_and_posts_the_sample()
    {
        var count = await fixture.AddSamplesAsync();
        Logs.Entries.Clear();
        // A fresh value on each run makes the set a real change, even though the fixture outlives
        // the test.
        var value = Guid.NewGuid().ToString("N");
        Services.GetRequiredService<IVariableDataCache>().SetValue("WareCmsUtilityApi_Variable2", value);
        // The change line is asserted at once, while the count and the third-party post are
        // awaited because they arrive later.
        Assert.Contains(Logs.Entries, x => x.Message.StartsWith($"WareCmsUtilityApi_Variable2 变量值发生变化，旧值") && x.Message.Contains($"=新值{value}，TraceId="));
        await Logs.WaitForAsync($"ProcessAsync，Count={count}");
        // The match stops before the id, whose value differs from run to run.
        await Logs.WaitForAsync("""Third-party system created sample {"name":"Sample_Name","code":"Sample_Code","id":""");
    }

    [Fact]
    public async Task ProjectService_stops_reporting_after_stop()
    {
        var service = Services.GetServices<IProjectService>().OfType<ProjectService.WareCmsUtilityApiProjectService>().Single();
        var cache = Services.GetRequiredService<IVariableDataCache>();
        Logs.Entries.Clear();
        cache.SetValue("WareCmsUtilityApi_Variable1", Guid.NewGuid());
        // Only the set made before stopping is reported, and restarting afterwards keeps the
        // shared host watching for later tests.
        await service.StopAsync(Services);
        cache.SetValue("WareCmsUtilityApi_Variable1", Guid.NewGuid());
        await service.StartAsync(Services);
        Assert.Single(Logs.Entries, x => x.Message.Contains("变量值发生变化"));
    }

    [Fact]
    public void ProjectService_passes_over_an_unwatched_variable()
    {
        Logs.Entries.Clear();
        // A name the service does not watch produces no change line.
        Services.GetRequiredService<IVariableDataCache>().SetValue("OtherVariable", Guid.NewGuid());
        Assert.DoesNotContain(Logs.Entries, x => x.Message.Contains("变量值发生变化"));
    }

    [Fact]
    public async Task Worker_OEE_is_the_product_of_the_three_figures_and_0_when_one_is_missing()
    {
        var cache = Services.GetRequiredService<IVariableDataCache>();
        cache.SetValue("Availability", 0.9);
        // Performance is stored as text and still counts: 0.9 × 0.95 × 0.99 = 0.84645, which is
        // 0.846 to three places.
        cache.SetValue("Performance", "0.95");
        cache.SetValue("Quality", 0.99);
        var worker = Services.GetRequiredService<WareCmsUtilityApiWorker>();
        Assert.Equal(0.846, await worker.CalculateOEEAsync(), 3);
        // Clearing one figure makes the whole result 0.
        cache.SetValue("Quality", null);
        Assert.Equal(0, await worker.CalculateOEEAsync());
    }
}
