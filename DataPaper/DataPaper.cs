/*
 * A paging bar for a host's data view. The host sets RecordCount, which shows the total and
 * derives PageCount from PageSize. The user then clicks the first, previous, next and last icons,
 * types a page number and presses Enter, or picks a page size. Each such step moves PageIndex,
 * whose setter redraws the page box and swaps each icon between its enabled and disabled image,
 * and then raises EventPaging with the new index and size so the host can load that slice. The
 * control holds no rows itself, only these counters.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DataPaper.Properties;

namespace DataPaper
{
    public partial class DataPaper : UserControl
    {
        /// <summary>
        /// Signature of EventPaging: the 1-based page to show and the number of rows per page.
        /// </summary>
        public delegate void EventPagingHandler(int PageIndex, int PageSize);

        public DataPaper()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts at 1; the setter never lets it drop below 1.
        /// </summary>
        private int _pageIndex = 1; //当前页

        public int PageIndex
        {
            get { return _pageIndex; }
            // Writing CurrentPage.Text also runs CurrentPage_TextChanged, which can rewrite the
            // box to PageCount. The icons are chosen from PageCount, so set PageCount first.
            // Example: with PageCount 3, index 3 greys next and last, and index 2 enables all
            // four.
            set
            {
                if (value > 0) _pageIndex = value;
                else _pageIndex = 1;

                CurrentPage.Text = _pageIndex.ToString();
                if (PageIndex > 1)
                {
                    FirstPage.Image = Resources.shouyekeyong;
                    Pic_PrePage.Image = Resources.shangyiyeky;
                    if (PageIndex == PageCount)
                    {
                        Pic_NextPage.Image = Resources.xiayiyebky;
                        Pic_LastPage.Image = Resources.moyebky;
                    }
                    else
                    {
                        Pic_NextPage.Image = Resources.xiayiyeky;
                        Pic_LastPage.Image = Resources.moyeky;
                    }
                }
                else
                {
                    FirstPage.Image = Resources.shouyebukeyong;
                    Pic_PrePage.Image = Resources.shangyiyebky;
                    // On page 1, next and last are enabled only when there is more than one page.
                    Pic_NextPage.Image = PageCount > 1 ? Resources.xiayiyeky : Resources.xiayiyebky;
                    Pic_LastPage.Image = PageCount > 1 ? Resources.moyeky : Resources.moyebky;
                }
            }
        }

        private int _pageSize = 10; //每页条数

        public int PageSize
        {
            get { return _pageSize; }
            // Zero or a negative value falls back to 10. This does not recompute PageCount, so
            // callers that change the size must call CalculatePageCount themselves, as the combo
            // handler does.
            set
            {
                if (value > 0) _pageSize = value;
                else _pageSize = 10;
                PageSizeItems.SelectedText = _pageSize.ToString();
            }
        }

        private int _pageCount = 0; //总页数

        /// <summary>
        /// 总页数 
        /// </summary>
        public int PageCount
        {
            get { return _pageCount; }
            // Zero or negative values are stored as 0, which also means "no records".
            set
            {
                if (value > 0) _pageCount = value;
                else _pageCount = 0;
                PageCountNum.Text = _pageCount.ToString();
            }
        }

        private int _recordCount = 0; //总条数

        /// <summary>
        /// 总条数
        /// </summary>
        public int RecordCount
        {
            get { return _recordCount; }
            // Setting this also recomputes PageCount from the current PageSize.
            set
            {
                if (value > 0) _recordCount = value;
                else _recordCount = 0;
                RecordCountNum.Text = _recordCount.ToString();
                CalculatePageCount();
            }
        }

        /// <summary>
        /// Rounds up so a partial last page counts. For example, 95 records at 10 per page gives
        /// 9.5, which becomes 10 pages, and 0 records gives 0 pages.
        /// </summary>
        private void CalculatePageCount()
        {
            if (RecordCount > 0)
            {
                PageCount = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(RecordCount)/Convert.ToDouble(PageSize)));
            }
            else
            {
                PageCount = 0;
            }
        }

        /// <summary>
        /// 分页事件
        /// </summary>
        public event EventPagingHandler EventPaging;

        #region 每页条数 改变页数

        private void PageSizeItems_SelectedIndexChanged(object sender, EventArgs e) //每页条数
        {
            // The combo text must parse as an integer here. PageCount follows the new size, PageIndex
            // is kept unless it is past the new last page, and both values go to the host.
            PageSize = Convert.ToInt32(PageSizeItems.Text);
            CalculatePageCount();
            // If PageCount is 0, Min gives 0, and the setter turns that into 1.
            PageIndex = Math.Min(PageIndex, PageCount);
            EventPaging?.Invoke(PageIndex, PageSize);
        }

        #endregion

        #region 按页跳转

        private void FirstPage_Click(object sender, EventArgs e)
        {
            if (FirstPage.Image == Resources.shangyiyebky)
            {
            }
            else
            {
                // Does nothing when already on page 1, so no event fires.
                if (PageIndex > 1)
                {
                    PageIndex = 1;
                    Pic_NextPage.Image = Resources.xiayiyeky;
                    Pic_LastPage.Image = Resources.moyeky;
                    FirstPage.Image = Resources.shouyebukeyong;
                    Pic_PrePage.Image = Resources.shangyiyebky;
                    EventPaging?.Invoke(PageIndex, PageSize);
                }
            }
        }

        private void Pic_PrePage_Click(object sender, EventArgs e)
        {
            if (Pic_PrePage.Image == Resources.shangyiyebky)
            {
            }
            else
            {
                if (PageIndex > 1)
                {
                    Pic_NextPage.Image = Resources.xiayiyeky;
                    Pic_LastPage.Image = Resources.moyeky;
                    // The setter picks the icons again from the new index, and the lines around it
                    // set them too.
                    PageIndex -= 1;
                    if (PageIndex == 1)
                    {
                        FirstPage.Image = Resources.shouyebukeyong;
                        Pic_PrePage.Image = Resources.shangyiyebky;
                    }
                    EventPaging?.Invoke(PageIndex, PageSize);
                }
            }
        }

        #endregion

        #region 跳转

        private void CurrentPage_KeyDown(object sender, KeyEventArgs e)//跳转
        {
            // KeyPress admits only digits and backspace, and TextChanged replaces any text that
            // won't parse. So the text is a number in range by now.
            if (e.KeyCode == Keys.Enter && CurrentPage.Text != "")
            {
                if (Convert.ToInt32(CurrentPage.Text) > PageCount)
                {
                    PageIndex = PageCount;
                    CurrentPage.Text = PageCount.ToString();
                }
                else
                {
                    // Typing 0 reaches the setter, which turns it into page 1.
                    PageIndex = Convert.ToInt32(CurrentPage.Text);
                }
                // This fires on every Enter press with a number in the box, even when the page did not
                // change.
                EventPaging?.Invoke(PageIndex, PageSize);
            }
        }

        #endregion

        #region 数据按非规范输入

        private void CurrentPage_KeyPress(object sender, KeyPressEventArgs e)//数据按非规范输入
        {
            // Character code 8 is backspace; every other non-digit key is dropped.
            if ((!Char.IsDigit(e.KeyChar)) && (e.KeyChar != (char)8))
                e.Handled = true;
        }

        #endregion

        #region 数据按总页数输入

        /// <summary>
        /// The designer attaches this to the box's TextChanged event. It caps the typed number at
        /// PageCount, and text that is no number becomes PageCount too.
        /// </summary>
        private void CurrentPage_TextChanged(object sender, EventArgs e)//数据按总页数输入
        {
            if (CurrentPage.Text != null && CurrentPage.Text != "")
            {
                // A digit string too long for int fails TryParse and is replaced as well.
                if (!int.TryParse(CurrentPage.Text, out int page) || page > PageCount)
                {
                    CurrentPage.Text = PageCount.ToString();
                }
            }
        }

        #endregion

        #region 按单页跳转

        private void Pic_NextPage_Click(object sender, EventArgs e)
        {
            if (Pic_NextPage.Image == Resources.xiayiyebky)
            {
            }
            else
            {
                // Only moves while pages remain, so PageCount 0 or 1 never raises the event.
                if (PageIndex < PageCount)
                {
                    PageIndex += 1;
                    if (PageIndex == PageCount)
                    {
                        Pic_NextPage.Image = Resources.xiayiyebky;
                        Pic_LastPage.Image = Resources.moyebky;
                    }
                    EventPaging?.Invoke(PageIndex, PageSize);
                }
            }
        }

        #endregion

        #region 按末页跳转

        private void Pic_LastPage_Click(object sender, EventArgs e)
        {
            if (Pic_LastPage.Image == Resources.moyebky)
            {
            }
            else
            {
                // Unlike the setter's own choice, this block always enables first and previous
                // after the jump.
                if (PageIndex < PageCount)
                {
                    PageIndex = PageCount;
                    Pic_NextPage.Image = Resources.xiayiyebky;
                    Pic_LastPage.Image = Resources.moyebky;
                    Pic_PrePage.Image = Resources.shangyiyeky;
                    FirstPage.Image = Resources.shouyekeyong;
                    EventPaging?.Invoke(PageIndex, PageSize);
                }
            }
        }

        #endregion

        /// <summary>
        /// Puts "10" in the combo text on load, matching the default _pageSize.
        /// </summary>
        private void DataPaper_Load(object sender, EventArgs e)
        {
            PageSizeItems.SelectedText = "10";
        }
    }
}
