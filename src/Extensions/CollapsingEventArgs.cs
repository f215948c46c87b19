/*
 * Event data telling subscribers whether a tree root is now collapsed or expanded.
 */
using System;

namespace RealOptionsTool.Extensions
{
    class CollapsingEventArgs : EventArgs
    {
        public CollapsingEventArgs(bool collapsed)
        {
            Collapsed = collapsed;
        }
        public bool Collapsed { get; set; }
    }
}
