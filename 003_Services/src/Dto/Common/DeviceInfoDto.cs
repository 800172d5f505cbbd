namespace Services.Dto.Common
{
    /// <summary>
    /// NetworkStatus runs from 0 (no network) to 4 (strong), as its own comment lists.
    /// </summary>
    public class DeviceInfoDto
    {
        /// <summary>
        /// 网络状况 0.无网 1.靠 2.弱 3.中 4.强
        /// </summary>
        public int NetworkStatus { get; set; } = 0;
    }
}
