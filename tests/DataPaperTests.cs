/*
 * Drives the paging control through its page box and page-size list as a user would, reaching the
 * private fields and the protected key handlers by reflection. It checks page clamping, key
 * filtering and the index passed to EventPaging.
 */
using System;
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
            var paper = new DataPaper.DataPaper { RecordCount = 95 };
            // 95 records in 10 pages means 10 records a page, with the last page holding 5.
            Assert.Equal(10, paper.PageCount);
            paper.PageIndex = 0;
            // Page indexes below 1 are raised to 1.
            Assert.Equal(1, paper.PageIndex);

            int asked = 0;
            paper.EventPaging += (index, size) => asked = index;
            Func<string, object> field = name => typeof(DataPaper.DataPaper).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(paper);
            var box = (TextBox)field("CurrentPage");
            Action<string, EventArgs> raise = (name, e) => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { e });
            var letter = new KeyPressEventArgs('a');
            var digit = new KeyPressEventArgs('7');
            raise("OnKeyPress", letter);
            raise("OnKeyPress", digit);
            Assert.True(letter.Handled);
            Assert.False(digit.Handled);
            box.Text = "7";
            raise("OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal(7, asked);
            box.Text = "12";
            // Text past the page count is clamped to it as soon as it is set, before any Enter.
            Assert.Equal("10", box.Text);
            raise("OnKeyDown", new KeyEventArgs(Keys.Enter));
            Assert.Equal(10, paper.PageIndex);
            Assert.Equal(10, asked);
            box.Text = "ab";
            Assert.Equal("10", box.Text);
            box.Text = "";
            // An empty box on Enter must not throw; Invoke would surface any exception as
            // TargetInvocationException.
            raise("OnKeyDown", new KeyEventArgs(Keys.Enter));

            // 95 records at 50 a page: page 10 of 10 becomes page 2 of 2
            ((ComboBox)field("PageSizeItems")).SelectedItem = "50";
            Assert.Equal(2, paper.PageCount);
            Assert.Equal(2, asked);
        }
    }
}
