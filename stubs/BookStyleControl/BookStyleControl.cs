// Replacement for the maker's page-turning book control (assembly BookStyleControl), written from
// its callers in ZoomPage only. Sheet 0 shows page 0 alone on the right; sheet k shows pages 2k-1
// (left) and 2k (right); the last sheet is PageCount/2. The current sheet's pages are its children,
// and OnPageTurned is raised on every change. PressCorner and PointerOverCorner stand in for the
// user's pointer on a bottom corner.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Zenbedex.Silverlight.UI
{
    public delegate void PageTurnedEventHandler(int leftPageIndex, int rightPageIndex);

    public delegate void PageCornerTurnedEventHandler(bool isOver);

    public class BookStyleControl : UserControl
    {
        private readonly List<UIElement> pages = new List<UIElement>();
        private readonly Grid sheet = new Grid();
        private int currentSheetIndex;

        public BookStyleControl()
        {
            this.Content = this.sheet;
        }

        public event PageTurnedEventHandler OnPageTurned;

        public event PageCornerTurnedEventHandler OnPageCornerTurned;

        public int PageCount
        {
            get { return this.pages.Count; }
        }

        public int CurrentSheetIndex
        {
            get { return this.currentSheetIndex; }
            set { this.ShowSheet(value); }
        }

        public void SetPage(UIElement page)
        {
            this.pages.Add(page);
        }

        /// <summary>All pages are set: show the first sheet.</summary>
        public void SetData()
        {
            this.ShowSheet(0);
        }

        public UIElement GetPage(int index)
        {
            return index >= 0 && index < this.pages.Count ? this.pages[index] : null;
        }

        public void AnimateToNextPage(int duration)
        {
            if (this.currentSheetIndex < this.PageCount / 2)
            {
                this.ShowSheet(this.currentSheetIndex + 1);
            }
        }

        public void AnimateToPreviousPage(int duration)
        {
            if (this.currentSheetIndex > 0)
            {
                this.ShowSheet(this.currentSheetIndex - 1);
            }
        }

        /// <summary>The user presses a bottom corner: the right one turns forward, the left one back.</summary>
        public void PressCorner(bool right)
        {
            if (!this.IsEnabled)
            {
                return;
            }
            if (right)
            {
                this.AnimateToNextPage(300);
            }
            else
            {
                this.AnimateToPreviousPage(300);
            }
        }

        /// <summary>The pointer comes over (true) or leaves (false) a bottom corner.</summary>
        public void PointerOverCorner(bool isOver)
        {
            if (this.OnPageCornerTurned != null)
            {
                this.OnPageCornerTurned(isOver);
            }
        }

        public override string ToString()
        {
            return string.Format("sheet {0} of {1}", this.currentSheetIndex, this.PageCount / 2);
        }

        private void ShowSheet(int index)
        {
            this.currentSheetIndex = Math.Max(0, Math.Min(index, this.PageCount / 2));
            int left = this.currentSheetIndex * 2 - 1;
            int right = this.currentSheetIndex * 2 < this.PageCount ? this.currentSheetIndex * 2 : -1;
            this.sheet.Children.Clear();
            if (left >= 0)
            {
                this.sheet.Children.Add(this.pages[left]);
            }
            if (right >= 0)
            {
                this.sheet.Children.Add(this.pages[right]);
            }
            if (this.OnPageTurned != null)
            {
                this.OnPageTurned(left, right);
            }
        }
    }
}
