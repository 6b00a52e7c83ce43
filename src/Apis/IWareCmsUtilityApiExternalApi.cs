/*
 * Declares a typed HTTP client whose CreateAsync posts a SampleCreateDto as a JSON body to the
 * sample endpoint and returns the SampleDto reply.
 */
using System.Threading.Tasks;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.Samples;
using WebApiClientCore.Attributes;

namespace CMS.Plugin.WareCmsUtilityApi.Apis;

public interface IWareCmsUtilityApiExternalApi
{
    /// <summary>
    /// 新增
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("api/v1/warecmsutilityapi/sample")]
    Task<SampleDto> CreateAsync([JsonContent] SampleCreateDto input);
}
