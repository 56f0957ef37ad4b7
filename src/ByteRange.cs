/*
 * Represents an inclusive byte span of a resource, from Start through End, together with a block
 * number. It provides validation, length, ordering by start offset and copying. The fields are
 * protected so a subclass can read them while tracking its own progress through the span. The copy
 * constructor and Clone both produce a new instance carrying the same three values.
 */
using System;
using System.Text;

/// <summary>
/// 数据块对象。
/// </summary>
internal class ByteRange : IComparable
{
    /// <summary>
    /// -1 is the unset marker that IsValid rejects; both constructors overwrite all three fields.
    /// </summary>
    protected int Start = -1;
    protected int End = -1;
    protected int Index = -1;

    /// <summary>
    /// 根据数据段的起始和终止构造一个数据段对象。（包括终止位置）
    /// </summary>
    /// <param name="from">数据段在资源中的起始位置。</param>
    /// <param name="to">数据段在资源中的终止位置。（包括终止位置）</param>
    /// <param name="index">数据块序号。</param>
    internal ByteRange(int from, int to, int index)
    {
        // Equal values are accepted and give a one-byte block; only a reversed pair is rejected.
        if (to < from)
        {
            throw new ArgumentException("终止点=" + to + "，该值必须大于等于起始点=" + from + "。");
        }
        this.Start = from;
        this.End = to;
        this.Index = index;
    }

    /// <summary>
    /// 拷贝构造函数。
    /// </summary>
    internal ByteRange(ByteRange other)
    {
        this.Start = other.Start;
        this.End = other.End;
        this.Index = other.Index;
    }

    /// <summary>
    /// 数据段在下载文件中的起始位置（等于度量下载文件中指针）。
    /// </summary>
    /// <returns>数据块的起始位置。</returns>
    internal int GetStart() { return this.Start; }

    internal int GetEnd() { return this.End; }

    /// <summary>
    /// 设置数据块的终止位置。
    /// </summary>
    /// <param name="to"></param>
    internal void SetEnd(int to)
    {
        // No check against Start is made here, so a reversed range set this way is caught only
        // later by IsValid.
        this.End = to;
    }

    /// <summary>
    /// 获取数据块的大小（包含终点处的数据）。
    /// </summary>
    /// <returns>数据块的大小。</returns>
    internal int GetLength()
    {
        // Both ends are inclusive, so Start 100 and End 199 give 100 bytes, and Start equal to End
        // gives 1.
        return (End - Start + 1);
    }

    /// <summary>
    /// 检查数据块起点和终点的是否有效。
    /// </summary>
    /// <returns>成立，则有效，否则无效。</returns>
    internal bool IsValid()
    {
        // Any negative field, including a leftover -1, makes the range invalid.
        if (this.Start < 0 || this.End < 0 || this.Index < 0)
        {
            return false;
        }
        // 当开始下载的时候，允许起始工=终止位置。
        if (this.End < this.Start)
        {
            return false;
        }
        return true;
    }

    internal int GetIndex()
    {
        return this.Index;
    }

    public override string ToString()
    {
        System.Text.StringBuilder sb = new StringBuilder(10);
        sb.Append("<think:").Append(this.Index).Append(", start").Append(this.Start).Append(",end").Append(this.End);
        return sb.ToString();
    }

    #region IComparable 成员
    /// <summary>
    /// Orders blocks by start offset only, ignoring End and Index; the cast throws if o is some
    /// other type.
    /// </summary>
    public int CompareTo(object o)
    {
        ByteRange ro = (ByteRange)o;
        return this.Start - ro.Start;
    }

    #endregion

    /// <summary>
    /// Goes through the validating constructor, so cloning a range whose End was set below Start
    /// throws, unlike the copy constructor.
    /// </summary>
    public object Clone()
    {
        ByteRange ro = new ByteRange(this.Start, this.End, this.Index);
        return ro;
    }
}
