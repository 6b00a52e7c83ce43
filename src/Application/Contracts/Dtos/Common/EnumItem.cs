/*
 * Holds one enum member as the enum listing returns it: its name, integer value and optional
 * description.
 */
namespace CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.Common;

/// <summary>
/// 枚举项
/// </summary>
public class EnumItem
{
    public string Name { get; set; } = null!;
    public int Value { get; set; }
    public string? Description { get; set; }
}
