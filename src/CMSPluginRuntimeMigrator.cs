/*
 * Runs the plugin's database migration for one project. It first puts the project into an optional
 * ObjectAccessor<Project> so services resolved during migration can see it. It then runs
 * CMSPluginDbMigrationService and afterwards resets the accessor to empty.
 */
using CMS.Project;
using CMS.Project.Abstractions;
using CMS.Plugin.WareCmsUtilityApi.Domain.Data;
using CMS.Plugin.WareCmsUtilityApi.Extensions;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;
using System;

namespace CMS.Plugin.WareCmsUtilityApi
{
    public class CMSPluginRuntimeMigrator : IProjectRuntimeMigrator
    {
        public async Task UpgradeAsync(Project project, IServiceProvider serviceProvider)
        {
            // GetService returns null when no accessor is registered, which is why both writes to
            // it are guarded.
            var objectAccessor = serviceProvider.GetService<ObjectAccessor<Project>>();
            if (objectAccessor.IsNotNull())
            {
                objectAccessor.Value = project;
            }

            var logger = serviceProvider.GetRequiredService<ILogger<CMSPluginRuntimeMigrator>>();
            // Migration errors are logged and swallowed, so this method does not throw and the
            // accessor reset below still runs.
            try
            {
                logger.LogInformation($"Start {project.Info.Id} WareCmsUtilityApi dbcontext create");
                var migrationService = serviceProvider.GetRequiredService<CMSPluginDbMigrationService>();
                await migrationService.MigrateAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Create WareCmsUtilityApi db failed");
            }

            if (objectAccessor.IsNotNull())
            {
                //已使用完成
                objectAccessor.Value = default;
            }
        }
    }
}
