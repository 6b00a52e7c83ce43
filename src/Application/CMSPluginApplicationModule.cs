/*
 * Declares the application layer as an ABP module with no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace CMS.Plugin.WareCmsUtilityApi.Application;

public class CMSPluginApplicationModule : AbpModule
{
}
