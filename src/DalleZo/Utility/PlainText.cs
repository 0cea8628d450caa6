/*
 * Declares a disposable debug text item with a title and text, each with a change event that
 * passes the changed item.
 */
using System;
using System.Windows.Forms;

namespace DalleZo.Utility
{
    /// <summary>
    /// DebugTextItemDelegate
    /// </summary>
    public delegate void DebugTextItemDelegate(IDebugTextItem source);

    /// <summary>
    /// IDebugTextItem
    /// </summary>
    public interface IDebugTextItem : IDisposable
    {
        string Title { get; }
        event DebugTextItemDelegate TitleChanged;

        string Text { get; }
        event DebugTextItemDelegate TextChanged;
    }
}
