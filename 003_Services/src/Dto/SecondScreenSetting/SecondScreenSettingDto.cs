namespace Services.Dto.SecondScreenSetting
{
    /// <summary>
    /// Second screen display settings. Images is one string holding several base64 images with a
    /// separator, so split it before use. Status is a bool even though the comment lists 1 and 2.
    /// </summary>
    public class SecondScreenSettingDto
    {
        /// <summary>
        /// 轮播类型(1:轮播时间间隔，2:轮播即时）
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 轮播时间间隔
        /// </summary>
        public int RotationTime { get; set; }

        /// <summary>
        /// 展示方式(1:全屏展示，2:与点单内容一同展示);
        /// </summary>
        public int DisplayMode { get; set; }

        /// <summary>
        /// 展示图片（base64格式，多个图片分隔  开）;
        /// </summary>
        public string Images { get; set; }

        /// <summary>
        /// 展示价格;
        /// </summary>
        public bool ShowPrice { get; set; }

        /// <summary>
        /// 展示会员信息;
        /// </summary>
        public bool ShowMemberNo { get; set; }

        /// <summary>
        /// 展示二维码;
        /// </summary>
        public bool ShowQrcode { get; set; }

        /// <summary>
        /// 图片样式;
        /// </summary>
        public int ImageStyle { get; set; }

        /// <summary>
        /// 文字透明度
        /// </summary>
        public int ContentDiaphaneity { get; set; }

        /// <summary>
        /// 状态(1:开启，2:关闭）
        /// </summary>
        public bool Status { get; set; }
    }
}
