using System.ComponentModel;
using System.Drawing;
using System.Resources;

namespace DataPaper
{
    partial class DataPaper
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds container-backed components, so the
            // null check is required.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base class is disposed last, after the owned components are released.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.label7 = new System.Windows.Forms.Label();
            this.RecordCountNum = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.PageCountNum = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.Pic_LastPage = new System.Windows.Forms.PictureBox();
            this.label3 = new System.Windows.Forms.Label();
            this.CurrentPage = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.Pic_NextPage = new System.Windows.Forms.PictureBox();
            this.Pic_PrePage = new System.Windows.Forms.PictureBox();
            this.FirstPage = new System.Windows.Forms.PictureBox();
            this.PageSizeItems = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.Pic_LastPage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Pic_NextPage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Pic_PrePage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.FirstPage)).BeginInit();
            this.SuspendLayout();
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(548, 11);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(17, 12);
            this.label7.TabIndex = 29;
            this.label7.Text = "条";
            // 
            // RecordCountNum
            // 
            this.RecordCountNum.AutoSize = true;
            this.RecordCountNum.Location = new System.Drawing.Point(506, 11);
            this.RecordCountNum.Name = "RecordCountNum";
            this.RecordCountNum.Size = new System.Drawing.Size(23, 12);
            this.RecordCountNum.TabIndex = 28;
            this.RecordCountNum.Text = "100";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(471, 11);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(29, 12);
            this.label6.TabIndex = 27;
            this.label6.Text = "总计";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(447, 11);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(17, 12);
            this.label5.TabIndex = 26;
            this.label5.Text = "页";
            // 
            // PageCountNum
            // 
            this.PageCountNum.AutoSize = true;
            this.PageCountNum.Location = new System.Drawing.Point(414, 11);
            this.PageCountNum.Name = "PageCountNum";
            this.PageCountNum.Size = new System.Drawing.Size(17, 12);
            this.PageCountNum.TabIndex = 25;
            this.PageCountNum.Text = "10";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(390, 11);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(17, 12);
            this.label4.TabIndex = 24;
            this.label4.Text = "共";
            // 
            // Pic_LastPage
            // 
            this.Pic_LastPage.BackColor = System.Drawing.Color.Transparent;
            this.Pic_LastPage.Image = global::DataPaper.Properties.Resources.moyeky;
            this.Pic_LastPage.Location = new System.Drawing.Point(344, 7);
            this.Pic_LastPage.Name = "Pic_LastPage";
            this.Pic_LastPage.Size = new System.Drawing.Size(20, 20);
            this.Pic_LastPage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Pic_LastPage.TabIndex = 23;
            this.Pic_LastPage.TabStop = false;
            this.Pic_LastPage.Click += new System.EventHandler(this.Pic_LastPage_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(274, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(17, 12);
            this.label3.TabIndex = 22;
            this.label3.Text = "页";
            // 
            // CurrentPage
            // 
            this.CurrentPage.Location = new System.Drawing.Point(235, 7);
            this.CurrentPage.Name = "CurrentPage";
            this.CurrentPage.Size = new System.Drawing.Size(32, 21);
            this.CurrentPage.TabIndex = 21;
            this.CurrentPage.TextChanged += new System.EventHandler(this.CurrentPage_TextChanged);
            this.CurrentPage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CurrentPage_KeyDown);
            this.CurrentPage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CurrentPage_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(212, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(17, 12);
            this.label2.TabIndex = 20;
            this.label2.Text = "第";
            // 
            // Pic_NextPage
            // 
            this.Pic_NextPage.BackColor = System.Drawing.Color.Transparent;
            this.Pic_NextPage.Image = global::DataPaper.Properties.Resources.xiayiyeky;
            this.Pic_NextPage.Location = new System.Drawing.Point(308, 7);
            this.Pic_NextPage.Name = "Pic_NextPage";
            this.Pic_NextPage.Size = new System.Drawing.Size(20, 20);
            this.Pic_NextPage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Pic_NextPage.TabIndex = 19;
            this.Pic_NextPage.TabStop = false;
            this.Pic_NextPage.Click += new System.EventHandler(this.Pic_NextPage_Click);
            // 
            // Pic_PrePage
            // 
            this.Pic_PrePage.BackColor = System.Drawing.Color.Transparent;
            this.Pic_PrePage.Image = global::DataPaper.Properties.Resources.shangyiyeky;
            this.Pic_PrePage.Location = new System.Drawing.Point(175, 7);
            this.Pic_PrePage.Name = "Pic_PrePage";
            this.Pic_PrePage.Size = new System.Drawing.Size(20, 20);
            this.Pic_PrePage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Pic_PrePage.TabIndex = 18;
            this.Pic_PrePage.TabStop = false;
            this.Pic_PrePage.Click += new System.EventHandler(this.Pic_PrePage_Click);
            // 
            // FirstPage
            // 
            this.FirstPage.BackColor = System.Drawing.Color.Transparent;
            this.FirstPage.Image = global::DataPaper.Properties.Resources.shouyebukeyong;
            this.FirstPage.Location = new System.Drawing.Point(139, 7);
            this.FirstPage.Name = "FirstPage";
            this.FirstPage.Size = new System.Drawing.Size(20, 20);
            this.FirstPage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.FirstPage.TabIndex = 17;
            this.FirstPage.TabStop = false;
            this.FirstPage.Click += new System.EventHandler(this.FirstPage_Click);
            // 
            // PageSizeItems
            // 
            this.PageSizeItems.FormattingEnabled = true;
            this.PageSizeItems.Items.AddRange(new object[] {
            "5",
            "10",
            "15",
            "20",
            "30",
            "50"});
            this.PageSizeItems.Location = new System.Drawing.Point(75, 7);
            this.PageSizeItems.Name = "PageSizeItems";
            this.PageSizeItems.Size = new System.Drawing.Size(49, 20);
            this.PageSizeItems.TabIndex = 16;
            this.PageSizeItems.SelectedIndexChanged += new System.EventHandler(this.PageSizeItems_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 15;
            this.label1.Text = "每页条数：";
            // 
            // DataPaper
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label7);
            this.Controls.Add(this.RecordCountNum);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.PageCountNum);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.Pic_LastPage);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.CurrentPage);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Pic_NextPage);
            this.Controls.Add(this.Pic_PrePage);
            this.Controls.Add(this.FirstPage);
            this.Controls.Add(this.PageSizeItems);
            this.Controls.Add(this.label1);
            this.Name = "UserControl1";
            this.Size = new System.Drawing.Size(630, 35);
            this.Load += new System.EventHandler(this.DataPaper_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Pic_LastPage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Pic_NextPage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Pic_PrePage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.FirstPage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// DataPaper.cs uses these fields by name. The starting images set above stay in place
        /// until PageIndex is first assigned.
        /// </summary>
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label RecordCountNum;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label PageCountNum;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox Pic_LastPage;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox CurrentPage;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox Pic_NextPage;
        private System.Windows.Forms.PictureBox Pic_PrePage;
        private System.Windows.Forms.PictureBox FirstPage;
        private System.Windows.Forms.ComboBox PageSizeItems;
        private System.Windows.Forms.Label label1;
    }
}
