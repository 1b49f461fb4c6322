using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace HeadLine.Updater
{
	public partial class FormDownloadFile
	{
		private IContainer components = null;

		private Label label1;

		private Label lbProgressValue;

		private Button btRefresh;

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new Label();
			this.lbProgressValue = new Label();
			this.btRefresh = new Button();
			this.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new Size(62, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Загружено";
			this.lbProgressValue.AutoSize = true;
			this.lbProgressValue.Location = new Point(80, 9);
			this.lbProgressValue.Name = "lbProgressValue";
			this.lbProgressValue.Size = new Size(30, 13);
			this.lbProgressValue.TabIndex = 1;
			this.lbProgressValue.Text = "0 мб";
			this.btRefresh.Enabled = false;
			this.btRefresh.Location = new Point(407, 4);
			this.btRefresh.Name = "btRefresh";
			this.btRefresh.Size = new Size(75, 23);
			this.btRefresh.TabIndex = 2;
			this.btRefresh.Text = "Повторить";
			this.btRefresh.UseVisualStyleBackColor = true;
			this.btRefresh.Click += new EventHandler(this.btRefresh_Click);
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(494, 37);
			this.Controls.Add(this.btRefresh);
			this.Controls.Add(this.lbProgressValue);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "FormDownloadFile";
			this.Text = "Загрузка обновления";
			this.FormClosing += new FormClosingEventHandler(this.FormDownloadFile_FormClosing);
			this.Load += new EventHandler(this.FormDownloadFile_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
