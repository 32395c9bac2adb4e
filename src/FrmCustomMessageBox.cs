/*
 * Dark dialog that shows a message and acts on the UpdateProcess and FrmImageCrop handed to it.
 * Finish closes the UART link and the parent form, then closes itself with OK. Continue starts
 * SendBBBCommand on a pool thread, hides the parent's progress bar, closes, and disables the
 * parent's upload button for 3 seconds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace EllaLix
{
    public class FrmCustomMessageBox : Form
    {
        private Label messageLabel;
        private Button confirmButton;
        private Button continueUploadButton;
        private UpdateProcess updateProcess;
        private FrmImageCrop parentForm;
        private FlowLayoutPanel buttonPanel;

        public FrmCustomMessageBox(string message, UpdateProcess updateProcess, FrmImageCrop parentForm)
        {
            this.updateProcess = updateProcess;
            this.parentForm = parentForm;
            InitializeComponent(message);
        }

        /// <summary>
        /// The label docks Fill and is added before the panel that docks Bottom. WinForms docks in
        /// reverse z-order, so the panel takes the bottom strip first and the label fills what is
        /// left.
        /// </summary>
        private void InitializeComponent(string message)
        {
            // 窗口设置
            this.Text = "Message";
            this.Size = new Size(400, 250);
            this.FormBorderStyle = FormBorderStyle.None;  // 移除默认边框
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(25, 25, 25);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            // 消息标签
            this.messageLabel = new Label
            {
                Text = message,
                ForeColor = Color.White,
                Font = new Font("Arial", 12, FontStyle.Regular),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            this.Controls.Add(this.messageLabel);

            // 按钮面板
            this.buttonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.LeftToRight,
                Padding = new Padding(10),
                AutoSize = true
            };
            this.Controls.Add(this.buttonPanel);

            // 确认按钮
            this.confirmButton = new Button
            {
                Text = "Finish",
                Font = new Font("Arial", 10, FontStyle.Bold),
                Width = 100,
                Height = 40,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(72, 201, 176),
                ForeColor = Color.White,
            };
            this.confirmButton.FlatAppearance.BorderSize = 0;
            this.confirmButton.MouseEnter += (s, e) => confirmButton.BackColor = Color.FromArgb(46, 204, 113);
            this.confirmButton.MouseLeave += (s, e) => confirmButton.BackColor = Color.FromArgb(72, 201, 176);
            this.confirmButton.Click += new System.EventHandler(this.ConfirmButton_Click);
            this.buttonPanel.Controls.Add(this.confirmButton);

            // 继续升级按钮
            this.continueUploadButton = new Button
            {
                Text = "Continue",
                Font = new Font("Arial", 10, FontStyle.Bold),
                Width = 100,
                Height = 40,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(241, 196, 15),
                ForeColor = Color.White,
                Margin = new Padding(150, 0, 0, 0)
            };
            this.continueUploadButton.FlatAppearance.BorderSize = 0;
            this.continueUploadButton.MouseEnter += (s, e) => continueUploadButton.BackColor = Color.FromArgb(243, 156, 18);
            this.continueUploadButton.MouseLeave += (s, e) => continueUploadButton.BackColor = Color.FromArgb(241, 196, 15);
            this.continueUploadButton.Click += new System.EventHandler(this.ContinueUploadButton_Click);
            this.buttonPanel.Controls.Add(this.continueUploadButton);
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            if (updateProcess != null)
            {
                updateProcess.Close_Uart();
            }
            if (parentForm != null)
            {
                this.parentForm.Close();
            }
            this.DialogResult = DialogResult.OK;  // 设置返回结果为OK
            Close();  // 关闭窗口
        }

        /// <summary>
        /// Both updateProcess and parentForm are dereferenced without a null check, so both must be
        /// set. The command is not awaited, so the dialog closes while it may still be running.
        /// </summary>
        private void ContinueUploadButton_Click(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                updateProcess.SendBBBCommand();
            });
            parentForm.HideProgressBar();
            Close();  // 关闭窗口
            parentForm.DisableUploadButtonForSeconds(3);
        }
    }
}
