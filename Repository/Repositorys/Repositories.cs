/*
 * More repositories with no members of their own. They are built on Repository.RepositoryBase, so
 * their inserts get the same session defaults.
 */
using Entitys;
using Repository;
using SqlSugar;

namespace Repositorys
{
    public class CustomPrintTemplateRepository : RepositoryBase<CustomPrintTemplate>
    {
        public CustomPrintTemplateRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class DishesUnitRepository : RepositoryBase<DishesUnit>
    {
        public DishesUnitRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class PeripheralRepository : RepositoryBase<Peripheral>
    {
        public PeripheralRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// Of the filled properties, PrintDevice declares only TenantId.
    /// </summary>
    public class PrintDeviceRepository : RepositoryBase<PrintDevice>
    {
        public PrintDeviceRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    /// <summary>
    /// PrintTask has TenantId and CreationTime but no CreatorId, so only those two are filled on
    /// insert.
    /// </summary>
    public class PrintTaskRepository : RepositoryBase<PrintTask>
    {
        public PrintTaskRepository(ISqlSugarClient db) : base(db)
        {
        }
    }

    public class SecondScreenSettingRepository : RepositoryBase<SecondScreenSetting>
    {
        public SecondScreenSettingRepository(ISqlSugarClient db) : base(db)
        {
        }
    }
}
