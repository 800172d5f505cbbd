namespace LocalService.EventBus
{
    /// <summary>
    /// 云端推送（MQTT）消息类型
    /// </summary>
    public enum EventsDefinition
    {
        /// <summary>餐台同步（DiningTableSyncDto）</summary>
        DiningTable = 1,
        /// <summary>餐台删除（DiningTableDto）</summary>
        DiningTableDelete = 2,
        /// <summary>餐台清理（保留的 Id 列表）</summary>
        DiningTableClear = 3,
        /// <summary>区域同步（DiningTableAreaDto）</summary>
        DiningTableArea = 4,
        /// <summary>区域删除（DiningTableAreaDto）</summary>
        DiningTableAreaDelete = 5,
        /// <summary>区域清理（保留的 Id 列表）</summary>
        DiningTableAreaClear = 6,
        /// <summary>菜品同步（DishesSyncDto）</summary>
        Dishes = 7,
        /// <summary>菜品删除（Id 列表）</summary>
        DishesDelete = 8,
        /// <summary>菜品清理（保留的 Id 列表）</summary>
        DishesClear = 9,
        /// <summary>菜品分类同步（DishesClassifyDto）</summary>
        DishesClassify = 10,
        /// <summary>菜品分类删除（Id 列表）</summary>
        DishesClassifyDelete = 11,
        /// <summary>菜品分类清理（保留的 Id 列表）</summary>
        DishesClassifyClear = 12,
    }
}
