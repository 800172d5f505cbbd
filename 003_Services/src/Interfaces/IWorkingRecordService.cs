/*
 * Work shifts: start one, transfer at its end, and page transfer records by status and optional
 * date range. It also produces a statement, reports the base situation and adjusts petty cash.
 */
using Entitys;
using Services.Dto;
using Services.Dto.Working;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface IWorkingRecordService
    {
        Task<bool> WorkingAsync(WorkingStartDto dto);
        Task<bool> TransferAsync(WorkingEndDto dto);
        Task<List<WorkingTransferRecordDto>> TransferRecordAsync(int status, DateTime? startDate, DateTime? endDate, int pageIndex);
        Task<WorkingStatementDto> Statement(Guid? id);

        Task<WorkingSituationDto> WorkingBaseSituationAsync();

        Task<bool> ModifyPettyCashAsync(ModifyPettyCashDto dto);

        /// <summary>
        /// The user Guid is required, while the record id is optional and defaults to null.
        /// </summary>
        Task<WorkingRecord> GetWorkingRecord(Guid userId, Guid? id = null);
    }
}
