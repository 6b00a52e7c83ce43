using CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace CMS.Plugin.WareCmsUtilityApi.Domain.Data;

public class CMSPluginDbMigrationService(CMSPluginDbContext dbContext) : ITransientDependency
{
    /// <summary>
    /// Applies the plug-in's migrations that its own history table does not list yet.
    /// </summary>
    public Task MigrateAsync() => dbContext.Database.MigrateAsync();
}
