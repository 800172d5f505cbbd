/*
 * Repositories that add nothing to RepositoryBase. Each one offers SimpleClient's queries and
 * writes, and its InsertRangeAsync and InsertOrUpdateAsync fill whichever of TenantId, CreatorId
 * and CreationTime its entity declares.
 */
using Entitys;
using SqlSugar;

namespace Repository
{
    public class CustomDictRepository : RepositoryBase<CustomDict>
    {
        public CustomDictRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class DepositDishesRepository : RepositoryBase<DepositDishes>
    {
        public DepositDishesRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class DiningTableAreaRepository : RepositoryBase<DiningTableArea>
    {
        public DiningTableAreaRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class DishesClassifyRepository : RepositoryBase<DishesClassify>
    {
        public DishesClassifyRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class MemberRepository : RepositoryBase<Member>
    {
        public MemberRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class MemberBillRepository : RepositoryBase<MemberBill>
    {
        public MemberBillRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class OrderDishesRepository : RepositoryBase<OrderDishes>
    {
        public OrderDishesRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// OrderGroupCoupon declares none of the three, so nothing is filled on insert.
    /// </summary>
    public class OrderGroupCouponRepository : RepositoryBase<OrderGroupCoupon>
    {
        public OrderGroupCouponRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// OrderOperation has TenantId and CreationTime but no CreatorId, so only those two are filled.
    /// </summary>
    public class OrderOperationRepository : RepositoryBase<OrderOperation>
    {
        public OrderOperationRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// OrderStash declares all three, and its CreatorId is a non-nullable Guid, so Guid.Empty is
    /// the value that gets replaced.
    /// </summary>
    public class OrderStashRepository : RepositoryBase<OrderStash>
    {
        public OrderStashRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// Of the three, PaymentMethod declares only TenantId.
    /// </summary>
    public class PaymentMethodRepository : RepositoryBase<PaymentMethod>
    {
        public PaymentMethodRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class ReserveRepository : RepositoryBase<Reserve>
    {
        public ReserveRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// SystemSetting gets only its TenantId filled.
    /// </summary>
    public class SystemSettingRepository : RepositoryBase<SystemSetting>
    {
        public SystemSettingRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// WorkingRecord declares all three, so a new shift row gets tenant, creator and time from the
    /// session and clock.
    /// </summary>
    public class WorkingRecordRepository : RepositoryBase<WorkingRecord>
    {
        public WorkingRecordRepository(ISqlSugarClient db) : base(db)
        {
        }
    }
}
