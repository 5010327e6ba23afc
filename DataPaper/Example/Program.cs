/*
 * Shows a window holding one DataPaper control docked at the top with 95 records, and prints each
 * page index and page size that the control's EventPaging event reports.
 */
using System;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// 示例：窗体中放一个分页控件(每页10条，共95条)，翻页时输出请求的页码
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var paper = new DataPaper.DataPaper { Dock = DockStyle.Top, RecordCount = 95 };
            paper.EventPaging += (pageIndex, pageSize) => Console.WriteLine("第" + pageIndex + "页，每页" + pageSize + "条");
            var form = new Form { Text = "DataPaper", Width = 640, Height = 120 };
            form.Controls.Add(paper);
            Application.Run(form);
        }
    }
}
