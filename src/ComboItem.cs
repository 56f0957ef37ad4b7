using System;
using System.Collections.Generic;

/// <summary>
/// 下拉框的元素, Value属性为键, Text为值
/// </summary>
class ComboItem
{
    /// <summary>
    /// 文本
    /// </summary>
    protected string displayText;

    /// <summary>
    /// 值
    /// </summary>
    protected string itemValue;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="text">文本值</param>
    /// <param name="val">ID值</param>
    internal ComboItem(string text, string val)
    {
        this.displayText = text;
        this.itemValue = val;
    }

    /// <summary>
    /// 获取或设置字段, 字段显示的文本
    /// </summary>
    public string Text
    {
        get
        {
            return displayText;
        }
        set
        {
            displayText = value;
        }
    }

    /// <summary>
    /// 获取或设置字段, 字段的值
    /// </summary>
    public string Value
    {
        get
        {
            return itemValue;
        }
        set
        {
            itemValue = value;
        }
    }

    /// <summary>
    /// 静态方法, 通过一个帮助键来查找一个它相关的结果.
    /// </summary>
    /// <param name="key">帮助键</param>
    /// <param name="table">元素列表</param>
    /// <returns>结果</returns>
    internal static string FindTextByValue(int key, List<ComboItem> table)
    {
        // Each stored value is parsed as an int, so a non-numeric value throws FormatException
        // before a later match is reached.
        for (int i = 0; i < table.Count; i++)
        {
            if (key == int.Parse(table[i].Value))
            {
                return table[i].displayText;
            }
        }
        // When no item has the key the call throws instead of returning null.
        throw new ArgumentOutOfRangeException("无匹配值" + key);
    }
}
