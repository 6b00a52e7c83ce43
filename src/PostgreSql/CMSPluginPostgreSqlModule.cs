/*
 * Puts CMSPluginDbContext on PostgreSQL through Npgsql; the connection string and migrations
 * history table come from the IEFDataProvider in the container.
 */
using CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace CMS.Plugin.WareCmsUtilityApi.PostgreSql;

[DependsOn(typeof(CMSPluginEntityFrameworkCoreModule))]
public class CMSPluginPostgreSqlModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // DependsOn makes ABP configure the EF Core module before this one.
        CMSPluginEntityFrameworkCoreModule.AddDbContext(context.Services, (options, provider) =>
            options.UseNpgsql(provider.ConnectionString, x => x.MigrationsHistoryTable(provider.MigrationsHistoryTable)));
    }
}
