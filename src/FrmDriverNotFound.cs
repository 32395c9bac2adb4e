/*
 * Yes/No prompt shown when the SX-Link driver is missing, asking whether to install it now. The
 * title, warning icon and message are placed at fixed coordinates. The buttons set DialogResult to
 * Yes or No, so the caller of ShowDialog learns the answer without any click handler. The icon
 * image is disposed when the form closes.
 */
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace EllaLix
{
    public class FrmDriverNotFound : Form
    {
        private Label lblTitle;
        private Label lblMessage;
        private PictureBox pictureWarning;
        private Button btnYes;
        private Button btnNo;

        public FrmDriverNotFound()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            // 设置窗体属性
            this.Text = "Driver Not Installed";
            // A height of 250 leaves room for the title at y 20, the 60-high message from y 70 and
            // the 35-high buttons at y 160.
            this.Size = new Size(500, 250);  // 调整窗口大小
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = Color.White;

            // 创建字体
            Font titleFont = new Font("Segoe UI", 14, FontStyle.Bold);
            Font messageFont = new Font("Segoe UI", 11, FontStyle.Regular);
            Font buttonFont = new Font("Segoe UI", 10, FontStyle.Regular);

            // 创建标题标签
            lblTitle = new Label();
            lblTitle.Text = "SX-Link Driver Not Found";
            lblTitle.AutoSize = false;
            lblTitle.Size = new Size(450, 40);
            lblTitle.Location = new Point(25, 20);
            lblTitle.Font = titleFont;
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;

            // 创建警告图标
            pictureWarning = new PictureBox();
            pictureWarning.Size = new Size(48, 48);
            pictureWarning.Location = new Point(25, 70);
            string warningImagePath = Path.Combine(Application.StartupPath, "images", "Warning.png");
            // Without the file the 48x48 box stays empty and keeps its default size mode; Zoom is
            // set only when an image is actually loaded.
            if (File.Exists(warningImagePath))
            {
                pictureWarning.Image = Image.FromFile(warningImagePath);
                pictureWarning.SizeMode = PictureBoxSizeMode.Zoom;
            }

            // 创建消息标签
            lblMessage = new Label();
            lblMessage.Text = "The required SX-Link driver is missing.\nWould you like to install it now?";
            lblMessage.AutoSize = false;
            lblMessage.Size = new Size(380, 60);
            // Starts at x 85 so the text clears the icon: 25 + 48 = 73, plus a 12-pixel gap.
            lblMessage.Location = new Point(85, 70);
            lblMessage.Font = messageFont;
            lblMessage.TextAlign = ContentAlignment.MiddleLeft;

            // 创建按钮
            btnYes = new Button();
            btnYes.Text = "YES";
            btnYes.Size = new Size(100, 35);
            btnYes.Location = new Point(265, 160);
            btnYes.Font = buttonFont;
            // A click stores Yes in the form's DialogResult, which ends ShowDialog and closes the
            // form.
            btnYes.DialogResult = DialogResult.Yes;

            btnNo = new Button();
            btnNo.Text = "NO";
            btnNo.Size = new Size(100, 35);
            // 375 = 265 + 100 + 10, so NO sits 10 pixels right of YES and ends at x 475.
            btnNo.Location = new Point(375, 160);
            btnNo.Font = buttonFont;
            btnNo.DialogResult = DialogResult.No;

            // 添加控件到窗体
            this.Controls.AddRange(new Control[] 
            {
                this.lblTitle,
                this.pictureWarning,
                this.lblMessage,
                this.btnYes,
                this.btnNo
            });
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base handler runs first. The icon is then disposed and cleared, which releases
            // the file handle held by Image.FromFile.
            base.OnFormClosing(e);
            if (this.pictureWarning.Image != null)
            {
                this.pictureWarning.Image.Dispose();
                this.pictureWarning.Image = null;
            }
        }
    }
} 
