/*
 * Event data holding the page number picked on the contents page; it is fixed at construction.
 */
using System;

namespace Zenbedex.Silverlight.MyPageViewer
{
    // もくじページの処理でページが選ばれた際発生させるイベント
    public class PageSelectedEventArgs : EventArgs
    {
        private int _pageNo = 0;

        public PageSelectedEventArgs(int pageNo)
        {
            this._pageNo = pageNo;
        }

        public int PageNo { get { return this._pageNo; } }
    }
}
