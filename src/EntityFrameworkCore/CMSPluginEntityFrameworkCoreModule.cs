using CMS.DataPersistence.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Modularity;

namespace CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;

public class CMSPluginEntityFrameworkCoreModule : AbpModule
{
    /// <summary>
    /// Each provider module configures the DbContext from the IEFDataProvider that the entry registers.
    /// </summary>
    public static void AddDbContext(IServiceCollection services, Action<DbContextOptionsBuilder, IEFDataProvider> useProvider) =>
        services.AddDbContext<CMSPluginDbContext>((provider, options) => useProvider(options, provider.GetRequiredService<IEFDataProvider>()));
}
