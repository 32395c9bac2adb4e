/*
 * Prompt asking the user to connect the SX-Link dongle before installing the driver. A title,
 * instructions, a device picture and a ready message are placed at fixed coordinates. The choice
 * comes back only through DialogResult: INSTALL gives OK and CANCEL gives Cancel, so a caller
 * using ShowDialog reads the result without any click handler here. The loaded picture is released
 * when the form closes.
 */
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace EllaLix
{
    public class FrmDriverInstallation : Form
    {
        private Label lblTitle;
        private Label lblMessage;
        private Label lblReadyMessage;
        private PictureBox pictureDevice;
        private Button btnInstall;
        private Button btnCancel;

        public FrmDriverInstallation()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            // 设置窗体属性
            this.Text = "Driver Installation";
            this.Size = new Size(600, 400);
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
            lblTitle.Text = "Connect the SX-Link Dongle";
            lblTitle.AutoSize = false;
            lblTitle.Size = new Size(550, 40);
            lblTitle.Location = new Point(25, 20);
            lblTitle.Font = titleFont;
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;

            // 创建提示消息标签
            lblMessage = new Label();
            lblMessage.Text = "Before proceeding with the driver installation,\nplease connect SX-Link dongle to your computer as shown below:";
            lblMessage.AutoSize = false;
            lblMessage.Size = new Size(550, 50);
            lblMessage.Location = new Point(25, 70);
            lblMessage.Font = messageFont;
            lblMessage.TextAlign = ContentAlignment.MiddleLeft;

            // 创建设备图片控件
            pictureDevice = new PictureBox();
            pictureDevice.Size = new Size(300, 120);
            // Centred on the outer form width: (600 - 300) / 2 = 150.
            pictureDevice.Location = new Point(150, 130);
            pictureDevice.SizeMode = PictureBoxSizeMode.Zoom;
            
            // 加载设备连接图片
            string deviceImagePath = Path.Combine(Application.StartupPath, "images", "connect_device.gif");
            // A missing file leaves the picture empty instead of throwing. When the file is
            // present, Image.FromFile holds it open until the Dispose in OnFormClosing.
            if (File.Exists(deviceImagePath))
            {
                pictureDevice.Image = Image.FromFile(deviceImagePath);
            }

            // 创建准备就绪消息标签
            lblReadyMessage = new Label();
            lblReadyMessage.Text = "Once ready, click \"Install\" to continue.";
            lblReadyMessage.AutoSize = false;
            lblReadyMessage.Size = new Size(550, 30);
            lblReadyMessage.Location = new Point(25, 270);
            lblReadyMessage.Font = messageFont;
            lblReadyMessage.TextAlign = ContentAlignment.MiddleLeft;

            // 创建按钮
            btnInstall = new Button();
            btnInstall.Text = "INSTALL";
            btnInstall.Size = new Size(100, 35);
            btnInstall.Location = new Point(350, 320);
            btnInstall.Font = buttonFont;
            // With DialogResult set, a click assigns that value to the form, which ends ShowDialog
            // and closes the form.
            btnInstall.DialogResult = DialogResult.OK;

            btnCancel = new Button();
            btnCancel.Text = "CANCEL";
            btnCancel.Size = new Size(100, 35);
            // Placed 10 pixels right of INSTALL (350 + 100 + 10 = 460), so it ends at x 560 of the
            // 600-wide form.
            btnCancel.Location = new Point(460, 320);
            btnCancel.Font = buttonFont;
            btnCancel.DialogResult = DialogResult.Cancel;

            // 添加控件到窗体
            this.Controls.AddRange(new Control[] 
            {
                this.lblTitle,
                this.lblMessage,
                this.pictureDevice,
                this.lblReadyMessage,
                this.btnInstall,
                this.btnCancel
            });
        }

        /// <summary>
        /// The base handler runs first, then the picture is disposed and the reference cleared.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (this.pictureDevice.Image != null)
            {
                this.pictureDevice.Image.Dispose();
                this.pictureDevice.Image = null;
            }
        }
    }
} 
