using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class DataPaperTests
    {
        [Fact]
        public void PageRules()
        {
            var paper = new DataPaper.DataPaper { PageSize = 10, RecordCount = 95 };
            Assert.Equal(10, paper.PageCount);
            paper.PageIndex = 0;
            Assert.Equal(1, paper.PageIndex);

            int asked = 0;
            paper.EventPaging += (index, size) => asked = index;
            var box = (TextBox)typeof(DataPaper.DataPaper).GetField("CurrentPage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(paper);
            box.Text = "12";
            typeof(DataPaper.DataPaper).GetMethod("CurrentPage_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(paper, new object[] { box, new KeyEventArgs(Keys.Enter) });
            Assert.Equal(10, paper.PageIndex);
            Assert.Equal(10, asked);
        }
    }
}
