using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EllaLix
{
    /// <summary>
    /// Main window: firmware update, wallpaper upload, the FAQ and the support link. The device
    /// exchange runs on the UI thread; TimeDelay.Delay pumps messages, so the search windows keep
    /// animating and the timers keep ticking meanwhile.
    /// </summary>
    public class FrmMain : Form
    {
        private UpdateProcess updateProcess = new UpdateProcess();
        private List<Button> buttons = new List<Button>();
        private Panel devicePanel;
        private PictureBox pictureProduct;
        private Label lblModel;
        private Label lblVersion;
        // Indexed by firmware type - 1: type 1 is the MCU file, type 2 the SPI FLASH file.
        private Panel[] firmwarePanels = new Panel[2];
        private Label[] firmwareLabels = new Label[2];
        private ProgressBar progressUpdate;
        private Timer tmrProgress;

        public FrmMain()
        {
            // FirmwareFile, Device.Get_Device_Info and URL build their INI paths from root_dir.
            Device.root_dir = Application.StartupPath;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            // 设置窗体属性
            this.Text = "EllaLix";
            // FrmConnecting and FrmImageConnecting centre themselves over a 900x500 area.
            this.Size = new Size(900, 500);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.BackColor = Color.FromArgb(25, 25, 25);
            this.ForeColor = Color.White;

            Label lblTitle = new Label
            {
                Text = "EllaLix",
                Font = new Font("Arial", 20, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(30, 20)
            };
            this.Controls.Add(lblTitle);

            Button btnFirmware = CreateButton("Firmware-Updates", new Point(30, 90), new Size(200, 45));
            btnFirmware.Click += BtnFirmware_Click;
            Button btnWallpaper = CreateButton("Puremax-Wallpaper", new Point(30, 150), new Size(200, 45));
            btnWallpaper.Click += BtnWallpaper_Click;
            Button btnSupport = CreateButton("Support", new Point(30, 210), new Size(200, 45));
            btnSupport.Click += (s, e) =>
            {
                using (FrmFAQ frmFAQ = new FrmFAQ())
                {
                    frmFAQ.ShowDialog(this);
                }
            };
            this.Controls.AddRange(new Control[] { btnFirmware, btnWallpaper, btnSupport });

            // The address is the SUPPORT_URL value in the SETUP section of SETUP.INI.
            LinkLabel lnkSupport = new LinkLabel
            {
                Text = "Support Website",
                Font = new Font("Arial", 11),
                LinkColor = Color.FromArgb(93, 255, 136),
                AutoSize = true,
                Location = new Point(30, 420)
            };
            lnkSupport.LinkClicked += (s, e) => URL.OpenUrl("SUPPORT_URL");
            this.Controls.Add(lnkSupport);

            // The device panel stays hidden until a device has been found.
            devicePanel = new Panel
            {
                Location = new Point(260, 30),
                Size = new Size(610, 410),
                BackColor = Color.FromArgb(35, 35, 35),
                Visible = false
            };
            this.Controls.Add(devicePanel);

            pictureProduct = new PictureBox
            {
                Location = new Point(20, 20),
                Size = new Size(120, 120),
                SizeMode = PictureBoxSizeMode.Zoom
            };
            lblModel = new Label
            {
                Font = new Font("Arial", 14, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(160, 20)
            };
            lblVersion = new Label
            {
                Font = new Font("Arial", 11),
                AutoSize = true,
                Location = new Point(160, 60)
            };
            devicePanel.Controls.AddRange(new Control[] { pictureProduct, lblModel, lblVersion });

            for (int type = 1; type <= 2; type++)
            {
                // The loop variable is shared by all iterations, so each row's handlers get a copy.
                int firmwareType = type;
                Panel firmwarePanel = new Panel
                {
                    Location = new Point(20, 170 + (type - 1) * 60),
                    Size = new Size(570, 50)
                };
                Label lblType = new Label
                {
                    Text = type == 1 ? "MCU" : "SPI FLASH",
                    Font = new Font("Arial", 11, FontStyle.Bold),
                    AutoSize = true,
                    Location = new Point(0, 15)
                };
                Label lblFile = new Label
                {
                    Font = new Font("Arial", 10),
                    ForeColor = Color.Silver,
                    AutoEllipsis = true,
                    Size = new Size(290, 20),
                    Location = new Point(95, 16)
                };
                Button btnBrowse = CreateButton("Browse", new Point(395, 10), new Size(80, 30));
                btnBrowse.Click += (s, e) => BrowseFirmware(firmwareType);
                Button btnInstall = CreateButton("Install", new Point(485, 10), new Size(80, 30));
                btnInstall.Click += (s, e) => InstallFirmware(firmwareType);

                firmwarePanel.Controls.AddRange(new Control[] { lblType, lblFile, btnBrowse, btnInstall });
                firmwarePanels[type - 1] = firmwarePanel;
                firmwareLabels[type - 1] = lblFile;
                devicePanel.Controls.Add(firmwarePanel);
            }

            progressUpdate = new ProgressBar
            {
                Location = new Point(20, 310),
                Size = new Size(570, 20)
            };
            devicePanel.Controls.Add(progressUpdate);

            // UpdateProcess reports progress only through Result.PROGRESS_VALUE, which is polled here.
            tmrProgress = new Timer { Interval = 100 };
            tmrProgress.Tick += (s, e) => progressUpdate.Value = Result.PROGRESS_VALUE;
        }

        private Button CreateButton(string text, Point location, Size size)
        {
            Button button = new Button
            {
                Text = text,
                Location = location,
                Size = size,
                Font = new Font("Arial", 10, FontStyle.Bold),
                BackColor = Color.FromArgb(25, 25, 25),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            button.FlatAppearance.BorderColor = Color.FromArgb(112, 112, 112);
            buttons.Add(button);
            return button;
        }

        private void BtnFirmware_Click(object sender, EventArgs e)
        {
            Result.CLOSE_CONNECTING_FORM = false;
            FrmConnecting frmConnecting = new FrmConnecting(this.Left, this.Top);
            frmConnecting.Show();
            bool found = updateProcess.Connect_Device();
            // The search window's timer closes it on this flag.
            Result.CLOSE_CONNECTING_FORM = true;

            if (!found)
            {
                // Shown once the topmost search window has closed, so that it can't cover the message.
                frmConnecting.FormClosed += (s, args) => BeginInvoke((Action)(() =>
                    MessageBox.Show("No device was found. Check the SX-Link connection and try again.", "Firmware-Updates")));
                return;
            }

            // Connect_Device has set FirmwareFile.section to the model the device reported.
            FirmwareFile firmwareFile = new FirmwareFile();
            ProductInfo.modelKey = firmwareFile.Get_Model_Key();
            ProductInfo.modelName = firmwareFile.Get_Model_Name();
            ProductInfo.image = firmwareFile.Get_Product_Image();

            lblModel.Text = ProductInfo.modelName;
            string imagePath = Path.Combine(Device.root_dir, ProductInfo.image);
            pictureProduct.Image?.Dispose();
            pictureProduct.Image = File.Exists(imagePath) ? Image.FromFile(imagePath) : null;
            lblVersion.Text = "Firmware Version: " + ProductInfo.currentFwVersion;
            if (ProductInfo.binFileCount == 2)
            {
                lblVersion.Text += "\nUI Version: " + ProductInfo.currentUiVersion;
            }

            // The SPI FLASH row is only for models with two firmware files.
            for (int type = 1; type <= 2; type++)
            {
                // Visible reads false while devicePanel is still hidden, so the flag is kept here.
                bool shown = type == 1 || ProductInfo.binFileCount == 2;
                firmwarePanels[type - 1].Visible = shown;
                if (shown)
                {
                    firmwareLabels[type - 1].Text = firmwareFile.Get_Firmware_File(type);
                }
            }
            progressUpdate.Value = 0;
            devicePanel.Visible = true;
        }

        private void BrowseFirmware(int firmwareType)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Firmware Files|*.bin";
                if (openFileDialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // The YMODEM header sends the file name one byte a character.
                if (!FileCoding.Check_The_Content_Is_In_English(openFileDialog.FileName))
                {
                    MessageBox.Show("The firmware path may hold only English letters, digits, spaces and : . / \\ _ -", "Browse");
                    return;
                }

                new FirmwareFile().Set_Firmware_File(firmwareType, openFileDialog.FileName);
                firmwareLabels[firmwareType - 1].Text = openFileDialog.FileName;
            }
        }

        private void InstallFirmware(int firmwareType)
        {
            buttons.ForEach(button => button.Enabled = false);
            Result.PROGRESS_VALUE = 0;
            tmrProgress.Start();
            updateProcess.Start(firmwareType);
            tmrProgress.Stop();
            progressUpdate.Value = Result.PROGRESS_VALUE;
            updateProcess.Close_Uart();
            buttons.ForEach(button => button.Enabled = true);

            if (Result.UPDATE_STATUS)
            {
                MessageBox.Show("The firmware was installed. Disconnect your device.", "Install");
            }
            else
            {
                MessageBox.Show("The firmware update failed: " + Result.ERROR, "Install");
            }
        }

        private void BtnWallpaper_Click(object sender, EventArgs e)
        {
            Result.CLOSE_CONNECTING_FORM = false;
            FrmImageConnecting frmImageConnecting = new FrmImageConnecting(this);
            frmImageConnecting.Show();

            if (updateProcess.Connect_Model603_Device())
            {
                // SUCCESS closes the status window a second later; the editor opens after that,
                // and its own UpdateProcess reopens Device.connectPortName for the upload.
                frmImageConnecting.FormClosed += (s, args) => BeginInvoke((Action)ShowImageCrop);
                frmImageConnecting.SetStatus("SUCCESS", Color.Green, 20);
                updateProcess.Close_Uart();
                return;
            }

            frmImageConnecting.SetStatus("PUREMAX not found", Color.Red, 20);
            // Leaves the text up for two seconds before the status window's timer closes it.
            Task.Delay(2000).ContinueWith(t => Result.CLOSE_CONNECTING_FORM = true);
        }

        private void ShowImageCrop()
        {
            using (FrmImageCrop frmImageCrop = new FrmImageCrop(""))
            {
                frmImageCrop.ShowDialog(this);
            }
        }
    }
}
