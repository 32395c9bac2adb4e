/*
 * Fixed-size tip dialog with a picture from images/connect_device.gif under the start-up folder, a
 * message saying driver pre-install is done and asking the user to plug in SXlink and reopen the
 * program, and an OK button that closes it. Controls sit at absolute coordinates rather than
 * docking.
 */
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace EllaLix
{
    public class FrmDriverInstallTip : Form
    {
        private PictureBox pictureBox;
        private Label lblMessage;
        private Button btnOK;

        public FrmDriverInstallTip()
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            this.Text = "驱动安装提示";
            this.Size = new Size(500, 400);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // 图片控件
            pictureBox = new PictureBox();
            pictureBox.Size = new Size(400, 200);
            pictureBox.Location = new Point(50, 20);
            pictureBox.SizeMode = PictureBoxSizeMode.Zoom;

            // 设置提示图片
            string imagePath = Path.Combine(Application.StartupPath, "images", "connect_device.gif");
            // A missing file leaves the picture box empty instead of throwing. Image.FromFile
            // keeps the file open until the image is disposed, which OnFormClosing does.
            if (File.Exists(imagePath))
            {
                pictureBox.Image = Image.FromFile(imagePath);
            }

            // 提示消息
            lblMessage = new Label();
            lblMessage.AutoSize = false;
            lblMessage.Size = new Size(400, 80);
            lblMessage.Location = new Point(50, 240);
            lblMessage.Text = "驱动预安装完成。\n\n重要提示：\n1. 请将SXlink连接到电脑\n2. 然后重新打开EllaLix软件";
            lblMessage.TextAlign = ContentAlignment.MiddleCenter;

            // 确定按钮
            btnOK = new Button();
            btnOK.Text = "确定";
            btnOK.Size = new Size(80, 30);
            btnOK.Location = new Point(210, 320);
            btnOK.Click += (s, e) => Close();

            this.Controls.Add(pictureBox);
            this.Controls.Add(lblMessage);
            this.Controls.Add(btnOK);
        }

        /// <summary>
        /// Calls the base first so FormClosing is raised. It then frees the picture and clears the
        /// reference so the box does not paint a disposed image.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (this.pictureBox.Image != null)
            {
                this.pictureBox.Image.Dispose();
                this.pictureBox.Image = null;
            }
        }
    }
} 
