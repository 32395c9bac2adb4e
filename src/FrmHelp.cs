/*
 * Borderless guide window with rounded corners, a background picture, a close button, a title and
 * four numbered steps, all built in the constructor. One font family loaded from a file into a
 * PrivateFontCollection is reused at several sizes. The Load handler clips the window to a rounded
 * region and centres it on the primary screen. Images loaded from files are disposed when the form
 * closes.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;

namespace EllaLix
{
    public class FrmHelp : Form
    {
        /// <summary>
        /// Kept as a field so the collection stays referenced while the form exists, since it owns
        /// the family behind customFont and every label font made from it.
        /// </summary>
        private PrivateFontCollection privateFonts;
        private Font customFont;
        private Button btnClose;

        public FrmHelp()
        {
            // 窗体基础设置
            this.Text = "";  // 移除标题
            this.FormBorderStyle = FormBorderStyle.None;  // 移除边框
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(12, 12, 12);
            this.Size = new Size(420, 400);
            this.DoubleBuffered = true;

            privateFonts = new PrivateFontCollection();
            // This path and the image paths below are based on the start-up folder. customFont
            // needs at least one family to be loaded.
            privateFonts.AddFontFile(Path.Combine(Application.StartupPath, "./font/Futura Book BT.ttf"));
            
            // 创建自定义字体
            customFont = new Font(privateFonts.Families[0], 10);

            // Runs when the form loads, before it is first shown. It hides the form while shaping
            // and moving it, then shows it again. The position comes from the primary screen's
            // working area; for example, a 1920x1040 area gives ((1920 - 420) / 2, (1040 - 400) /
            // 2) = (750, 320).
            Load += (s, e) =>
            {
                // 先隐藏窗体，避免闪烁
                this.Visible = false;
                
                // 设置圆角
                int radius = 20;
                // Each AddArc uses a 20x20 bounding box, so every corner is a quarter circle of
                // radius 10. The arcs run clockwise from top-left (180) through top-right (270),
                // bottom-right (0) and bottom-left (90), and CloseAllFigures joins them with
                // straight edges. Assigning the Region clips both painting and mouse hits to that
                // shape.
                Rectangle rect = this.ClientRectangle;
                GraphicsPath path = new GraphicsPath();
                path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                path.AddArc(rect.Right - radius, rect.Y, radius, radius, 270, 90);
                path.AddArc(rect.Right - radius, rect.Bottom - radius, radius, radius, 0, 90);
                path.AddArc(rect.X, rect.Bottom - radius, radius, radius, 90, 90);
                path.CloseAllFigures();
                this.Region = new Region(path);
                
                // 重新定位到中心
                this.Location = new Point(
                    (Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2,
                    (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2
                );
                
                // 显示窗体
                this.Visible = true;
            };

            // 背景图片
            this.BackgroundImage = Image.FromFile(Path.Combine(Application.StartupPath, "./Images/1x/infoback1.png"));
            // Stretch scales the picture to the 420x400 form whatever its own size.
            this.BackgroundImageLayout = ImageLayout.Stretch;

            // 关闭按钮
            btnClose = new Button
            {
                Size = new Size(30, 30),
                Location = new Point(this.Width - 40, 20),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.Transparent,
                BackgroundImage = Image.FromFile(Path.Combine(Application.StartupPath, "./Images/1x/closeButton-help.png")),
                BackgroundImageLayout = ImageLayout.Stretch
            };
            // The button sits at 420 - 40 = 380 from the width read at construction, spanning x
            // 380 to 410. A zero border and transparent hover and press colours leave only its
            // image visible in every state.
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.FlatAppearance.MouseDownBackColor = Color.Transparent;
            btnClose.FlatAppearance.MouseOverBackColor = Color.Transparent;
            btnClose.Click += (s, e) => this.Close();
            this.Controls.Add(btnClose);

            // 左上角标题
            Label lblTitle = new Label
            {
                Text = "Short Guide",
                Font = new Font(customFont.FontFamily, 16, FontStyle.Bold),
                ForeColor = Color.FromArgb(93, 255, 136),
                BackColor = Color.Transparent,
                AutoSize = true,
                Location = new Point(75, 25)
            };
            this.Controls.Add(lblTitle);

            // 创建步骤面板
            Panel stepsPanel = new Panel
            {
                Size = new Size(this.Width - 50, this.Height - 100),
                Location = new Point(25, 70),
                BackColor = Color.Transparent,
                AutoScroll = true
            };
            // The panel is 370x300 (420 - 50 by 400 - 100) at (25, 70), just below the title.
            this.Controls.Add(stepsPanel);

            // 添加步骤内容
            string[] steps = new string[]
            {
                "Select a Theme Slot\nChoose a theme slot to upload your wallpaper.",
                "Select Image\nClick to select an image (JPG, JPEG, PNG, BMP).",
                "Adjust the image\nPosition / Resize the image to ensure the desired\narea fits within the green area.",
                "Upload Wallpaper\nClick the Upload button to apply the image to\nthe selected theme."
            };

            // Rows are 60 high and start every 70 pixels, with tops at 0, 70, 140 and 210, so the
            // last ends at 270 inside the 300-high panel. More steps would run past that height
            // and AutoScroll would add a scrollbar.
            for (int i = 0; i < steps.Length; i++)
            {
                Panel stepRow = new Panel
                {
                    Size = new Size(stepsPanel.Width, 60),
                    Location = new Point(0, i * 70),
                    BackColor = Color.Transparent
                };

                // The 40-wide number spans x 20 to 60, exactly where the step text begins.
                Label lblNumber = new Label
                {
                    Text = (i + 1).ToString(),
                    Font = new Font(customFont.FontFamily, 16, FontStyle.Bold),
                    ForeColor = Color.White,
                    Size = new Size(40, 30),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Location = new Point(20, 15)
                };

                // The height is fixed at 60 with AutoSize off; each step string holds up to three
                // lines separated by "\n".
                Label lblText = new Label
                {
                    Text = steps[i],
                    Font = new Font(customFont.FontFamily, 11),
                    ForeColor = Color.White,
                    AutoSize = false,
                    Size = new Size(stepsPanel.Width - 60, 60),
                    Location = new Point(60, 0),
                    BackColor = Color.Transparent
                };

                stepRow.Controls.Add(lblNumber);
                stepRow.Controls.Add(lblText);
                stepsPanel.Controls.Add(stepRow);
            }
        }

        /// <summary>
        /// Disposes the two pictures so the files held by Image.FromFile are released.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            this.BackgroundImage?.Dispose();
            this.BackgroundImage = null;
            btnClose.BackgroundImage?.Dispose();
            btnClose.BackgroundImage = null;
        }
    }

    // BufferedPanel 类
    public class BufferedPanel : Panel
    {
        /// <summary>
        /// AllPaintingInWmPaint skips a separate background erase and OptimizedDoubleBuffer draws
        /// into an off-screen buffer, both together with UserPaint. UpdateStyles applies the
        /// changed styles to the existing window, and together they reduce flicker on repaint.
        /// </summary>
        public BufferedPanel()
        {
            this.DoubleBuffered = true;
            this.SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer,
                true);
            this.UpdateStyles();
        }
    }
} 
