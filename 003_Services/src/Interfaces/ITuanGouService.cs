/*
 * Lists TuanGou platforms and prepares codes against an order number, then verifies in batch.
 * Verification is cancelled singly or in batch, and both cancel calls take the same request DTO
 * type.
 */
using Services.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Services.Interfaces
{
    public interface ITuanGouService
    {
        Task<List<TuanGouPlatformDto>> ListAsync();

        Task<List<TuanGouPrepareDto>> PrepareAsync(string orderNo, string code);

        /// <summary>
        /// 批量核销
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        Task<List<TuanGouVerifyDto>> VerifyAsync(TuanGouVerifyRequestDto dto);

        Task<bool> CancelVerifyAsync(TuanGouCancelVerifyRequestDto dto);

        Task<bool> BatchCancelVerifyAsync(TuanGouCancelVerifyRequestDto dto);
    }
}
