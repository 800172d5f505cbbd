/*
 * Settings for a second screen: image rotation and style, which details to show, content opacity
 * and an enabled flag.
 */
using Entitys.Extension;
using System;

namespace Entitys
{
    /// <summary>
    /// 副屏设置
    /// </summary>
    public class SecondScreenSetting : EntityBase
    {
        public int Type { get; set; }
        /// <summary>轮播时间</summary>
        public int RotationTime { get; set; }
        public int DisplayMode { get; set; }
        public string Images { get; set; }
        public bool ShowPrice { get; set; }
        public bool ShowMemberNo { get; set; }
        public bool ShowQrcode { get; set; }
        public int ImageStyle { get; set; }
        /// <summary>内容透明度</summary>
        public int ContentDiaphaneity { get; set; }
        public bool Status { get; set; }
        public Guid TenantId { get; set; }
    }
}
