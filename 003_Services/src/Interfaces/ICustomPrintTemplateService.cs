/*
 * Contract for custom print templates: saving one CustomPrintTemplateDto or a list of them,
 * listing all templates, and fetching preset data for a ticket type and classify value.
 */
using Common.ServiceApi.ResponseModel;
using Services.Dto.CustomPrintTemplate;
using System.Collections.Generic;
using System.Threading.Tasks;
using Db;
using Common;
using Common.Enums;

namespace Services.Interfaces
{
    public interface ICustomPrintTemplateService
    {
        /// <summary>
        /// 新增或编辑
        /// </summary>
        /// <param name="dto"></param>
        Task<bool> SaveOrUpdateAsync(CustomPrintTemplateDto dto);

        /// <summary>
        /// Batch form of the single-template save; the whole list yields one bool.
        /// </summary>
        Task<bool> SaveOrUpdateAsync( List<CustomPrintTemplateDto> list);

        /// <summary>
        /// 获取列表
        /// </summary>
        /// <returns></returns>
        Task<List<CustomPrintTemplateDto>> GetListAsync();

        /// <summary>
        /// 获取模板预置数据
        /// </summary>
        /// <param name="ticketType"></param>
        /// <returns></returns>
        Task<CustomPrintTemplateDto> GetTemplateDataAsync(TicketType ticketType, int classify);
    }
}
