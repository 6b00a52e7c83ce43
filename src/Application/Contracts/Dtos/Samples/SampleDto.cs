/*
 * SampleDto adds the Id to the create fields; name and code stay nullable in both.
 */
namespace CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.Samples;

public class SampleCreateDto
{
    public string? Name { get; set; }
    public string? Code { get; set; }
}

public class SampleDto : SampleCreateDto
{
    public Guid Id { get; set; }
}
