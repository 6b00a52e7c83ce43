/*
 * Registers the plugin's services with the host: a typed HTTP client for the external API, the
 * runtime migrator, the project service and an EF data provider. It also fills a private ABP
 * service collection whose startup module loads one database module, chosen from configuration.
 * Register must run before ConfigureContainer, which copies that private collection into the
 * Autofac container. ReadyAsync hands the host's application builder to ABP before initializing
 * the ABP application. AfterReadyAsync then adds the periodic worker to the background worker
 * manager.
 */
using CMS.Plugin.WareCmsUtilityApi.Abstractions;
using CMS.Project.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Structing.Core;
using Structing.Web;
using System.Threading.Tasks;
using Autofac;
using CMS.Plugin.WareCmsUtilityApi.Apis;
using Microsoft.Extensions.Configuration;
using CMS.Data.Stressing;
using CMS.Extensions.Abp.Autofac.Extensions.DependencyInjection;
using CMS.Plugin.MesSuite.Abstractions;
using CMS.DataPersistence.Data;
using CMS.DataPersistence;
using Structing.AspNetCore;
using CMS.Plugin.WareCmsUtilityApi.MySQL;
using CMS.Plugin.WareCmsUtilityApi.PostgreSql;
using CMS.Plugin.WareCmsUtilityApi.SqlServer;
using Microsoft.AspNetCore.Builder;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity.PlugIns;
using Microsoft.Extensions.Hosting;
using Volo.Abp.BackgroundWorkers;

namespace CMS.Plugin.WareCmsUtilityApi
{
    [EnableApplicationPart]
    public class CMSPluginEntry : WELDEREX.Plugin.PluginEntry
    {
        /// <summary>
        /// Private collection for the ABP application's services; Register fills it and
        /// ConfigureContainer copies it into the container, so its contents must be complete before
        /// that copy.
        /// </summary>
        private readonly IServiceCollection _service = new ServiceCollection();

        public override void Register(IRegisteContext context)
        {
            var configuration = context.Features.GetConfiguration();

            // The client's options are bound from the configuration section whose name equals the
            // interface name.
            context.Services
            .AddHttpApi<IWareCmsUtilityApiExternalApi>()
            .ConfigureHttpApi(configuration.GetSection(nameof(IWareCmsUtilityApiExternalApi)));

            context.Services.TryAddWareCmsUtilityApi();

            context.Services.AddScoped<IProjectRuntimeMigrator, CMSPluginRuntimeMigrator>();
            // Registered as a singleton, so the listener and watched-name state held by the
            // project service lasts for the container's lifetime.
            context.Services.AddSingleton<IProjectService, ProjectService.WareCmsUtilityApiProjectService>();

            context.Services.AddScoped<IEFDataProvider>(p =>
            {
                var runtimeConfig = p.GetRequiredService<IDataRuntimeConfig>();
                // The history table name is passed both raw and through GetDatabaseSuffix, and the
                // provider receives the runtime config from the resolving scope.
                return new DefaultEFDataProvider("lmes.efprovider", CMSPluginMesSuiteOptions.GetDatabaseSuffix("__EFMigrationsHistoryForWareCmsUtilityApi"), "__EFMigrationsHistoryForWareCmsUtilityApi", runtimeConfig);
            });

            // Registers an accessor whose value is still empty; ReadyAsync assigns the real
            // application builder once the host has one.
            _service.AddObjectAccessor<IApplicationBuilder>();

            _service.AddApplication<CMSPluginModule>(options =>
            {
                // A missing database type falls back to "mysql"; a value that none of the three
                // checks accepts adds no database module at all.
                var dbType = configuration[Consts.SectionName.DatabaseType] ?? "mysql";
                if (KnowsDbCode.IsMysql(dbType))
                {
                    options.PlugInSources.Add(new TypePlugInSource(typeof(CMSPluginMySQLModule)));
                }
                else if (KnowsDbCode.IsSqlServer(dbType))
                {
                    options.PlugInSources.Add(new TypePlugInSource(typeof(CMSPluginSqlServerModule)));
                }
                else if (KnowsDbCode.IsPostgreSql(dbType))
                {
                    options.PlugInSources.Add(new TypePlugInSource(typeof(CMSPluginPostgreSqlModule)));
                }
            });

            base.Register(context);
        }

        public override void ConfigureContainer(ContainerBuilder builder)
        {
            builder.Populate(_service);
            base.ConfigureContainer(builder);
        }

        public override async Task ReadyAsync(IReadyContext context)
        {
            // The accessor must hold the builder before InitializeApplicationAsync below, because
            // module initialization runs during that call.
            context.Provider.GetRequiredService<ObjectAccessor<IApplicationBuilder>>().Value = context.Features.GetApplicationBuilder();

            var app = context.Features.GetApplicationBuilder();
            await app.InitializeApplicationAsync().ConfigureAwait(false);

            await base.ReadyAsync(context).ConfigureAwait(false);
        }

        public override async Task AfterReadyAsync(IReadyContext context)
        {
            // The worker is resolved from the container and handed to the manager, which starts
            // its timer; the worker's RunOnStart makes the first tick run at once.
            await context.GetRequiredService<IBackgroundWorkerManager>().AddAsync(context.GetRequiredService<Workers.WareCmsUtilityApiWorker>()).ConfigureAwait(false);
            await base.AfterReadyAsync(context).ConfigureAwait(false);
        }
    }
}
