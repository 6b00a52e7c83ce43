/*
 * Names the enum to list, by its short or full type name.
 */
namespace CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.WmsEnumDto;

public class WmsEnumInput
{
    /// <summary>
    /// 枚举名称
    /// </summary>
    public string? Name { get; set; }
}
