/*
 * Context menu contract for dictionary views. It exposes font size, copy and select-all items, a
 * font size with a change event, and a cancellable Opening event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CALRIRIX.Business.Dictionary.Interfaces
{
    public interface IDictionaryMenu : IDisposable
    {
        event CancelEventHandler Opening;

        ToolStripMenuItem MenuFontSize { get; }
        ToolStripMenuItem MenuCopy { get; }
        ToolStripMenuItem MenuSelectAll { get; }
        float FontSize { get; set; }
        event EventHandler FontSizeChanged;
        event EventHandler SelectAll;
        event EventHandler Copy;
    }
}
