/*
 * Delegate signatures for find, replace and end-of-search notifications with their argument types.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SymeRex.Dialogs
{
    public delegate void FindEvent(object sender, ELTAVELFindArgs e);
    public delegate void ReplaceEvent(object sender, ELTAVELReplaceArgs e);
    public delegate void EndFindandReplaceEvent(object sender, EventArgs e);
}
