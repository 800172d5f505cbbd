namespace Services.Dto.SystemSetting
{
    /// <summary>
    /// 系统设置（键值）
    /// </summary>
    public class SystemSettingDto
    {
        /// <summary>
        /// 键，如 SerialMin、SerialMax、OrderCallTimeoutTime
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
    }
}
