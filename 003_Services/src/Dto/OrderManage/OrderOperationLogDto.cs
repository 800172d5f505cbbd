using Common.Enums;

namespace Services.Dto.OrderManage
{
    /// <summary>
    /// Log line ready to show. CreationTime is kept as an already formatted string, not a DateTime.
    /// </summary>
    public class OrderOperationLogDto
    {
        /// <summary>
        /// 时间
        /// </summary>
        public string CreationTime { get; set; }

        /// <summary>
        /// 日志内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 设备
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// 操作账户
        /// </summary>
        public string CreateBy { get; set; }
        
    }
}
