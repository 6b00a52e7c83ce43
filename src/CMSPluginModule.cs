/*
 * ABP startup module that depends on the plugin's base, ASP.NET Core, application and EF Core
 * modules, registers the plugin's background job type, and extends the shared assembly list.
 */
using CMS.Extensions.Abp.AspNetCore;
using CMS.Extensions.Abp;
using CMS.Plugin.WareCmsUtilityApi.Abstractions;
using CMS.Plugin.WareCmsUtilityApi.Application;
using CMS.Plugin.WareCmsUtilityApi.EntityFrameworkCore;
using System.Reflection;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.Modularity;
using System.Linq;
using CMS.Plugin.WareCmsUtilityApi.Jobs;

namespace CMS.Plugin.WareCmsUtilityApi
{
    [DependsOn(
        typeof(CMSPluginAbpModule),
        typeof(CMSPluginAbpAspNetCoreModule),
        typeof(CMSPluginApplicationModule),
        typeof(CMSPluginEntityFrameworkCoreModule)
    )]
    public class CMSPluginModule : AbpStartupModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            // Adding the job type here lets the background job system find WareCmsUtilityApiJob
            // when a WareCmsUtilityApiArgs job is enqueued.
            Configure<AbpBackgroundJobOptions>(options =>
            {
                options.AddJob<WareCmsUtilityApiJob>();
            });
        }

        public override Assembly[] GetSharedAssemblies()
        {
            // Keeps every assembly the base returns and appends the one that defines
            // CMSPluginWareCmsUtilityApiAbstractionsModule.
            return base.GetSharedAssemblies().Concat(new Assembly[] { typeof(CMSPluginWareCmsUtilityApiAbstractionsModule).Assembly }).ToArray();
        }
    }
}
