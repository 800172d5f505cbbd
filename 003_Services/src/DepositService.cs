/*
 * Records dishes a customer leaves on deposit, takes them back out, and lists deposits with their
 * remaining quantities and history. Each submit or take-out writes DepositDishes rows tagged with
 * one new Group guid: InProgress for deposits, Complete for take-outs. A later read can then
 * rebuild each operation as one log entry. Remaining stock is never stored; it is derived by
 * subtracting Complete counts from InProgress counts for the same DishesId, as in
 * CalculateResidueAsync and GetListAsync. Submit and take-out both send a ticket through the print
 * service, and GetListAsync may write the status Overdue to deposits as a side effect of reading.
 */
using AutoMapper;
using Common;
using Common.Enums;
using Entitys;
using Repository;
using Services.Dto.CustomPrint;
using Services.Dto.Deposit;
using Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Services
{
    public class DepositService : IDepositService
    {
        /// <summary>
        /// Deposit headers; their dish lines live in the dishes repository and are joined by
        /// DepositId.
        /// </summary>
        private readonly DepositRepository _repository;
        private readonly AccountRepository _accountRepository;
        private readonly DepositDishesRepository _depositDishesRepository;

        /// <summary>
        /// Prints the deposit and take-out tickets and receives the built dish rows together with
        /// the deposit id.
        /// </summary>
        private readonly ICustomPrintDepositService _customPrintDepositService;

        public DepositService(DepositRepository repository, DepositDishesRepository depositDishesRepository, AccountRepository accountRepository, ICustomPrintDepositService customPrintDepositService)
        {
            _repository = repository;
            _depositDishesRepository = depositDishesRepository;
            this._accountRepository = accountRepository;
            _customPrintDepositService = customPrintDepositService;
        }

        /// <summary>
        /// 提交寄存记录
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        /// <exception cref="CustomException"></exception>
        public async Task<bool> SubmitAsync(DepositSubmitDto dto)
        {
            // Only a null list is rejected; an empty list passes this check and a header is still
            // inserted.
            if (dto.Dishes == null)
            {
                throw new CustomException("请先选择寄存菜品后提交", -1);
            }

            // One guid shared by every dish in this submission, so GetListAsync shows them as a
            // single log entry.
            var group = Guid.NewGuid();
            foreach (var item in dto.Dishes)
            {
                item.Group = group;
            }

            //输出寄存记录
            var model = MapperUtil.GetMapper().Map<DepositSubmitDto, Deposit>(dto);
            model.DepositNo = DateTime.Now.ToString("yyyyMMddHHmmss");
            model.Status = DepositStatus.InProgress;
            model.StartDate = DateTime.Now;
            // GetListAsync marks the deposit Overdue once EndDate has passed and it is not taken;
            // with DayCount 0 it is already due at the next list read.
            model.EndDate = DateTime.Now.AddDays(dto.DayCount);
            model.CreationTime = DateTime.Now;

            // Dish rows are written only when the header insert returns an entity, because each
            // row needs its Id as DepositId.
            var result = await _repository.InsertReturnEntityAsync(model);
            if (result != null)
            {
                //批量插入寄存详情
                var firstDish = dto.Dishes?.FirstOrDefault();
                // The employee name for every row is looked up from the first dish's EmployeeId;
                // if no account is found, the mapped names are kept.
                var account = await _accountRepository.GetByIdAsync(firstDish?.EmployeeId);
                var depositDishes = MapperUtil.GetMapper().Map<List<DepositDishesDto>, List<DepositDishes>>(dto.Dishes);
                foreach (var depositDish in depositDishes)
                {
                    depositDish.DepositId = result.Id;
                    depositDish.OperationType = DepositOperationType.InProgress;
                    // Blank units default to 份 so the log lines built in GetListAsync show a unit
                    // after the count.
                    depositDish.DishesUnit = string.IsNullOrWhiteSpace(depositDish.DishesUnit) ? "份" : depositDish.DishesUnit;
                    if (account != null) { depositDish.EmployeeName = account.RealName; }
                }

                // Rows are inserted before the ticket is sent, and the ticket receives these same
                // in-memory rows with DepositId already set.
                await _depositDishesRepository.InsertRangeAsync(depositDishes);
                // 打印券
                await this._customPrintDepositService.SendAsync(new CustomPrintSendDto
                {
                    Id = model.Id,
                    TicketType = TicketType.Deposit
                }, depositDishes);
            }

            // True means the header was inserted; the results of the dish insert and of printing
            // do not affect it.
            return result != null;
        }

        /// <summary>
        /// 取出寄存菜品
        /// </summary>
        /// <param name="dto"></param>
        /// <exception cref="CustomException"></exception>
        public async Task<bool> TakeOutAsync(DepositDishesTakeOutDto dto)
        {
            var depositId = dto.Dishes.FirstOrDefault().DepositId;
            var deposit = await this._repository.GetInfoById(depositId);
            // A missing deposit, one owned by another tenant, or a list mixing dishes from several
            // deposits all get the same not-found error.
            if (deposit == null || deposit.TenantId != YtSession<Guid>.TenantId || dto.Dishes.Any(x => x.DepositId != depositId))
            {
                throw new CustomException("寄存记录不存在", -1);
            }

            //输出寄存记录
            var list = MapperUtil.GetMapper().Map<List<DepositDishesTakeOutInfoDto>, List<DepositDishes>>(dto.Dishes);
            var storedDishes = await _depositDishesRepository.GetListAsync(x => x.DepositId == depositId);
            // Take-out rows share a new group guid and are stored as Complete, which later reads
            // subtract from the InProgress rows.
            var group = Guid.NewGuid();
            foreach (var item in list)
            {
                item.OperationType = DepositOperationType.Complete;
                item.Group = group;
                item.CreationTime = DateTime.Now;
            }

            foreach (var dishes in list.Where(x => x.OperationType == DepositOperationType.InProgress))
            {
                var count = list.Where(x => x.DishesId == dishes.DishesId && x.OperationType == DepositOperationType.Complete)
                    .Sum(x => x.Count);
                dishes.Count = dishes.Count - count;
            }

            // storedDishes are adjusted only in memory for the completion check below and are
            // never saved. A stored row is matched by DishesId and by the Group sent in the
            // request, so the request must carry the group of the original deposit row.
            foreach (var item in storedDishes)
            {
                var takeOutInfo = dto.Dishes.Where(x => x.DishesId == item.DishesId)
                    .FirstOrDefault(x => x.Group == item.Group);
                item.Count -= takeOutInfo?.Count ?? 0;
            }

            // 寄存物品换成零了
            if (storedDishes.Where(x => x.OperationType == DepositOperationType.InProgress).Sum(x => x.Count) -
                storedDishes.Where(x => x.OperationType == DepositOperationType.Complete).Sum(x => x.Count) <=
                0)
            {
                // Remaining is the InProgress total minus the Complete total over the adjusted
                // rows. Example: 3 deposited, 1 taken earlier, 2 taken now; the InProgress row
                // drops to 1, Complete stays 1, so 1 - 1 = 0 and the deposit becomes Take.
                deposit.Status = DepositStatus.Take;
                deposit.LastModificationTime = DateTime.Now;
                await this._repository.UpdateAsync(deposit);
            }

            // The ticket is sent before the take-out rows are inserted, and the method's result is
            // that insert's result.
            await this._customPrintDepositService.SendAsync(new CustomPrintSendDto
            {
                Id = dto.Dishes?.FirstOrDefault()?.DepositId,
                TicketType = TicketType.DepositTakeOut
            }, list);

            return await _depositDishesRepository.InsertRangeAsync(list);
        }

        /// <summary>
        /// 寄存记录列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<List<DepositDto>> GetListAsync(DepositRequestDto request)
        {
            //输出寄存记录
            var result = await _repository.AsQueryable()
                .OrderByDescending(x => x.CreationTime)
                .Includes(x => x.Dishes)
                .Where(x => x.TenantId == YtSession<Guid>.TenantId)
                .WhereIF(request.DateType == DepositDateType.DepositDate && request.StartDate.HasValue && request.EndDate.HasValue, x => x.StartDate > request.StartDate && x.StartDate <= request.EndDate)
                .WhereIF(request.DateType == DepositDateType.TakeOutDate && request.StartDate.HasValue && request.EndDate.HasValue, x => x.EndDate > request.StartDate && x.EndDate <= request.EndDate)
                .WhereIF(!string.IsNullOrWhiteSpace(request.Keyword), x => x.Name.Contains(request.Keyword) || x.Phone.Contains(request.Keyword))
                .WhereIF(request.Status != 0, x => (int)x.Status == (int)request.Status)
                .OrderByDescending(x => x.StartDate)
                .ToPageListAsync(request.PageIndex, request.PageSize);

            //判断是否已过期
            foreach (var item in result.Where(x => x.EndDate < DateTime.Now && x.Status != DepositStatus.Take))
            {
                // Reading also saves status: any deposit on this page past its EndDate and not
                // Take is set to Overdue, and one already Overdue is written again.
                item.Status = DepositStatus.Overdue;
                await _repository.UpdateAsync(item);
            }

            var depositDtos = new List<DepositDto>();
            foreach (var item in result)
            {
                var data = MapperUtil.GetMapper().Map<Deposit, DepositDto>(item);
                // Rows are grouped by their Group guid, so each submit or take-out becomes one log
                // entry. Its operator, type and time come from the first row, and Content holds
                // one line per dish in the form name X count unit.
                var dishesLogDtos = item.Dishes
                    .Where(x => x.DepositId == item.Id)
                    .GroupBy(x => x.Group)
                    .Select(x => new DepositDishesLogDto
                    {
                        Group = x.Key,
                        Content = x.Select(text => string.Format("{0} X{1}{2}", text.DishesName, text.Count, text.DishesUnit)).ToList(),
                        CreateBy = x.FirstOrDefault()?.EmployeeName,
                        EmployeeName = x.FirstOrDefault()?.EmployeeName,
                        EmployeeId = x.FirstOrDefault()?.EmployeeId,
                        DepositId = item.Id,
                        OperationType = x.FirstOrDefault().OperationType,
                        CreationTime = x.FirstOrDefault().CreationTime,
                        Remark = item.Remark,
                    });
                data.Log = dishesLogDtos.ToList();

                // Current holdings: each InProgress dish minus every Complete row with the same
                // DishesId across all groups. Example: 3 deposited and 1 taken leaves 2.
                var depositDishes = data.Dishes
                    .Where(x => x.OperationType == DepositOperationType.InProgress)
                    .ToList();

                foreach (var dishes in depositDishes)
                {
                    var count = data.Dishes.Where(x => x.DishesId == dishes.DishesId && x.OperationType == DepositOperationType.Complete)
                        .Sum(x => x.Count);
                    dishes.Count = dishes.Count - count;
                }

                // Fully taken dishes are dropped here, while data.Log still keeps the whole
                // history.
                data.Dishes = depositDishes.Where(x => x.Count > 0).ToList();

                depositDtos.Add(data);
            }

            return depositDtos;
        }

        /// <summary>
        /// 取回某个储值单个菜品组的余量
        /// </summary>
        public async Task<int> CalculateOneResidueAsync(Guid depositId, Guid group, Guid dishesId)
        {
            // Returns 0 when that dish in that group is fully taken or absent, since
            // CalculateResidueAsync drops rows at zero or below.
            return (int)(await CalculateResidueAsync(depositId)).Where(x => x.Group == group && x.DishesId == dishesId).Sum(x => x.Count);
        }

        /// <summary>
        /// 计算余量：寄存的菜品减去同一菜品已取出的数量，取完的不返回
        /// </summary>
        public async Task<List<DepositDishes>> CalculateResidueAsync(Guid id)
        {
            // Same subtraction as in GetListAsync, but on entities loaded from the repository; the
            // changed counts are not saved.
            var dishes = await _depositDishesRepository.GetListAsync(x => x.DepositId == id);
            var depositDishes = dishes.Where(x => x.OperationType == DepositOperationType.InProgress).ToList();
            foreach (var item in depositDishes)
            {
                item.Count -= dishes.Where(x => x.DishesId == item.DishesId && x.OperationType == DepositOperationType.Complete).Sum(x => x.Count);
            }

            return depositDishes.Where(x => x.Count > 0).ToList();
        }

        /// <summary>
        /// 寄存记录详情列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<List<DepositDishesLogDetailDto>> GetDepositLogListAsync(DepositRequestDto request)
        {
            //输出寄存详情记录
            var result = await this._depositDishesRepository.AsQueryable()
                .Includes(x => x.Deposit)
                .Where(x => x.TenantId == YtSession<Guid>.TenantId)
                .WhereIF(request.DateType == DepositDateType.DepositDate && request.StartDate.HasValue && request.EndDate.HasValue, x => x.Deposit.StartDate > request.StartDate && x.Deposit.StartDate <= request.EndDate)
                .WhereIF(request.DateType == DepositDateType.TakeOutDate && request.StartDate.HasValue && request.EndDate.HasValue, x => x.Deposit.EndDate > request.StartDate && x.Deposit.EndDate <= request.EndDate)
                .WhereIF(!string.IsNullOrWhiteSpace(request.Keyword), x => x.Deposit.Name.Contains(request.Keyword) || x.Deposit.Phone.Contains(request.Keyword))
                .WhereIF(request.Status == DepositStatus.Take, x => (int)x.OperationType == (int)DepositOperationType.Complete)
                .WhereIF(request.Status == DepositStatus.InProgress, x => (int)x.OperationType == (int)DepositOperationType.InProgress)
                .WhereIF(request.Status == DepositStatus.Overdue, x => (int)x.Deposit.Status == (int)DepositStatus.Overdue)
                .OrderByDescending(x => x.CreationTime)
                .ToPageListAsync(request.PageIndex, request.PageSize);
            // The status filter maps to row type: Take selects Complete rows and InProgress
            // selects deposit rows, while Overdue filters on the header's status. One page can
            // therefore mix rows from many deposits.
            var dtos = MapperUtil.GetMapper().Map<List<DepositDishes>, List<DepositDishesLogDetailDto>>(result);

            // Headers for this page's rows are loaded in one query by id to fill each row's
            // customer name, phone and due date.
            var depositIds = result.Select(x => x.DepositId);
            var depositList = await _repository.AsQueryable()
                .Where(x => depositIds.Contains(x.Id))
                .ToListAsync();

            foreach (var item in dtos)
            {
                var deposit = depositList.FirstOrDefault(x => x.Id == item.DepositId);
                item.Name = deposit?.Name;
                item.Phone = deposit?.Phone;
                item.EndDate = deposit.EndDate;
            }

            return dtos;
        }
    }
}
