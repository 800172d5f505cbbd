/*
 * Registers AutoMapper type maps between the persistence entities and the service DTOs, all inside
 * the constructor of one Profile subclass. Most pairs rely on AutoMapper matching members by name,
 * and only the members listed with ForMember get custom rules. Those rules flatten a related
 * entity onto the DTO, join child values into one string, or convert between a list on the DTO and
 * JSON text on the entity with Newtonsoft.Json. The write side uses SerializeObject and the read
 * side uses DeserializeObject, so a change to one JSON shape must be matched on the other side.
 */
using AutoMapper;
using Common;
using Entitys;
using Newtonsoft.Json;
using Services.Dto;
using Services.Dto.DiningTable;
using Services.Dto.Dishes;
using Services.Dto.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LocalService
{
    class MapProfile : Profile
    {
        #region 自动办映射转载配置
        /// <summary>
        /// Every map is declared here, and AutoMapper reads them when this profile is added to a
        /// mapper configuration.
        /// </summary>
        public MapProfile()
        {
            //自动映射
            CreateMap<DiningTable, DiningTableDto>()
                .ForMember(x => x.ActualNumberDiners, opt =>
                {
                    // Each order's diner count is joined with "/". For example, two orders with 4
                    // and 2 diners give "4/2", and a table with no orders gives an empty string.
                    opt.MapFrom(x => string.Join("/", x.Orders.Select(o => o.ActualNumberDiners)));
                });
            CreateMap<OrderInfo, OrderDto>();
            CreateMap<Account, AccountDto>();
            // This map and the next one declare the two directions separately, so a member rule
            // added to one direction does not apply to the other.
            CreateMap<DiningTableArea, Services.Dto.DiningTable.DiningTableAreaDto>();
            CreateMap<Services.Dto.DiningTable.DiningTableAreaDto, DiningTableArea>();
            // These members are JSON text on the entity under other names (see the DishesSyncDto
            // map below) and are read back here.
            CreateMap<Entitys.Dishes, Services.Dto.Dishes.DishesDto>()
                .ForMember(x => x.DishesPractices, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.DeserializeObject<List<DishesPracticeDto>>(x.Practice)))
                .ForMember(x => x.Specifications, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.DeserializeObject<List<DishesSpecificationDto>>(x.Specification)))
                .ForMember(x => x.DishesProcessing, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.DeserializeObject<List<DishesProcessingDto>>(x.Processing)))
                .ForMember(x => x.Package, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.DeserializeObject<List<PackageGroupDto>>(x.Package)));

            CreateMap<Entitys.DishesClassify, Services.Dto.Dishes.DishesClassifyDto>();
            CreateMap<Services.Dto.Dishes.DishesClassifyDto, Entitys.DishesClassify>();
            CreateMap<Services.Dto.DiningTable.DiningTableSyncDto, Entitys.DiningTable>();
            CreateMap<OrderDishesDto, OrderDishes>()
                .ForMember(x => x.Specifications, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.SerializeObject(x.Specifications)))
                .ForMember(x => x.DishesProcessing, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.SerializeObject(x.DishesProcessing)));
            // The Specification JSON goes through a plain text replace after serialization. Every
            // occurrence of "DishesProcessingGroupName" in the whole string becomes
            // "DishesProcessingGroup", whether it is a key or part of a value.
            CreateMap<DishesSyncDto, Dishes>()
                .ForMember(x => x.Specification, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.SerializeObject(x.DishesSpecification).Replace("DishesProcessingGroupName", "DishesProcessingGroup")))
                .ForMember(x => x.Processing, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.SerializeObject(x.DishesProcessingRelation)))
                .ForMember(x => x.Practice, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.SerializeObject(x.DishesPracticeRelation)))
                .ForMember(x => x.Package, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.SerializeObject(x.Package)));
            CreateMap<OrderInfo, Services.Dto.OrderManage.OrderManageInfoDto>();
            CreateMap<OrderInfo, Services.Dto.OrderManage.OrderManageDetailDto>();
            // OrderDishesId has no same-named source member, so it is filled from the entity's Id.
            CreateMap<OrderDishes, OrderDishesDto>()
                .ForMember(x => x.OrderDishesId, opt => { opt.MapFrom(x => x.Id); })
                .ForMember(x => x.Specifications, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.DeserializeObject<List<DishesSpecificationDto>>(x.Specifications)))
                .ForMember(x => x.DishesProcessing, opt => opt.MapFrom(x => Newtonsoft.Json.JsonConvert.DeserializeObject<List<DishesProcessingDto>>(x.DishesProcessing)));

            CreateMap<MemberDto, Member>();
            CreateMap<MemberCreateDto, Member>();
            CreateMap<Member, MemberDto>();
            CreateMap<MemberBill, Services.Dto.MemberBills.MemberBillDto>();
            CreateMap<MemberRechargeDto, Services.Dto.MemberBills.CreateMemberBillDto>();
            CreateMap<MemberPreRechargeDto, Services.Dto.MemberBills.CreateMemberBillDto>();
            CreateMap<MemberTransactionDto, Services.Dto.MemberBills.CreateMemberBillDto>();
            CreateMap<Services.Dto.MemberBills.CreateMemberBillDto, MemberBill>();
            CreateMap<Dishes, Services.Dto.DishesSaleQuantity.DishesSaleQuantityDto>();
            CreateMap<WorkingRecord, WorkingTransferRecordDto>();
            CreateMap<Dishes, Services.Dto.DishesSaleQuantity.DishesSaleQuantityDto>();
            CreateMap<OrderOperation, Services.Dto.OrderOperation.OrderOperationDto>()
                .ForMember(x => x.Income, opt => opt.MapFrom(c => c.Order.PaidAmount));
            CreateMap<Services.Dto.Deposit.DepositSubmitDto, Deposit>();
            CreateMap<Services.Dto.Deposit.DepositDishesDto, DepositDishes>();
            CreateMap<DepositDishes, Services.Dto.Deposit.DepositDishesDto>();
            CreateMap<Services.Dto.Deposit.DepositDishesTakeOutInfoDto, DepositDishes>();
            CreateMap<Deposit, Services.Dto.Deposit.DepositDto>();
            CreateMap<DepositDishes, Services.Dto.Deposit.DepositDishesLogDetailDto>();
            CreateMap<PrintDeviceDto, PrintDevice>();
            CreateMap<PrintDevice, PrintDeviceDto>();

            CreateMap<PrintTaskDto, PrintTask>();
            CreateMap<PrintTask, PrintTaskDto>();
            CreateMap<PrintDevicePurposeTactics, PrintDevicePurposeTacticsDto>()
                .ForMember(x => x.DeviceName, opt => opt.MapFrom(c => c.PrintDevice.Name))
                .ForMember(x => x.Height, opt => opt.MapFrom(c => c.PrintDevice.Height))
                .ForMember(x => x.DeviceType, opt => opt.MapFrom(c => c.PrintDevice.DeviceType))
                .ForMember(x => x.Width, opt => opt.MapFrom(c => c.PrintDevice.Width));
            CreateMap<PrintDevicePurposeTacticsDto, PrintDevicePurposeTactics>();

            CreateMap<Services.Dto.OrderOperation.OrderOperationWriteDto, Entitys.OrderOperation>();
            CreateMap<AccountDto, AccountSession>();
            CreateMap<OrderInfo, Services.Dto.Orders.OrderInfoDto>();
            CreateMap<DiningTableCreateDto, DiningTable>();
            CreateMap<Services.Dto.OrderStash.OrderStashDto, OrderStash>();
            CreateMap<OrderStash, Services.Dto.OrderStash.OrderStashDto>()
                .ForMember(x => x.Time, opt => opt.MapFrom(c => c.CreationTime.ToString("HH:mm:ss")));
            // The flat practice name and price are wrapped in a one-element practice list even
            // when the name is empty. The price is computed by CalculatePrice() on the DTO.
            CreateMap<OrderDishesDto, CartDishesDto>()
                .ForMember(x => x.DishesPractices, opt => opt.MapFrom(c => new List<DishesPractice> {
                    new DishesPractice() {
                        Name=c.DishesPracticeName,
                        VariationPrice=c.DishesPracticesPrice
                    }
                }))
                .ForMember(x => x.Name, opt => opt.MapFrom(c => c.DishesName))
                .ForMember(x => x.newPrice, opt => opt.MapFrom(c => c.CalculatePrice()))
                .ForMember(x => x.cartNum, opt => opt.MapFrom(c => c.Count==0?1:c.Count));
            CreateMap<DishesSpecificationDto, Specification>();
            CreateMap<DishesProcessingDto, DishesProcessing>();
            CreateMap<DishesDto, PackageDishesDto>();
            CreateMap<PeripheralDto, Peripheral>();
            CreateMap<Peripheral, PeripheralDto>();
            CreateMap<Entitys.CustomDict, Services.Dto.CustomDict.CustomDictDto>()
                .ForMember(x => x.Dict, opt => opt.MapFrom(c => JsonConvert.DeserializeObject<List<Services.Dto.CustomDict.Dict>>(c.Dict)));
            CreateMap<Services.Dto.CustomDict.CustomDictDto, Entitys.CustomDict>()
                .ForMember(x => x.Dict, opt => opt.MapFrom(c => JsonConvert.SerializeObject(c.Dict)));
            CreateMap<Entitys.CustomPrintTemplate, Services.Dto.CustomPrintTemplate.CustomPrintTemplateDto>()
                .ForMember(x => x.Attributes, opt => opt.MapFrom(c => JsonConvert.DeserializeObject<List<Services.Dto.CustomPrintTemplate.CustomPrintTemplateAttribute>>(c.Attributes)));
            CreateMap<Services.Dto.CustomPrintTemplate.CustomPrintTemplateDto, Entitys.CustomPrintTemplate>()
                .ForMember(x => x.Attributes, opt => opt.MapFrom(c => JsonConvert.SerializeObject(c.Attributes)));
            // The services map these pairs too; AutoMapper 12 makes no map that is not declared.
            CreateMap<Services.Dto.PaymentMethod.PaymentMethodDto, PaymentMethod>().ReverseMap();
            // ReverseMap also registers the opposite direction, so each of these lines declares
            // two maps with the same by-name member matching.
            CreateMap<Services.Dto.SecondScreenSetting.SecondScreenSettingDto, SecondScreenSetting>().ReverseMap();
            CreateMap<Services.Dto.DishesUnit.DishesUnitDto, DishesUnit>().ReverseMap();
            CreateMap<OrderInfo, Services.Dto.OrderCall.OrderCallDto>();
            CreateMap<Reserve, Services.Dto.Reserve.ReserveDto>();
            CreateMap<PrintTask, PrintTaskSimpleDto>();
            CreateMap<OrderGroupCoupon, Services.Dto.OrderGroupCoupon.OrderGroupCouponDto>();
            // SystemSetting is declared in both directions with two separate CreateMap calls
            // rather than with ReverseMap.
            CreateMap<Services.Dto.SystemSetting.SystemSettingDto, Entitys.SystemSetting>();
            CreateMap<Entitys.SystemSetting, Services.Dto.SystemSetting.SystemSettingDto>();
        }
        #endregion
    }
}
