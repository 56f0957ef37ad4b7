/*
 * Models an option item that adds a second integer to what SerializedItem holds. Its label and
 * description depend on whether the owner kind is ItemKind.OptionStart. ToXml writes only the
 * owner kind, as an attribute, and the second number, as inner text. Equals and GetHashCode
 * combine the base comparison with the second number. FormatValue compares only the owner kind and
 * the second number, returning an empty string on a match and a reason text otherwise.
 */
using System;
using System.Xml;

/// <summary>
/// 带第二个数值的选项
/// </summary>
internal sealed class IndexedOption : SerializedItem
{
    /// <summary>
    /// 第二个数值
    /// </summary>
    private int item;

    /// <summary>
    /// 扩展构造函数.
    /// </summary>
    /// <param name="replaceType">选项类型</param>
    /// <param name="rawItem">索引</param>
    /// <param name="item">第二个数值</param>
    internal IndexedOption(ItemKind replaceType, int rawItem, int item)
        : base(replaceType, rawItem)
    {
        this.item = item;
    }

    /// <summary>
    /// 获取标签
    /// </summary>
    /// <returns>标签</returns>
    internal override string Label()
    {
        // Two label texts: one for the OptionStart kind and one shared by every other kind.
        if (owner == ItemKind.OptionStart) { return StringResources.LookupString(1782699973); }
        return StringResources.LookupString(1782699836);
    }

    /// <summary>
    /// 获取第二个数值
    /// </summary>
    /// <returns>第二个数值</returns>
    internal int GetIndex2()
    {
        return item;
    }

    /// <summary>
    /// 设置第二个数值
    /// </summary>
    /// <param name="value">第二个数值</param>
    internal void SetIndex2(int value)
    {
        item = value;
    }

    /// <summary>
    /// 获取标签和索引
    /// </summary>
    /// <returns>标签和索引</returns>
    internal override string TypeName() 
    {
        // The label and the inherited index are joined with no separator.
        return Label() + index.ToString();
    }

    /// <summary>
    /// 获取包含索引和第二个数值的描述
    /// </summary>
    /// <returns>描述</returns>
    internal override string Description() 
    {
        if (owner == ItemKind.OptionStart)
        {
            // The OptionStart form and the other form differ in their lead text and in the
            // separator text placed before the second number.
            return StringResources.LookupString(1782699831) + index.ToString() + StringResources.LookupString(1782699801) + item.ToString();
        }
        return StringResources.LookupString(1782699836) + index.ToString() + StringResources.LookupString(1782699896) + item.ToString();
    }

    /// <summary>
    /// 将选项信息存成XML的元素
    /// </summary>
    /// <param name="xmlfrom">XML文档</param>
    /// <returns>XML元素</returns>
    internal override XmlElement ToXml(XmlDocument xmlfrom) 
    {
        XmlElement result = xmlfrom.CreateElement(StringResources.LookupString(1782700059));
        // The owner kind is stored as its integer value. The inherited index and the label are not
        // part of the element.
        result.SetAttribute(StringResources.LookupString(1782700050), ((int)this.GetOwner()).ToString());
        result.InnerText = item.ToString();
        return result;
    }

    /// <summary>
    /// 判断操作是否相同
    /// </summary>
    /// <param name="obj">操作</param>
    /// <returns>如果相同返回true, 不相同返回fase</returns>
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        // An exact runtime type match is required before the cast, so the cast cannot fail, and a
        // null or foreign object returns false.
        if (GetType().Equals(obj.GetType()))
        {    
            IndexedOption sm = (IndexedOption)obj;
            // Both the inherited comparison and the second number must agree.
            return base.Equals(sm) && item == sm.item;
        }
        return false;
    }

    /// <summary>
    /// 是否为叶子节点
    /// </summary>
    /// <returns>总是返回false</returns>
    internal override bool IsLeaf()
    {
        // Every instance of this type reports itself as a non-leaf.
        return false;
    }

    /// <summary>
    /// 比较本类型对象与另外一个对象是否相同, 不相同返回不相同原因
    /// </summary>
    /// <param name="obj">另外一个对象</param>
    /// <returns>相同返回空字符串, 不相同返回不相同原因</returns>
    internal override string FormatValue(object obj)
    {
        // Unlike Equals, this ignores the inherited index, so two options of the same kind with
        // the same second number but different indexes give an empty string.
        if (obj is IndexedOption)
        {
            IndexedOption operation = (IndexedOption)obj;
            if (operation.owner == owner && operation.item == item)
            {
                return string.Empty;
            }
            // The same-type mismatch and the different-type case return different reason texts.
            return StringResources.LookupString(1782701041);
        }
        return StringResources.LookupString(1782701024);
    }

    /// <summary>
    /// 获取哈希编码
    /// </summary>
    /// <returns>哈希编码</returns>
    public override int GetHashCode()
    {
        // Objects equal under Equals share the second number, so XOR-ing it in keeps their hashes
        // equal as long as the base hashes are.
        return base.GetHashCode() ^ item.GetHashCode();
    }
}
