using System;
using System.Collections.Generic;

namespace Services.Dto.CustomPrintTemplate
{
    /// <summary>
    /// Print template. TicketType 1 is a receipt and 2 is a label; Classify chooses the document
    /// kind. Width and Height are in cm and used for labels.
    /// </summary>
    public class CustomPrintTemplateDto
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// 模板名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 模板类型 1:小票 2：标签
        /// </summary>
        public int TicketType { get; set; }
        /// <summary>
        /// 模板分类 ,0:自定义 1:结账总单 2:结账单 3：桌台单 4： 厨打单 5：预打单 6：关台单 7： 充值小票 8：储值余额明细 9：储值清单 10：储值撤销小票 11：补打标签
        /// 12：保证金 13：菲斯卡开发票小票  14：工服押金明细表 15：工服押金明细表
        /// </summary>
        public int Classify { get; set; }

        /// <summary>
        /// 启用/停用 0：停用 1：启用
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// 标签模板宽度，单位cm
        /// </summary>
        public decimal Width { get; set; }

        /// <summary>
        /// 标签模板高度，单位cm
        /// </summary>
        public decimal Height { get; set; }

        /// <summary>
        /// 模板属性[{name:”app”,value:””},{},{}]
        /// </summary>
        public List<CustomPrintTemplateAttribute> Attributes { get; set; }


        /// <summary>
        /// 模板菜品集合（菜品明细）
        /// </summary>
        public List<CustomPrintDishesItemDto> Dishes { get; set; }
    }


    /// <summary>
    /// One element of a template. The names are lower camel case to match the front-end JSON. type
    /// chooses how the element is rendered, and sort sets its order.
    /// </summary>
    public class CustomPrintTemplateAttribute
    {

        /// <summary>
        /// 属性类型
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 属性名称
        /// </summary>
        public string label { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>

        public string value { get; set; }

        /// <summary>
        /// 属性列类型 3行文本，  4分割线， 5二列文本， 6queRen确认单, 7文本, 8图片, 9菜品明细头部,10二列文本（只是名称变了），11广告语
        /// </summary>

        public int type { get; set; }

        /// <summary>
        /// 字体大小
        /// </summary>
        public int fontSize { get; set; }

        /// <summary>
        /// 字体粗细（加粗）
        /// </summary>
        public int fontWeight { get; set; }

        /// <summary>
        /// 文字行高
        /// </summary>
        public decimal lineHeight { get; set; }


        /// <summary>
        /// 对齐方式    “left” “center” “right” “justify”
        /// </summary>
        public string justifyContent { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int sort { get; set; }

        /// <summary>
        /// 是否隐藏标题
        /// </summary>
        public bool isHideTitle { get; set; }

        /// <summary>
        /// 是否隐藏属性前缀
        /// </summary>
        public bool isHidePrefix { get; set; }
    }


    /// <summary>
    /// One dish row for a custom ticket. The short field names are the keys the template reads, so
    /// renaming any of them breaks template binding. yhj is a float, unlike the decimal price
    /// fields.
    /// </summary>
    public class CustomPrintDishesItemDto
    {
        /// <summary>
        /// 菜品名称（含口味，做法，打包备注等）
        /// </summary>
        public string cpm { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal dj { get; set; }

        /// <summary>
        /// 优惠价
        /// </summary>
        public float yhj { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal sl { get; set; }

        /// <summary>
        /// 小计
        /// </summary>

        public decimal xj { get; set; }

        /// <summary>
        /// 规格名
        /// </summary>

        public string gg { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string zf { get; set; }

        /// <summary>
        /// 菜品做法名称（多个用，拼接）
        /// </summary>
        public string jl { get; set; }

        /// <summary>
        /// 打包备注
        /// </summary>
        public string dpbz { get; set; }

        /// <summary>
        /// 是否套餐
        /// </summary>
        public bool sftc { get; set; }

        /// <summary>
        /// 是否打包
        /// </summary>

        public bool sfdb { get; set; }

        /// <summary>
        /// 是否套餐子菜
        /// </summary>
        public bool sftczc { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string dw { get; set; }

    }
}
