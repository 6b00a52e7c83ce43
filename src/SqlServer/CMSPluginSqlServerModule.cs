/*
 * Puts CMSPluginDbContext on SQL Server; the connection string and migrations history table come
 * from the IEFDataProvider in the container.
 */
using CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace CMS.Plugin.WareCmsUtilityApi.SqlServer;

[DependsOn(typeof(CMSPluginEntityFrameworkCoreModule))]
public class CMSPluginSqlServerModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // DependsOn makes ABP configure the EF Core module before this one.
        CMSPluginEntityFrameworkCoreModule.AddDbContext(context.Services, (options, provider) =>
            options.UseSqlServer(provider.ConnectionString, x => x.MigrationsHistoryTable(provider.MigrationsHistoryTable)));
    }
}
