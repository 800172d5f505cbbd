/*
 * System settings looked up by string key: save or update one, list them, and get one by its key.
 */
using Services.Dto.SystemSetting;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface ISystemSettingService
    {
        Task<bool> SaveOrUpdateAsync(SystemSettingDto dto);

        Task<List<SystemSettingDto>> GetListAsync();

        Task<SystemSettingDto> GetAsync(string key);
    }
}
