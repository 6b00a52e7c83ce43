/*
 * Contract for listing an enum's members by name; WmsEnumAppService implements it by searching the
 * loaded assemblies.
 */
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.Common;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.WmsEnumDto;

namespace CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Services;

public interface IWmsEnumAppService
{
    List<EnumItem> GetEnumDataList(WmsEnumInput input);
}
