using Volo.Abp.Modularity;

namespace CMS.Plugin.WareCmsUtilityApi.Abstractions;

/// <summary>
/// The plug-in's shared types: other plug-ins resolve them from the host's container.
/// </summary>
public class CMSPluginWareCmsUtilityApiAbstractionsModule : AbpModule
{
}
