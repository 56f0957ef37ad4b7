using System.Collections;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// One control embedded in a list view cell.
/// </summary>
internal sealed class RowEntry
{
    internal Control Cell;
    internal int Column;
    internal int Row;
    internal ListViewItem Item;

    internal RowEntry(Control cell, int column, int row, ListViewItem item)
    {
        Cell = cell;
        Column = column;
        Row = row;
        Item = item;
    }
}

/// <summary>
/// A details list view whose cells can hold controls: each sits over its cell and follows it
/// when columns, rows or the view change.
/// </summary>
internal class ListBaseControl : ListView
{
    protected ArrayList thelist = new ArrayList();

    internal ListBaseControl()
    {
        View = View.Details;
        FullRowSelect = true;
    }

    /// <summary>
    /// Embeds control in the cell at column and row.
    /// </summary>
    internal void SetItem(Control control, int column, int row)
    {
        RemoveEmbeddedControl(GetItem(column, row));
        thelist.Add(new RowEntry(control, column, row, Items[row]));
        Controls.Add(control);
        PlaceControls();
    }

    /// <summary>
    /// The control in the cell at column and row, or null.
    /// </summary>
    internal Control GetItem(int column, int row)
    {
        foreach (RowEntry entry in thelist)
        {
            if (entry.Column == column && entry.Row == row)
                return entry.Cell;
        }
        return null;
    }

    /// <summary>
    /// The row of an embedded control, or -1.
    /// </summary>
    internal int GetRow(Control control)
    {
        foreach (RowEntry entry in thelist)
        {
            if (entry.Cell == control)
                return entry.Row;
        }
        return -1;
    }

    internal void RemoveEmbeddedControl(Control control)
    {
        for (int i = thelist.Count - 1; i >= 0; i--)
        {
            if (((RowEntry)thelist[i]).Cell == control)
            {
                thelist.RemoveAt(i);
                Controls.Remove(control);
            }
        }
    }

    /// <summary>
    /// Puts each control over its cell; controls of rows scrolled out of sight are hidden.
    /// </summary>
    protected void PlaceControls()
    {
        foreach (RowEntry entry in thelist)
        {
            if (entry.Row >= Items.Count || entry.Column >= Columns.Count)
            {
                entry.Cell.Visible = false;
                continue;
            }
            Rectangle bounds = Items[entry.Row].Bounds;
            int left = bounds.Left;
            for (int i = 0; i < entry.Column; i++)
                left += Columns[i].Width;
            entry.Cell.Bounds = new Rectangle(left, bounds.Top, Columns[entry.Column].Width, bounds.Height);
            entry.Cell.Visible = bounds.Bottom > 0 && bounds.Top < ClientSize.Height;
        }
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
        base.OnLayout(levent);
        PlaceControls();
    }

    protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
    {
        base.OnColumnWidthChanged(e);
        PlaceControls();
    }
}

/// <summary>
/// The text box of the editors' entry fields.
/// </summary>
internal class EntryTextBox : TextBox
{
}

/// <summary>
/// A tag on a line's panel for one of its items (question, note, translation, link): it shows
/// the item's name, its description as a tooltip, and can be locked against editing.
/// </summary>
internal sealed class EntryControl : Label
{
    private readonly SerializedItem item;

    internal EntryControl(SerializedItem item)
    {
        this.item = item;
        Text = item.TypeName();
        Name = "cz_" + Text;
        AutoSize = true;
        BorderStyle = BorderStyle.FixedSingle;
    }

    internal SerializedItem GetItem()
    {
        return item;
    }

    /// <summary>
    /// A locked tag is shown dimmed and does not react.
    /// </summary>
    internal void SetLocked(bool locked)
    {
        Enabled = !locked;
    }

    internal string GetToolTip()
    {
        return item.Description();
    }
}
