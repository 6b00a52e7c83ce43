/*
 * Puts CMSPluginDbContext on MySQL, using the connection string and migrations history table of
 * the IEFDataProvider that is resolved from the container.
 */
using CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace CMS.Plugin.WareCmsUtilityApi.MySQL;

[DependsOn(typeof(CMSPluginEntityFrameworkCoreModule))]
public class CMSPluginMySQLModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // AutoDetect opens a connection to read the server version, so configuring the context
        // needs a reachable database.
        CMSPluginEntityFrameworkCoreModule.AddDbContext(context.Services, (options, provider) =>
            options.UseMySql(provider.ConnectionString, ServerVersion.AutoDetect(provider.ConnectionString),
                x => x.MigrationsHistoryTable(provider.MigrationsHistoryTable)));
    }
}
