/*
 * Exposes one POST endpoint on a versioned route. It turns a WmsEnumInput into a list of EnumItem
 * entries by handing the input to the injected enum application service. The controller holds no
 * logic beyond that call.
 */
using CMS.Extensions.Abp.AspNetCore.Mvc.Filters;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.WmsEnumDto;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Services;
using KissUtil;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using CMS.Plugin.WareCmsUtilityApi.Application.Contracts.Dtos.Common;

namespace CMS.Plugin.WareCmsUtilityApi.Controller
{
    /// <summary>
    /// 枚举
    /// </summary>
    [ApiController]
    [TypeFilter(typeof(CMSLanguageFilter))] //多语言处理
    [TypeFilter(typeof(CMSUowActionFilter))] //接口自动事物处理
    [TypeFilter(typeof(CMSAuditActionFilter))] //自动日志
    [TypeFilter(typeof(CMSExceptionFilter))] //接口异常处理
    [Route("api/v{version:apiVersion}/WareCmsUtilityApi/[controller]")]
    public class WmsEnumController : ControllerBase
    {
        /// <summary>
        /// Service that does all of the lookup work; it is set once in the constructor and never
        /// reassigned.
        /// </summary>
        private readonly IWmsEnumAppService _wmsEnumAppService;

        public WmsEnumController(IWmsEnumAppService wmsEnumAppService)
        {
            _wmsEnumAppService = wmsEnumAppService;
        }


        /// <summary>
        /// 获取枚举类型数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost]
        public List<EnumItem> GetEnumDataList(WmsEnumInput input)
        {
            // Returns the service result as-is, with no null check or mapping, so an empty or null
            // list reaches the caller unchanged.
            return _wmsEnumAppService.GetEnumDataList(input);
        }
    }
}
