/*
 * Second-screen settings: save or update, list, and fetch one by integer type. SetStatusAsync
 * takes a single boolean and no setting identifier.
 */
using Services.Dto.SecondScreenSetting;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface ISecondScreenSettingService
    {
        Task<bool> SaveOrUpdateAsync(SecondScreenSettingDto dto);

        Task<List<SecondScreenSettingDto>> GetListAsync();

        Task<SecondScreenSettingDto> GetAsync(int type);

        Task<bool> SetStatusAsync(bool status);
    }
}
