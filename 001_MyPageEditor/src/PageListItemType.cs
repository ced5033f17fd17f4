namespace MyPageEditor
{
    /// <summary>
    /// ページの種類。XPS から MOKUJI まではビューアの ZoomPage.PageListItemType と同じ値。
    /// 読み込んだブックで PageType が無い行は -1（UNKNOWN）になる。
    /// </summary>
    public enum PageListItemType { UNKNOWN = -1, XPS = 1, IMAGE = 2, MOVIE = 3, MOKUJI = 4, BOOK = 5 };

    /// <summary>
    /// 全体表示時の横位置。ビューアは 0 を綴じ側（奇数ページは左、偶数ページは右）、1 を中央、2 を外側に置く。
    /// </summary>
    public enum PageHorizontalAlignment { Inside = 0, Center = 1, Outside = 2 };
}
