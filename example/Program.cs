// The host's part for the plug-in, and no more: it loads CMSPluginEntry as the host platform does.
using Asp.Versioning;
using Autofac.Extensions.DependencyInjection;
using CMS.DataPersistence;
using CMS.Extensions.Variable;
using CMS.Plugin;
using CMS.Plugin.WareCmsUtilityApi;
using CMS.Project;
using CMS.Project.Abstractions;
using CMS.Unit.RuntimeValue.Abstractions;
using Structing.AspNetCore;
using Structing.Core;

await (await PluginHost.StartAsync(args)).WaitForShutdownAsync();

public static class PluginHost
{
    /// <summary>
    /// Registers, builds, readies and starts the plug-in for one project, and returns the started application.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string[] args, ILoggerProvider? loggerProvider = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (loggerProvider != null) builder.Logging.AddProvider(loggerProvider);

        var entry = new CMSPluginEntry();
        var features = new FeatureCollection { [typeof(IConfiguration)] = builder.Configuration };
        entry.Register(new RegisteContext(builder.Services, features));
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory(entry.ConfigureContainer));

        var mvc = builder.Services.AddControllers();
        if (entry.GetType().IsDefined(typeof(EnableApplicationPartAttribute), false))
        {
            mvc.AddApplicationPart(entry.GetType().Assembly);
        }
        builder.Services.AddApiVersioning(x => x.AssumeDefaultVersionWhenUnspecified = true).AddMvc();

        var project = new Project(new ProjectInfo("default"));
        builder.Services.AddSingleton<IDataRuntimeConfig>(new DataRuntimeConfig(builder.Configuration));
        builder.Services.AddSingleton<IVariableDataCache, VariableDataCache>();
        builder.Services.AddSingleton<VariableService>();
        builder.Services.AddSingleton<IProjectAccessor>(new ProjectAccessor(project));

        var app = builder.Build();
        // The container's IConfiguration is ABP's own (appsettings.json and the environment), so the
        // host's address, command line included, is handed to the server here.
        app.Urls.Add(builder.Configuration["Urls"]!);
        app.MapControllers();
        app.MapThirdPartySystem();

        features[typeof(IApplicationBuilder)] = app;
        var readyContext = new ReadyContext(app.Services, features);
        await entry.ReadyAsync(readyContext);
        using (var scope = app.Services.CreateScope())
        {
            foreach (var migrator in scope.ServiceProvider.GetServices<IProjectRuntimeMigrator>())
            {
                await migrator.UpgradeAsync(project, scope.ServiceProvider);
            }
        }
        foreach (var projectService in app.Services.GetServices<IProjectService>())
        {
            await projectService.StartAsync(app.Services);
        }
        await entry.AfterReadyAsync(readyContext);

        await app.StartAsync();
        return app;
    }
}
