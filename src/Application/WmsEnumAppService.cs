using System.ComponentModel;
using System.Reflection;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.Common;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.WmsEnumDto;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Services;
using Volo.Abp.DependencyInjection;

namespace CMS.Plugin.WareCmsUtilityApi.Application;

public class WmsEnumAppService : IWmsEnumAppService, ITransientDependency
{
    /// <summary>
    /// Finds the enum by its name or full name among the loaded assemblies and lists its members in
    /// the order they are declared.
    /// </summary>
    public List<EnumItem> GetEnumDataList(WmsEnumInput input)
    {
        var enumType = AppDomain.CurrentDomain.GetAssemblies()
            .Where(x => !x.IsDynamic)
            .SelectMany(x => x.GetExportedTypes())
            .FirstOrDefault(x => x.IsEnum && (x.Name == input.Name || x.FullName == input.Name))
            ?? throw new ArgumentException($"No enum named '{input.Name}' was found");

        return enumType.GetFields(BindingFlags.Public | BindingFlags.Static).Select(x => new EnumItem
        {
            Name = x.Name,
            Value = Convert.ToInt32(x.GetValue(null)),
            Description = x.GetCustomAttribute<DescriptionAttribute>()?.Description
        }).ToList();
    }
}
