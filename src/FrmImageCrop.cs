/*
 * Shows a borderless window where an image is loaded, dragged and wheel-zoomed beneath a fixed
 * crop frame, and the framed part is uploaded. Paint and UpdatePreviewWithCrop share
 * imageOffsetX/Y, zoomFactor and cropArea to map the frame to source pixels, and each preview
 * redraw also replaces CroppedImage. Upload turns CroppedImage into a big-endian RGB565 file and
 * hands it, with the page picked in the theme menu, to UpdateProcess, whose progress callbacks
 * drive the bar. The constructor must load fonts before building controls, and build controls
 * before loading the first image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Threading.Tasks;

namespace EllaLix
{
    public class FrmImageCrop : Form
    {
        /// <summary>
        /// The latest 80x160 preview bitmap. The same object is also previewBox.Image. Each preview
        /// update disposes the previous one, so a reference kept from outside becomes a disposed
        /// bitmap after the next drag, zoom or load.
        /// </summary>
        public Bitmap CroppedImage { get; private set; }
        private PictureBox pictureBox; // 图片预览框
        private PictureBox previewBox; // 预览裁剪后的图片
        private Button btnLoadImage; // 加载图片按钮
        private Button btnUpload;  // 上传按钮
        /// <summary>
        /// Crop frame in pictureBox client coordinates, near 1:2 width to height (350x700, possibly
        /// scaled), which matches the 80x160 preview so the preview is not stretched.
        /// </summary>
        private Rectangle cropArea; // 裁剪区域
        private bool isDragging = false; // 是否正在拖动图片
        private Point startPoint;  // 拖动起点
        private string currentImagePath;
        /// <summary>
        /// Multiplier of originalImage's pixel size on the canvas: 1.0 draws one image pixel per
        /// pictureBox pixel. Reset to 1 on every load.
        /// </summary>
        private float zoomFactor = 1.0f; // 缩放因子
        private const float minZoom = 0.1f; // 最小缩放比例
        private const float maxZoom = 5.0f; // 最大缩放比例
        /// <summary>
        /// Amount added or removed per wheel notch. The right-click menu sets it to a value between
        /// 0.005 and 0.15.
        /// </summary>
        private float zoomIncrement = 0.01f;
        /// <summary>
        /// Working copy owned by this form, already resized by LoadImage. Rotation changes it in
        /// place. It is disposed when replaced and when the form closes.
        /// </summary>
        private Image originalImage; // 原始图片
        /// <summary>
        /// Position of the image's top-left corner in pictureBox coordinates. The offset is
        /// negative when the image extends past the canvas's left or top edge.
        /// </summary>
        private int imageOffsetX = 0; // 图片的X偏移
        private int imageOffsetY = 0; // 图片的Y偏移
        private ComboBox comboBoxImagePosition; // 图片位置选择框
        private Label lblSelectImagePosition; // 选择图片位置标签
        /// <summary>
        /// Slot number sent with the upload: 1 to 4 for THEME 3 to THEME 6. It starts at 1 to agree
        /// with the theme button's initial THEME 3 text.
        /// </summary>
        private int imageIntPage = 1;         //存储保存图片的Page
        private System.Windows.Forms.Timer timer; // 定时器
        private CustomProgressBar progressBarUpload; // 上传进度条
        /// <summary>
        /// Advanced by Timer_Tick through 0, 5, 10, 15 and back to 0.
        /// </summary>
        private int dashOffset = 0; // 动态虚线的偏移值
        private System.Windows.Forms.Label lblProgress; // 显示进度文本的Label
        private PrivateFontCollection privateFonts;
        private PrivateFontCollection rubikFonts;
        private Font customFont;       //Futura
        private Font customRubikFont;  //Rubik
        /// <summary>
        /// Hit area of the rotate icon. It is set only when PictureBox_Paint draws with an image
        /// loaded. Until then it is an empty rectangle that contains no point, so rotate clicks and
        /// hover do nothing.
        /// </summary>
        private Rectangle rotateButtonArea;
        /// <summary>
        /// The two icon fields are exchanged on hover instead of being picked by a flag.
        /// rotateButtonImage is therefore always the icon to draw, and isRotateButtonHovered
        /// records whether the pair is currently swapped.
        /// </summary>
        private Image rotateButtonImage;
        private Image rotateButtonHoverImage;
        private bool isRotateButtonHovered = false;
        private ContextMenuStrip contextMenu;
        /// <summary>
        /// True while a delayed drag refresh is queued. It keeps at most one refresh pending at a
        /// time.
        /// </summary>
        private bool isUpdating = false;
        /// <summary>
        /// Kept so the next image load can unsubscribe the previous green-border handler before
        /// adding a new one. Without it, one handler per load would accumulate on previewBox.
        /// </summary>
        private PaintEventHandler loadedPreviewPaint; // 加载图片后的预览框边框
        private Point lastMousePosition;
        
        /// <summary>
        /// ProgressBar drawn entirely by hand. Setting UserPaint makes WinForms call OnPaint
        /// instead of letting the native control draw, so the visible bar is only the green fill
        /// and the rounded clip below.
        /// </summary>
        public class CustomProgressBar : ProgressBar
        {
            public CustomProgressBar()
            {
                this.SetStyle(ControlStyles.UserPaint, true);
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Rectangle rect = e.ClipRectangle;
                // Fill width is the share of Value in Maximum, minus a 4-pixel margin. On a full
                // repaint of the 420-wide bar at 50 of 100, that is 210 - 4 = 206, drawn from x =
                // 2.
                rect.Width = (int)(rect.Width * ((double)Value / Maximum)) - 4;
                if (ProgressBarRenderer.IsSupported)
                    ProgressBarRenderer.DrawHorizontalBar(e.Graphics, e.ClipRectangle);

                // Height loses 4 for a 2-pixel inset at top and bottom, matching the x offset of 2
                // used for the fill.
                rect.Height = rect.Height - 4;
                using (SolidBrush brush = new SolidBrush(Color.SpringGreen))
                {
                    e.Graphics.FillRectangle(brush, 2, 2, rect.Width, rect.Height);
                    
                }

                // 设置圆形边角
                using (GraphicsPath path = new GraphicsPath())
                {
                    // Rebuilds the control's Region on every paint from four 10-pixel corner arcs
                    // at the current size, so the corners are clipped round even after a resize.
                    int radius = 10;
                    path.AddArc(new Rectangle(0, 0, radius, radius), 180, 90);
                    path.AddArc(new Rectangle(this.Width - radius, 0, radius, radius), 270, 90);
                    path.AddArc(new Rectangle(this.Width - radius, this.Height - radius, radius, radius), 0, 90);
                    path.AddArc(new Rectangle(0, this.Height - radius, radius, radius), 90, 90);
                    path.CloseAllFigures();

                    this.Region = new Region(path);
                }
            }
        }

        /// <summary>
        /// Setup order matters. Fonts come first because InitializeForm builds labels from
        /// customFont and customRubikFont. Controls come next because LoadImage and
        /// InitializeContextMenu use pictureBox, previewBox and btnUpload. An exception in any step
        /// skips every later step and only shows a message box.
        /// </summary>
        public FrmImageCrop(string imagePath)
        {
            try
            {
                currentImagePath = imagePath;

                // 初始化并加载futural字体
                privateFonts = new PrivateFontCollection();
                // The embedded font is copied to a fixed temp file because AddFontFile loads from
                // a path. The same file name is reused on each run and deleted in OnFormClosing.
                using (Stream fontStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EllaLix.Resources.Futura Book BT.ttf"))
                {
                    if (fontStream != null)
                    {
                        var fontPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FuturaBookBT.ttf");
                        using (var file = new FileStream(fontPath, FileMode.Create, FileAccess.Write))
                        {
                            fontStream.CopyTo(file);
                        }
                        privateFonts.AddFontFile(fontPath);
                    }
                }

                // 初始化自定义字体
                customFont = new Font(privateFonts.Families[0], 10);


                // 初始化并加载Rubik字体
                rubikFonts = new PrivateFontCollection();
                using (Stream fontStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EllaLix.Resources.Rubik-Regular.ttf"))
                {
                    if (fontStream != null)
                    {
                        var fontPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RubikRegular.ttf");
                        using (var file = new FileStream(fontPath, FileMode.Create, FileAccess.Write))
                        {
                            fontStream.CopyTo(file);
                        }
                        rubikFonts.AddFontFile(fontPath);
                    }
                }

                // 初始化自定义字体
                customRubikFont = new Font(rubikFonts.Families[0], 10);

                InitializeForm();

                // A null or empty path skips the initial load and leaves originalImage null.
                // Painting, dragging and wheel zoom then do nothing until an image is loaded with
                // the Load Image button.
                if (!string.IsNullOrEmpty(imagePath))
                {
                    LoadImage(imagePath);
                }

                // 初始化右键菜单
                InitializeContextMenu();

                // 初始化定时器
                timer = new System.Windows.Forms.Timer();
                // Each tick invalidates pictureBox, so the image, frame and border color are
                // redrawn about ten times per second even without input.
                timer.Interval = 100; // 设置每100ms刷新一次
                timer.Tick += Timer_Tick;
                timer.Start();

                // Loaded last. PictureBox_Paint checks rotateButtonImage for null, so any paint
                // before this line just omits the icon.
                rotateButtonImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/rotate.png"));
                rotateButtonHoverImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/rotate2.png"));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error initializing form: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the right-click menu that sets the wheel step. It must run after InitializeForm
        /// because it attaches to pictureBox. Assigning ContextMenuStrip lets WinForms open the
        /// menu on right-click without a handler of its own.
        /// </summary>
        private void InitializeContextMenu()
        {
            contextMenu = new ContextMenuStrip();

            // 添加一个非点击的标签,显示"Select Scale"
            var selectScaleLabel = new ToolStripLabel("Select Scale")
            {
                Font = new Font("Futura Bk BT", 10, FontStyle.Bold),
                ForeColor = Color.Black,
                Enabled = false
            };

            // 添加选项
            var zoom05Item = new ToolStripMenuItem("0.5%");
            // Each item only changes zoomIncrement: the current zoom stays where it is, and the
            // next wheel notch uses the new step. Because zoomFactor scales original pixels, 0.005
            // is half a percent of the image's size per notch.
            zoom05Item.Click += (s, e) => SetZoomIncrement(0.005f);

            var zoom1Item = new ToolStripMenuItem("1%");
            zoom1Item.Click += (s, e) => SetZoomIncrement(0.01f);

            var zoom5Item = new ToolStripMenuItem("5%");
            zoom5Item.Click += (s, e) => SetZoomIncrement(0.05f);

            var zoom10Item = new ToolStripMenuItem("10%");
            zoom10Item.Click += (s, e) => SetZoomIncrement(0.1f);

            var zoom15Item = new ToolStripMenuItem("15%");
            zoom15Item.Click += (s, e) => SetZoomIncrement(0.15f);

            // 将选项添加到 ContextMenuStrip
            contextMenu.Items.Add(selectScaleLabel);
            contextMenu.Items.Add(new ToolStripSeparator());
            contextMenu.Items.AddRange(new ToolStripItem[] { zoom05Item, zoom1Item, zoom5Item, zoom10Item, zoom15Item });

            // 确保它在鼠标释放时显示
            pictureBox.ContextMenuStrip = contextMenu;

        }

        private void PictureBox_MouseUpForContextMenu(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // 显示右键菜单
                contextMenu.Show(pictureBox, e.Location);
            }
        }
        private void SetZoomIncrement(float newIncrement)
        {
            zoomIncrement = newIncrement;
        }

        /// <summary>
        /// With FormBorderStyle.None the window has no frame, so a 1-pixel outline is drawn here.
        /// Width - 1 and Height - 1 are used because DrawRectangle covers one pixel more than its
        /// size, which keeps the right and bottom edges inside the client area.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // 绘制窗口边框
            using (Pen borderPen = new Pen(Color.LightGray, 1))
            {
                e.Graphics.DrawRectangle(borderPen, 0, 0, this.Width - 1, this.Height - 1);
            }
        }

        /// <summary>
        /// Builds every control and wires its handlers. Positions are fixed pixel values for the
        /// 1160x837 window. Several controls are placed from another control's Left, Bottom or
        /// PreferredWidth, so moving one control shifts those derived from it.
        /// </summary>
        private void InitializeForm()
        {
            this.Text = ""; // 设置窗体没有标题
            this.FormBorderStyle = FormBorderStyle.None;  // 移除窗口边框
            // 设置窗体背景颜色
            this.BackColor = Color.FromArgb(25, 25, 25);

            this.StartPosition = FormStartPosition.CenterScreen; // 设置窗体居中显示
            this.Size = new Size(1160, 837);

            // 添加设置图标的代码
            this.Icon = new System.Drawing.Icon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/MelneNo.ico"));
  

            // 绑定鼠标事件，允许拖动整个画面
            this.MouseDown += (s, e) =>
            {
                // Only left presses on the form's own surface move the window. Child controls
                // receive their own MouseDown, so a press on them never reaches this handler.
                if (e.Button == MouseButtons.Left)
                {
                    // 模拟在标题栏按下鼠标，以拖动窗体
                    this.Capture = false;
                    Message msg = Message.Create(this.Handle, 0xA1, new IntPtr(2), IntPtr.Zero);
                    this.WndProc(ref msg);
                }
            };
            

            // 添加关闭按钮
            var closeButtonImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/closeButton.png"));
            var closeButtonHoverImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/closeButton2.png"));
            var helpButtonImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/helpButton.png"));
            var helpButtonHoverImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/helpButton2.png"));

            Button closeButton = new Button
            {
                Width = 34,
                Height = 34,
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                BackgroundImage = closeButtonImage,
                BackgroundImageLayout = ImageLayout.Stretch,
                Location = new Point(12, 22) // 调整位置
            };
            // Transparent hover and press colors stop the flat button from tinting over its image.
            // Hover feedback comes only from swapping BackgroundImage in the handlers below.
            closeButton.FlatAppearance.BorderSize = 0;
            closeButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
            closeButton.FlatAppearance.MouseOverBackColor = Color.Transparent;

            // Hover swaps between the two images loaded once above. The closures keep both images
            // alive for the form's lifetime.
            closeButton.MouseEnter += (s, e) => closeButton.BackgroundImage = closeButtonHoverImage;
            closeButton.MouseLeave += (s, e) => closeButton.BackgroundImage = closeButtonImage;
            // Close runs OnFormClosing, which releases the fonts, images and timer.
            closeButton.Click += (s, e) => this.Close();
            this.Controls.Add(closeButton);

            // 添加帮助按钮
            var helpButton = new PictureBox
            {
                Width = 34,
                Height = 34,
                BackColor = Color.Transparent,
                Image = helpButtonImage,
                SizeMode = PictureBoxSizeMode.StretchImage,
                Location = new Point(closeButton.Right + 13, 22)
            };
            helpButton.MouseEnter += (s, e) => helpButton.Image = helpButtonHoverImage;
            helpButton.MouseLeave += (s, e) => helpButton.Image = helpButtonImage;
            // Each click builds a fresh overlay holding the guide panel. Clicking the overlay or
            // the X removes and disposes it, and the Disposed handler below then releases the two
            // images loaded for it.
            helpButton.Click += (s, e) =>
            {
                // 创建全屏透明遮罩面板
                var overlayPanel = new TransparentPanel
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.FromArgb(63, 0, 0, 0),  // 添加半透明黑色背景 (A=25% B=0 G=0 R=0)
                    Parent = this,
                    Visible = true
                };
                this.Controls.Add(overlayPanel);
                // Brought above every other form control, so clicks land on the overlay rather
                // than on the editor beneath it.
                overlayPanel.BringToFront();

                // 点击遮罩表面关闭
                overlayPanel.Click += (sender, args) =>
                {
                    this.Controls.Remove(overlayPanel);
                    overlayPanel.Dispose();
                };

                // 创建居中的面板
                var panel = new Panel
                {
                    Size = new Size(420, 400),
                    BackColor = Color.FromArgb(12, 12, 12),
                    Location = new Point(
                        (this.Width - 420) / 2,
                        (this.Height - 400) / 2
                    ),
                    BorderStyle = BorderStyle.None
                };

                // 圆角
                System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
                // Arcs of a 20-pixel box at each corner of the 420x400 panel. The Region clips
                // both drawing and mouse hits to the rounded shape.
                int radius = 20;  // 圆角半径
                path.AddArc(0, 0, radius, radius, 180, 90);
                path.AddArc(panel.Width - radius, 0, radius, radius, 270, 90);
                path.AddArc(panel.Width - radius, panel.Height - radius, radius, radius, 0, 90);
                path.AddArc(0, panel.Height - radius, radius, radius, 90, 90);
                path.CloseAllFigures();
                panel.Region = new Region(path);
                panel.BackgroundImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/infoback1.png"));
                panel.BackgroundImageLayout = ImageLayout.Stretch;

                // The panel was centered from the form size: (1160 - 420) / 2 = 370 and (837 -
                // 400) / 2 = 218.
                overlayPanel.Controls.Add(panel);

                // 添加关闭按钮
                var closeX = new Button
                {
                    Size = new Size(30, 30),
                    Location = new Point(panel.Width - 40, 20),
                    FlatStyle = FlatStyle.Flat,
                    BackColor = Color.Transparent,
                    BackgroundImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/closeButton-help.png")),
                    BackgroundImageLayout = ImageLayout.Stretch
                };
                closeX.FlatAppearance.BorderSize = 0;
                closeX.FlatAppearance.MouseDownBackColor = Color.Transparent;
                closeX.FlatAppearance.MouseOverBackColor = Color.Transparent;
                
                closeX.Click += (sender, args) =>
                {
                    this.Controls.Remove(overlayPanel);
                    overlayPanel.Dispose();
                };
                panel.Controls.Add(closeX);
                // The two pictures are loaded on every opening and released with the overlay.
                overlayPanel.Disposed += (sender, args) =>
                {
                    panel.BackgroundImage.Dispose();
                    closeX.BackgroundImage.Dispose();
                };
                
                var headerLabel = new Label
                {
                    Text = "Short Guide",
                    Font = new Font(customFont.FontFamily, 16, FontStyle.Bold),
                    ForeColor = Color.FromArgb(93, 255, 136),
                    BackColor = Color.Transparent,
                    AutoSize = true,
                    Location = new Point(82, 51)
                };
                panel.Controls.Add(headerLabel);

               
                // 列表容器
                var listPanel = new Panel
                {
                    Size = new Size(panel.Width - 40, panel.Height - 100),
                    Location = new Point(25, 92),
                    BackColor = Color.Transparent,
                    AutoScroll = true
                };
                panel.Controls.Add(listPanel);
                
                // 添加列表项
                string[] listItems = new string[]
                {
    "Select a Theme Slot\nChoose a theme slot to upload your wallpaper",
    "Select Image\nClick to select an image (JPG, JPEG, PNG, BMP)",
    "Adjust the image\nPosition/Resize (middle mouse button) the image to ensure the desired area fits within the green area",
    "Upload Wallpaper\nClick the Upload button to apply the image to the\nselected theme."
                };

                // 列表标题加粗 加粗内容
                string[] boldSteps = new string[] { "Select a Theme Slot", "Select Image", "Adjust the image", "Upload Wallpaper" };

                // Each step gets a row 60 pixels high, placed every 70 pixels. The four rows sit
                // at y = 0, 70, 140 and 210 inside the 380x300 list panel.
                for (int i = 0; i < listItems.Length; i++)
                {
                    // 创建一个面板时，包含数字和文本的
                    var itemPanel = new Panel
                    {
                        Size = new Size(listPanel.Width, 60),
                        Location = new Point(0, i * 70),
                        BackColor = Color.Transparent
                    };

                    // 添加数字标签
                    var numberLabel = new Label
                    {
                        Text = (i + 1).ToString(),
                        Font = new Font(customFont.FontFamily, 11, FontStyle.Bold),
                        ForeColor = Color.White,
                        Size = new Size(40, 30),
                        TextAlign = ContentAlignment.MiddleCenter,
                        Location = new Point(20, 9)
                    };

                    // 文本和内容分离
                    string[] parts = listItems[i].Split(new[] { '\n' }, StringSplitOptions.None);
                    // Text before the first newline is the title. The rest is rejoined with
                    // newlines, so the last entry keeps its second line break and its content
                    // spans two lines.
                    string title = parts[0];
                    string content = parts.Length > 1 ? string.Join("\n", parts.Skip(1)) : string.Empty;

                    // 标题设置
                    var titleLabel = new Label
                    {
                        Text = title,
                        Font = new Font(customFont.FontFamily, 11),
                        ForeColor = Color.White,
                        AutoSize = false,
                        Size = new Size(listPanel.Width - 60, 60),
                        Location = new Point(60, 0),
                        BackColor = Color.Transparent
                    };

                    // 如果标题属于加粗标题，设置为粗体
                    if (Array.Exists(boldSteps, step => title.StartsWith(step)))
                    {
                        // Every title in the shown list begins with one of the boldSteps entries,
                        // so all four titles end up bold. A new entry stays regular unless its
                        // title is also added to boldSteps.
                        titleLabel.Font = new Font(customFont.FontFamily, 11, FontStyle.Bold);
                    }

                    // 如果有内容，添加内容部分
                    if (!string.IsNullOrEmpty(content))
                    {
                        // Placed at y = 19 so the description starts under the 11-point title,
                        // inside the same 60-pixel row and 60 pixels to the right of the number
                        // label.
                        var contentLabel = new Label
                        {
                            Text = content,
                            Font = new Font(customFont.FontFamily, 10),
                            ForeColor = Color.White,
                            AutoSize = false,
                            Size = new Size(listPanel.Width - 60, 60),
                            Location = new Point(60, 19),
                            BackColor = Color.Transparent
                        };

                        // 将内容标签添加到面板
                        itemPanel.Controls.Add(contentLabel);
                    }

                    // 将标题和数字标签添加到面板
                    itemPanel.Controls.Add(numberLabel);
                    itemPanel.Controls.Add(titleLabel);

                    // 将面板添加到列表容器
                    listPanel.Controls.Add(itemPanel);
                }

            };
            this.Controls.Add(helpButton);

            // 调整图片容器的宽高比为屏幕比例
            int clientHeight = ClientSize.Height;
            // The image is drawn by PictureBox_Paint rather than assigned to Image, so SizeMode
            // does not affect it. The 530x705 size is the canvas that all crop and offset
            // calculations use.
            pictureBox = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.StretchImage,
                Width = 530,  // 固定宽度
                Height = 705, // 固定高度
                BorderStyle = BorderStyle.None,
                Location = new Point(558, 81) // 设置位置
            };

            // 设置圆角
            float cornerRadiusPercentage = 3; // 3% 的圆角半径
            // Sets a rounded Region and adds a border Paint handler. It is subscribed before
            // PictureBox_Paint, so on each paint the two handlers run in that order.
            SetRoundedCorners(pictureBox, cornerRadiusPercentage);
            pictureBox.Paint += PictureBox_Paint;

            // 启用拖动功能
            pictureBox.MouseDown += PictureBox_MouseDown; // 鼠标按下事件
            pictureBox.MouseMove += PictureBox_MouseMove; // 鼠标移动事件
            pictureBox.MouseUp += PictureBox_MouseUp;     // 鼠标松开事件

            // 启用鼠标滚轮缩放功能
            pictureBox.MouseWheel += PictureBox_MouseWheel;

            this.Controls.Add(pictureBox);

            // 添加标题标签
            System.Windows.Forms.Label lblTitle = new System.Windows.Forms.Label();
            lblTitle.Text = "WELRIZA Wallpaper Setup";
            lblTitle.ForeColor = Color.White;
            lblTitle.Font = new System.Drawing.Font(customFont.FontFamily, 20, FontStyle.Bold);
            lblTitle.AutoSize = true;
            lblTitle.TextAlign = ContentAlignment.MiddleCenter;
            lblTitle.Location = new Point(650, 13);
            this.Controls.Add(lblTitle);
            
            // 添加分割线
            var divider = new Panel
            {
                BackColor = Color.FromArgb(141, 141, 141),
                Width = pictureBox.Width,
                Height = 2,
                Location = new Point(pictureBox.Left, lblTitle.Bottom + 5)
            };
            this.Controls.Add(divider);
            
            // 创建统一的左侧面板容器
            Panel leftPanel = new Panel
            {
                Width = 420,
                Height = 426,
                BackColor = Color.FromArgb(30, 30, 30),
                Location = new Point(70, clientHeight / 2 - 200),  // 位置和之前一样
                BackgroundImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/background-L.png")),
                BackgroundImageLayout = ImageLayout.Stretch
            };
            // clientHeight was read before any child control existed. With no border the client
            // area is the full 1160x837, so this panel's top is 837 / 2 - 200 = 218.
            this.Controls.Add(leftPanel);

            // 上传进度条
            progressBarUpload = new CustomProgressBar
            {
                Size = new Size(420, 30),
                Location = new Point(leftPanel.Left, leftPanel.Bottom + 20), // 位置调整
                ForeColor = Color.SpringGreen, // 进度条颜色
                BackColor = Color.DarkGray, // 背景颜色
                Visible = false // 初始时隐藏
            };
            // Placed 20 pixels under the left panel (218 + 426 + 20 = 664) and shown only when an
            // upload starts. lblProgress sits to its right at x = 70 + 420 + 10 = 500.
            this.Controls.Add(progressBarUpload);

            // 初始化进度文本Label
            lblProgress = new Label
            {
                Text = "0%",  // 初始文本
                ForeColor = Color.White, // 文本颜色
                Font = new Font("Arial", 10, FontStyle.Bold), // 字体样式
                BackColor = Color.Transparent, // 背景透明
                TextAlign = ContentAlignment.MiddleCenter, // 文本居中
                AutoSize = true,
                Location = new Point(progressBarUpload.Left + progressBarUpload.Width + 10, progressBarUpload.Top), // 进度条右侧
                Visible = false // 初始时隐藏
            };
            this.Controls.Add(lblProgress);
             
            // 添加主题按钮
            Label lblTheme = new Label
            {
                Text = "Choose Theme Slot",
                ForeColor = Color.White,
                Font = new Font(customFont.FontFamily, 10, FontStyle.Bold),
                BackColor = Color.Transparent,
                Location = new Point(10, 36),
                AutoSize = true // 标签宽度根据文本内容自适应
            };
            // lblTheme's PreferredWidth is measured from its text and font. The theme button, the
            // load button and the preview box are all positioned from where this label ends.
            leftPanel.Controls.Add(lblTheme); // 添加到左侧面板

            // 动态计算按钮的位置（在标签右侧）
            int labelWidth = lblTheme.PreferredWidth; // 标签的实际宽度
            // ---------------------------------------------
            // 添加按钮
            var buttonBackgroundDefault = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/theme.png"));  // 默认背景
            var buttonBackgroundHover = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/theme2.png"));  // 悬停背景

            // Its x is the end of lblTheme plus 10, the same x as btnLoadImage, so both buttons
            // line up in one column. previewBox uses +60 from the same point.
            Button btnThemeSelector = new Button
            {
                Text =  "THEME 3",
                Location = new Point(lblTheme.Location.X + labelWidth + 10, 30), // 放在标签右侧
                Width = 180,
                Height = 30,
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                Font = new Font(customRubikFont.FontFamily, 13),
                BackgroundImage = buttonBackgroundDefault,
                BackgroundImageLayout = ImageLayout.Stretch,
                TextAlign = ContentAlignment.MiddleCenter
            };
            // 移除按钮的默认边框和内边距
            btnThemeSelector.FlatAppearance.BorderSize = 0;
            // Same transparent hover and press colors as the close button, so only the image swap
            // shows hover.
            btnThemeSelector.FlatAppearance.MouseOverBackColor = Color.Transparent;
            btnThemeSelector.FlatAppearance.MouseDownBackColor = Color.Transparent;
            // 添加悬停效果
            btnThemeSelector.MouseEnter += (s, e) =>
            {
                btnThemeSelector.BackgroundImage = buttonBackgroundHover; // 鼠标悬停背景
            };
            btnThemeSelector.MouseLeave += (s, e) =>
            {
                btnThemeSelector.BackgroundImage = buttonBackgroundDefault; // 鼠标离开背景
            };

            // 创建一个新的菜单容器
            var themeMenu = new ContextMenuStrip
            {
                ShowImageMargin = false,  // 移除左侧的白色竖条
                BackColor = Color.White, // 菜单背景色
                AutoSize = false,
                Size = new Size(180, 123) // 设置菜单的固定宽度和高度
            };

            // The professional renderer takes its highlight, border and drop-down colors from
            // CustomMenuColorTable at the end of this class.
            themeMenu.Renderer = new ToolStripProfessionalRenderer(new CustomMenuColorTable());

            // 添加主题选项
            string[] themeOptions = { "THEME 3", "THEME 4", "THEME 5", "THEME 6" };
            // A foreach variable is scoped to each iteration, so each closure below captures its
            // own theme string. Every menu item therefore writes its own text and page.
            foreach (var theme in themeOptions)
            {
                var menuItem = new ToolStripMenuItem
                {
                    Text = theme,
                    BackColor = Color.White, // 默认背景颜色
                    ForeColor = Color.Black, // 默认字体颜色（黑色）
                    Font = new Font(customRubikFont.FontFamily, 13), // 设置字体为 Rubik，13 号
                    AutoSize = false,
                    Size = new Size(180, 30) // 菜单项高度 30px
                };

                // 绘制菜单项文本
                menuItem.Paint += (sender, args) =>
                {
                    // Clearing to BackColor and drawing the text centered across the full item
                    // means the visible item color is whatever MouseEnter and MouseLeave below
                    // have set.
                    var item = sender as ToolStripMenuItem;
                    if (item != null)
                    {
                        args.Graphics.Clear(item.BackColor); // 确保背景色绘制正确
                        TextRenderer.DrawText(
                            args.Graphics,
                            item.Text,
                            item.Font,
                            new Rectangle(0, 0, item.Width, item.Height),
                            item.ForeColor,
                            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                        );
                    }
                };

                // 悬停效果
                menuItem.MouseEnter += (sender, args) =>
                {
                    menuItem.BackColor = Color.FromArgb(93, 255, 136); // 悬浮背景浅绿色
                    menuItem.ForeColor = Color.Black;
                };
                menuItem.MouseLeave += (sender, args) =>
                {
                    menuItem.BackColor = Color.White; // 恢复背景颜色
                    menuItem.ForeColor = Color.Black; // 恢复字体颜色
                };

                // 点击事件
                menuItem.Click += (sender, args) =>
                {
                    // Button text and page change together. The switch maps THEME n to page n - 2;
                    // any other text would leave the page unchanged.
                    btnThemeSelector.Text = theme;

                    // 同步更新图片存储页
                    switch (theme)
                    {
                        case "THEME 3":
                            imageIntPage = 1;
                            break;
                        case "THEME 4":
                            imageIntPage = 2;
                            break;
                        case "THEME 5":
                            imageIntPage = 3;
                            break;
                        case "THEME 6":
                            imageIntPage = 4;
                            break;
                    }

                    Console.WriteLine($"Selected theme: {theme}, imageIntPage: {imageIntPage}");
                };

                // 添加菜单项到菜单
                themeMenu.Items.Add(menuItem);
            }

            // 按钮点击事件：弹出菜单
            btnThemeSelector.Click += (sender, args) =>
            {
                // Opens the menu directly under the button: the point is in button coordinates,
                // offset down by the button's height.
                themeMenu.Show(btnThemeSelector, new Point(0, btnThemeSelector.Height));
            };
            leftPanel.Controls.Add(btnThemeSelector); // 添加到左侧面板

            Label lblImageSelect = new Label
            {
                Text = "Image Select",
                ForeColor = Color.White,
                Font = new Font(customFont.FontFamily, 10, FontStyle.Bold),
                BackColor = Color.Transparent,
                Location = new Point(56, 96),
                AutoSize = true // 标签宽度根据文本内容自适应
            };
            leftPanel.Controls.Add(lblImageSelect); // 添加到左侧面板

            // 定义按钮背景图片
            var loadImageButtonBackgroundDefault = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/loadimage.png"));  // 默认背景图片
            var loadImageButtonBackgroundHover = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/loadimage2.png"));    // 悬停背景图片

            // 添加加载图片按钮
            Button btnLoadImage = new Button
            {
                Text = "LOAD IMAGE",
                Location = new Point(lblTheme.Location.X + labelWidth + 10, 90),
                Width = 180,
                Height = 30,
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                Font = new Font(customRubikFont.FontFamily, 13),
                TextAlign = ContentAlignment.MiddleCenter, // 文本居中
                BackgroundImage = loadImageButtonBackgroundDefault,  // 默认背景图片
                BackgroundImageLayout = ImageLayout.Stretch
            };
            // 移除按钮的默认边框和内边距
            btnLoadImage.FlatAppearance.BorderSize = 0;
            btnLoadImage.FlatAppearance.MouseOverBackColor = Color.Transparent;
            btnLoadImage.FlatAppearance.MouseDownBackColor = Color.Transparent;
            // 为按钮添加鼠标进入和离开事件，改变按钮背景图片
            btnLoadImage.MouseEnter += (s, e) =>
            {
                btnLoadImage.BackgroundImage = loadImageButtonBackgroundHover;  // 鼠标悬停背景图片
            };

            btnLoadImage.MouseLeave += (s, e) =>
            {
                btnLoadImage.BackgroundImage = loadImageButtonBackgroundDefault; // 鼠标离开背景图片
            };

            // BtnLoadImage_Click opens a file dialog and loads the chosen file through LoadImage.
            btnLoadImage.Click += BtnLoadImage_Click;
            leftPanel.Controls.Add(btnLoadImage); // 添加到左侧面板

            // 添加预览标签
            Label lblPreview = new Label
            {
                Text = "Processed Image",
                ForeColor = Color.White,
                Font = new Font(customFont.FontFamily, 10, FontStyle.Bold),
                BackColor = Color.Transparent,
                Location = new Point(27, 139),
                AutoSize = true // 标签宽度根据文本内容自适应
            };
            leftPanel.Controls.Add(lblPreview); // 添加到左侧面板

            Label lblPreviewText2 = new Label
            {
                Text = "80px X 160px",
                ForeColor = Color.White,
                Font = new Font(customFont.FontFamily, 10, FontStyle.Bold),
                BackColor = Color.Transparent,
                Location = new Point(49, 155),
                AutoSize = true // 标签宽度根据文本内容自适应
            };
            leftPanel.Controls.Add(lblPreviewText2); // 添加到左侧面板

            // 添加预览框
            previewBox = new PictureBox
            {
                Location = new Point(lblTheme.Location.X + labelWidth + 60, lblPreview.Location.Y),
                Width = 80,
                Height = 160,
                BorderStyle = BorderStyle.None,
                BackColor = Color.White
            };
            // PreviewBox_Paint draws a gray border until an image is loaded through the button,
            // after which BtnLoadImage_Click swaps it for a green one.
            previewBox.Paint += PreviewBox_Paint; // 添加边框绘制
            leftPanel.Controls.Add(previewBox); // 添加到左侧面板

            // 加载上传按钮的图片
            var uploadImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "./Images/1x/upload.png"));

            // 上传按钮
            btnUpload = new Button
            {
                Text = "",
                Width = 180,
                Height = 30,
                BackColor = Color.Transparent,  // 设置背景色为透明
                FlatStyle = FlatStyle.Flat,
                ForeColor = Color.White , 
                Font = customRubikFont ,
                BackgroundImage = uploadImage,  // 设置按钮的背景图片
                BackgroundImageLayout = ImageLayout.Stretch,  // 图片填充整个按钮区域
            };
            // 去掉按钮的边框
            btnUpload.FlatAppearance.BorderSize = 0;
            btnUpload.FlatAppearance.MouseOverBackColor = Color.Transparent;
            btnUpload.FlatAppearance.MouseDownBackColor = Color.Transparent;
            // Text stays empty, so the caption drawn by the Paint handler below is the only text
            // on the button.
            btnUpload.TabStop = false;

            // 绘制圆角矩形
            btnUpload.Paint += (s, e) =>
            {
                // 设置高质量绘图
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                // 完全清除默认绘制
                e.Graphics.Clear(leftPanel.BackColor);

                // 绘制圆角背景
                int radius = 15;
                // The whole button surface is repainted in order: cleared to the panel color, path
                // filled, background image stretched over the full 180x30 area, then UPLOAD drawn
                // on top. A new Font is created and disposed on each paint.
                using (var path = new System.Drawing.Drawing2D.GraphicsPath())
                {
                    // 创建圆角路径
                    path.AddArc(0, 0, radius, radius, 180, 90);
                    path.AddArc(btnUpload.Width - radius, 0, radius, radius, 270, 90);
                    path.AddArc(btnUpload.Width - radius, btnUpload.Height - radius, radius, radius, 0, 90);
                    path.AddArc(0, btnUpload.Height - radius, radius, radius, 90, 90);
                    path.CloseFigure();

                    // 先填充背景
                    using (var bgBrush = new SolidBrush(leftPanel.BackColor))
                    {
                        e.Graphics.FillPath(bgBrush, path);
                    }

                    // 伸展图片绘制到按钮区域
                    if (btnUpload.BackgroundImage != null)
                    {
                        e.Graphics.DrawImage(
                            btnUpload.BackgroundImage,
                            new Rectangle(0, 0, btnUpload.Width, btnUpload.Height),
                            new Rectangle(0, 0, btnUpload.BackgroundImage.Width, btnUpload.BackgroundImage.Height),
                            GraphicsUnit.Pixel
                        );
                    }

                    // 绘制文本
                    string text = "UPLOAD";
                    using (var textBrush = new SolidBrush(btnUpload.ForeColor))
                    using (var textFont = new Font(customRubikFont.FontFamily, 13))
                    {
                        // Centering uses the measured caption size, with the caption starting at
                        // (180 - width) / 2 and (30 - height) / 2.
                        SizeF textSize = e.Graphics.MeasureString(text, textFont);
                        e.Graphics.DrawString(text, textFont, textBrush,
                            (btnUpload.Width - textSize.Width) / 2,
                            (btnUpload.Height - textSize.Height) / 2);
                    }
                }

            };

            // 鼠标悬停时改变字体颜色
            btnUpload.MouseEnter += (s, e) =>
            {
                // 保持背景图片不变，只改变字体颜色
                btnUpload.ForeColor = Color.FromArgb(93, 255, 136);
                // Invalidate is needed because the caption color is read from ForeColor only
                // inside the custom Paint handler.
                btnUpload.Invalidate();
            };

            btnUpload.MouseLeave += (s, e) =>
            {
                // 恢复默认颜色
                btnUpload.ForeColor = Color.White;
                // Same repaint as on enter, now with the caption back to white.
                btnUpload.Invalidate();
            };

            // Centered in the 420-wide panel: (420 - 180) / 2 = 120, at y = 360 above the panel's
            // 426-pixel bottom.
            btnUpload.Location = new Point((leftPanel.Width - btnUpload.Width) / 2, 360);
            btnUpload.Click += BtnUpload_Click;
            // The crop frame set next, (10, 10, 350, 700), lasts only until an image loads, when
            // AdjustCropAreaForResolution centers the frame in pictureBox.
            leftPanel.Controls.Add(btnUpload); // 添加到左侧面板

            // 初始裁剪区域
            cropArea = new Rectangle(10, 10, 350, 700); // 假设裁剪区域的宽度为 350，高度为 700

        }

        /// <summary>
        /// Corner radii are a percentage of each side, so corners are elliptical on a non-square
        /// control. For pictureBox at 3%, the radii are (int)(530 * 0.03) = 15 and (int)(705 *
        /// 0.03) = 21. The path stays referenced by the Paint handler, which strokes the same
        /// outline on each paint.
        /// </summary>
        private void SetRoundedCorners(Control control, float cornerRadiusPercentage)
        {
            // 将圆角半径设置为控件尺寸的百分比
            int cornerRadiusX = (int)(control.Width * (cornerRadiusPercentage / 100)); 
            int cornerRadiusY = (int)(control.Height * (cornerRadiusPercentage / 100));
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            path.AddArc(0, 0, cornerRadiusX, cornerRadiusY, 180, 90);
            path.AddArc(control.Width - cornerRadiusX, 0, cornerRadiusX, cornerRadiusY, 270, 90);
            path.AddArc(control.Width - cornerRadiusX, control.Height - cornerRadiusY, cornerRadiusX, cornerRadiusY, 0, 90);
            path.AddArc(0, control.Height - cornerRadiusY, cornerRadiusX, cornerRadiusY, 90, 90);
            path.CloseFigure();
            control.Region = new Region(path);


            // 绘制带有透明效果的边框
            control.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (Pen pen = new Pen(Color.Black, 2)) // 边框颜色
                {
                    e.Graphics.DrawPath(pen, path); // 绘制边框
                }
            };
        }

        private void overlayPanel_Paint(object sender, PaintEventArgs e)
        {
            // 绘制透明背景
            e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(0, 0, 0, 0)), e.ClipRectangle);
        }

        private void ApplyButtonStyle(Button button)
        {
            // 设置按钮样式
            button.BackColor = Color.FromArgb(25, 25, 25); // 背景色
            button.ForeColor = Color.White; // 文字颜色
            button.FlatStyle = FlatStyle.Flat;

            // 设置边框效果
            button.FlatAppearance.BorderColor = Color.FromArgb(112, 112, 112);
            button.FlatAppearance.BorderSize = 1;

            // 按钮悬浮效果
            button.MouseEnter += (s, e) =>
            {
                button.ForeColor = Color.FromArgb(93, 255, 136);
                button.FlatAppearance.BorderColor = Color.FromArgb(93, 255, 136); // 边框变为绿色
            };
            button.MouseLeave += (s, e) =>
            {
                button.ForeColor = Color.White;
                button.FlatAppearance.BorderColor = Color.FromArgb(112, 112, 112); // 边框恢复灰色
            };

            // 添加圆角效果
            ApplyRoundedCorners(button);
        }

        private void ApplyRoundedCorners(Button button)
        {
            button.FlatStyle = FlatStyle.Flat;
            button.FlatAppearance.BorderSize = 1; // 设置边框宽度

            // 移除黑色背景，设置透明背景
            button.Region = new Region(new GraphicsPath());
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddArc(0, 0, 10, 10, 180, 90);  // 左上角
                path.AddArc(button.Width - 10, 0, 10, 10, 270, 90);  // 右上角
                path.AddArc(button.Width - 10, button.Height - 10, 10, 10, 0, 90);  // 右下角
                path.AddArc(0, button.Height - 10, 10, 10, 90, 90);  // 左下角
                path.CloseAllFigures();
                button.Region = new Region(path);
            }
        }

        private void OnRecommendedImageSelected(string imageUrl)
        {
            try
            {
                // 检查是否是URL
                if (imageUrl.StartsWith("http") || imageUrl.StartsWith("https"))
                {
                    using (HttpClient client = new HttpClient())
                    {
                        byte[] imageData = client.GetByteArrayAsync(imageUrl).Result;
                        using (MemoryStream ms = new MemoryStream(imageData))
                        {
                            originalImage = Image.FromStream(ms);
                        }
                    }
                }
                else
                {
                    originalImage = Image.FromFile(imageUrl);
                }

                // 重置缩放因子并计算基于设备比例的裁剪区域和预览区域
                zoomFactor = 1.0f;
                CalculateCropArea();
                UpdatePreviewWithCrop();  // 同步更新预览

                btnUpload.Enabled = true;
                pictureBox.Invalidate();

            }
            catch (Exception ex)
            {
                MessageBox.Show("选中推荐图片时发生错误: " + ex.Message);
            }
        }
        private void CalculateCropArea()
        {
            // 获取屏幕分辨率比例
            int screenWidth = Screen.PrimaryScreen.Bounds.Width;
            int screenHeight = Screen.PrimaryScreen.Bounds.Height;
            float screenRatio = (float)screenWidth / screenHeight;

            // 初始缩放比例为1
            float adjustedZoomFactor = 1.0f;

            // 对于宽高比小于 1.77 的屏幕，逐渐缩小裁剪区域和预览区域，以确保适应窗口
            if (screenRatio < 1.77f)
            {
                float minZoom = 0.9f; // 裁剪区域的最小缩放比例
                adjustedZoomFactor = Math.Max(screenRatio / 1.77f, minZoom); // 保底比例为 0.9
            }

            // 应用缩放因子到裁剪区域和预览区域
            int cropWidth = (int)(350 * adjustedZoomFactor);
            int cropHeight = (int)(700 * adjustedZoomFactor);
            cropArea = new Rectangle(
                (pictureBox.Width - cropWidth) / 2,
                (pictureBox.Height - cropHeight) / 2,
                cropWidth,
                cropHeight
            );
        }


        /// <summary>
        /// A one-shot timer re-enables the button after the delay, then stops and disposes itself
        /// on its first tick. The local name hides the form's timer field, so the 100 ms repaint
        /// timer is untouched. seconds must be positive, since a Timer rejects a zero Interval.
        /// </summary>
        public void DisableUploadButtonForSeconds(int seconds)
        {
            btnUpload.Enabled = false;
            // 创建计时器
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = seconds * 1000; // 设置禁用时间为参数指定的秒数
            timer.Tick += (s, e) =>
            {
                btnUpload.Enabled = true; // 禁用时间结束后重新启用按钮
                timer.Stop(); // 停止计时器
                timer.Dispose(); // 释放资源
            };
            timer.Start(); // 启动计时器
        }
        /// <summary>
        /// Decodes the file, caps it to 1920x1080, enlarges it to at least 350x700, then centers it
        /// at zoom 1 and recomputes the crop frame and the preview. Errors after the path check are
        /// caught and shown as a message box.
        /// </summary>
        private void LoadImage(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
            {
                // This is thrown before the try block, so the constructor and BtnLoadImage_Click get
                // the exception instead of the message box.
                throw new ArgumentException("Invalid image path or file does not exist.");
            }
            try
            {
                // 加载原始图片
                using (Image img = Image.FromFile(imagePath))
                {
                    // The previous picture is released once the new file has decoded.
                    originalImage?.Dispose();
                    originalImage = null;
                    // img is the decoded file image and is disposed at the end of this using.
                    int imgWidth = img.Width;
                    int imgHeight = img.Height;

                    // 如果图片尺寸大于 1920x1080，进行压缩
                    if (imgWidth > 1920 || imgHeight > 1080)
                    {
                        double widthRatio = 1920.0 / imgWidth;
                        double heightRatio = 1080.0 / imgHeight;
                        // The smaller ratio keeps the aspect ratio while fitting both limits. For
                        // example, 3840x2160 gives 0.5 and 0.5, so the result is 1920x1080.
                        double resizeRatio = Math.Min(widthRatio, heightRatio);

                        int newWidth = (int)(imgWidth * resizeRatio);
                        int newHeight = (int)(imgHeight * resizeRatio);

                        Bitmap resizedImage = new Bitmap(newWidth, newHeight);
                        using (Graphics gr = Graphics.FromImage(resizedImage))
                        {
                            gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            gr.CompositingQuality = CompositingQuality.HighQuality;
                            gr.SmoothingMode = SmoothingMode.HighQuality;
                            gr.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            gr.DrawImage(img, 0, 0, newWidth, newHeight);
                        }

                        originalImage = resizedImage; // 替换为压缩后的图片
                    }
                    else
                    {
                        // Small files are copied too, so originalImage never refers to the file
                        // image disposed by the using. Image.FromFile holds the file open while
                        // that image lives.
                        originalImage = new Bitmap(img); // 原始图片
                    }
                }

                // 获取压缩后的尺寸
                int width = originalImage.Width;
                int height = originalImage.Height;

                // 如果尺寸小于最小阈值，调整为最小阈值
                if (width < 350 || height < 700)
                {
                    float minRatioWidth = 350.0f / width;
                    float minRatioHeight = 700.0f / height;
                    // The larger ratio makes both sides reach their minimum. For 300x400 that is
                    // max(1.17, 1.75) = 1.75, giving 525x700. The two resizes run in sequence:
                    // 3840x960 first becomes 1920x480 and then 2800x700, so the 1920x1080 cap no
                    // longer holds after this step.
                    float scale = Math.Max(minRatioWidth, minRatioHeight);

                    width = (int)(width * scale);
                    height = (int)(height * scale);

                    Bitmap resizedImage = new Bitmap(width, height);
                    using (Graphics gr = Graphics.FromImage(resizedImage))
                    {
                        gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        gr.CompositingQuality = CompositingQuality.HighQuality;
                        gr.SmoothingMode = SmoothingMode.HighQuality;
                        gr.DrawImage(originalImage, 0, 0, width, height);
                    }
                    // The old copy is disposed only after the enlarged copy has been drawn from
                    // it.
                    originalImage.Dispose();
                    originalImage = resizedImage; // 替换为调整后的图片
                }

                zoomFactor = 1.0f;
                // Centering at zoom 1 uses the final size: for 525x700, (530 - 525) / 2 = 2 and
                // (705 - 700) / 2 = 2. Images larger than the canvas get negative offsets, which
                // shows their middle.
                imageOffsetX = (pictureBox.Width - width) / 2;
                imageOffsetY = (pictureBox.Height - height) / 2;

                AdjustCropAreaForResolution(width, height); // 动态调整裁剪区域

                pictureBox.Invalidate();
                UpdatePreviewWithCrop();
                btnUpload.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading image: " + ex.Message);
            }

        }
        /// <summary>
        /// Sizes the crop frame from the primary screen's aspect ratio and centers it in
        /// pictureBox; the image's size plays no part. At 1920x1080 (ratio 1.78) the factor stays
        /// 1, giving 350x700 at (90, 2). At 1920x1200 the factor is 1.6 / 1.77 = 0.904, giving
        /// 316x632 at (107, 36). At 1280x1024, the ratio 1.25 gives 0.71, which is raised to the
        /// 0.9 floor.
        /// </summary>
        private void AdjustCropAreaForResolution(int targetWidth, int targetHeight)
        {
            // 获取屏幕分辨率比例
            int screenWidth = Screen.PrimaryScreen.Bounds.Width;
            int screenHeight = Screen.PrimaryScreen.Bounds.Height;
            float screenRatio = (float)screenWidth / screenHeight;

            // 初始缩放比例为1
            float adjustedZoomFactor = 1.0f;

            // 对于宽高比小于 1.77 的屏幕，逐渐缩小裁剪区域和预览区域，以确保适应窗口
            if (screenRatio < 1.77f)
            {
                // This local minZoom hides the class constant of the same name inside this block.
                // It is only the floor for the crop frame, not for image zoom.
                float minZoom = 0.9f; // 裁剪区域的最小缩放比例
                adjustedZoomFactor = Math.Max(screenRatio / 1.77f, minZoom); // 保底比例为 0.9
            }

            // 应用缩放因子到裁剪区域和预览区域
            int cropWidth = (int)(350 * adjustedZoomFactor);
            int cropHeight = (int)(700 * adjustedZoomFactor);
            cropArea = new Rectangle(
                (pictureBox.Width - cropWidth) / 2,
                (pictureBox.Height - cropHeight) / 2,
                cropWidth,
                cropHeight
            );
        }

        private void SetupMouseEvents()
        {
            pictureBox.MouseDown += PictureBox_MouseDown;
            pictureBox.MouseMove += PictureBox_MouseMove;
            pictureBox.MouseUp += PictureBox_MouseUp;
        }

        // 定时器触发时刷新，并更新虚线偏移
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Steps the offset by 5, wrapping at 20, and then repaints the whole canvas.
            dashOffset = (dashOffset + 5) % 20; // 动态虚线的偏移值（流动效果）
            pictureBox.Invalidate(); // 刷新绘制
        }

        /// <summary>
        /// Draws the image at its offset and zoom, then the crop border, the gray veil and the
        /// rotate icon. The veil is four rectangles: full-width bands above and below the frame,
        /// plus left and right pieces spanning only the frame's height, so no area is covered
        /// twice. Without an image the method returns before clearing.
        /// </summary>
        private void PictureBox_Paint(object sender, PaintEventArgs e)
        {
            if (originalImage == null) return;
            // 先清空绘制背景
            e.Graphics.Clear(Color.Black); // 设置黑色背景作为实验窗口与图片间的空白区域

            // The scaled size truncates: a 525-pixel-wide image at zoom 1.1 is drawn (int)577.5 =
            // 577 wide.
            int scaledWidth = (int)(originalImage.Width * zoomFactor);
            int scaledHeight = (int)(originalImage.Height * zoomFactor);
            e.Graphics.DrawImage(originalImage, new Rectangle(imageOffsetX, imageOffsetY, scaledWidth, scaledHeight));

            // 计算裁剪区域对应的原始图片的采样区域
            float sampleX = (cropArea.Left - imageOffsetX) / zoomFactor;
            float sampleY = (cropArea.Top - imageOffsetY) / zoomFactor;
            float sampleWidth = cropArea.Width / zoomFactor;
            float sampleHeight = cropArea.Height / zoomFactor;

            // 限制采样区域不超出图片边界
            sampleX = Math.Max(0, sampleX);
            sampleY = Math.Max(0, sampleY);
            // Clamping keeps the sampled rectangle inside the source, so the border color depends
            // only on image pixels. For example, image offset 100 with frame left 90 at zoom 1
            // gives sampleX = -10, which is raised to 0.
            sampleWidth = Math.Min(originalImage.Width - sampleX, sampleWidth);
            sampleHeight = Math.Min(originalImage.Height - sampleY, sampleHeight);

            // 获取裁剪区域对应的实际图片部分
            RectangleF sampleRect = new RectangleF(sampleX, sampleY, sampleWidth, sampleHeight);

            // 动态计算平均颜色，获取裁剪区域采样点的颜色对比
            Color average = GetAverageColorSample(originalImage, sampleRect);

            // 绘制动态边框（根据平均颜色调整边框颜色）
            using (Pen borderPen = new Pen(GetContrastingColor(average), 3))
            {

                // The pen color follows the frame's average brightness, so the border stays
                // visible over both light and dark images.
                e.Graphics.DrawRectangle(borderPen, cropArea); // 绘制静止边框
            }

            // 绘制裁剪区域之外的遮罩层，确保遮罩区域不影响到实际图片
            using (Brush overlayBrush = new SolidBrush(Color.FromArgb(150, 200, 200, 200))) // 半透明遮罩
            {
                // 上半部分遮罩
                e.Graphics.FillRectangle(overlayBrush, 0, 0, pictureBox.Width, cropArea.Top);
                // 下半部分遮罩
                e.Graphics.FillRectangle(overlayBrush, 0, cropArea.Bottom, pictureBox.Width, pictureBox.Height - cropArea.Bottom);
                // 左半部分遮罩
                e.Graphics.FillRectangle(overlayBrush, 0, cropArea.Top, cropArea.Left, cropArea.Height);
                // 右半部分遮罩
                e.Graphics.FillRectangle(overlayBrush, cropArea.Right, cropArea.Top, pictureBox.Width - cropArea.Right, cropArea.Height);
            }
            // Set on each paint at the canvas's top-right, 30x30 at (530 - 40, 10), for the hit
            // tests in MouseDown and MouseMove.
            rotateButtonArea = new Rectangle(pictureBox.Width - 40, 10, 30, 30);
            if (rotateButtonImage != null)
            {
                e.Graphics.DrawImage(rotateButtonImage, rotateButtonArea);
            }

        }
        // 获取采样区域的平均颜色
        private Color GetAverageColorSample(Image image, RectangleF sampleRect)
        {
            // Shrinks the sample region into a 10x10 bitmap with bilinear filtering, then averages
            // its 100 pixels. Channel sums stay at or below 255 * 100 = 25500, so the int totals
            // cannot overflow. Alpha is not read.
            int sampleSize = 10;  // 采样大小
            using (Bitmap sampleBitmap = new Bitmap(sampleSize, sampleSize)) // 创建一个小的采样位图
            {
                using (Graphics g = Graphics.FromImage(sampleBitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                    // The source rectangle is in image pixels (GraphicsUnit.Pixel), the same units
                    // as the sampleRect computed in PictureBox_Paint.
                    g.DrawImage(image, new Rectangle(0, 0, sampleSize, sampleSize), sampleRect, GraphicsUnit.Pixel);
                }

                // 收集采样区域的像素颜色
                int totalR = 0, totalG = 0, totalB = 0;
                int totalPixels = sampleSize * sampleSize;
                for (int x = 0; x < sampleSize; x++)
                {
                    for (int y = 0; y < sampleSize; y++)
                    {
                        Color pixelColor = sampleBitmap.GetPixel(x, y);
                        totalR += pixelColor.R;
                        totalG += pixelColor.G;
                        totalB += pixelColor.B;
                    }
                }

                // 计算平均颜色
                int avgR = totalR / totalPixels;
                int avgG = totalG / totalPixels;
                int avgB = totalB / totalPixels;
                return Color.FromArgb(avgR, avgG, avgB);
            }
        }


        // 动态计算与平均颜色最亮区分的颜色
        private Color GetContrastingColor(Color color)
        {
            // 计算亮度并返回与之对比的颜色（白色或绿色）
            double luminance = (color.R * 299 + color.G * 587 + color.B * 114) / 1000.0;
            // Weighted luminance on the 0 to 255 scale. An average of (200, 200, 200) gives 200
            // and a green pen. An average of (40, 60, 40) gives (11960 + 35220 + 4560) / 1000 =
            // 51.74 and a white pen.
            return luminance > 128 ? Color.FromArgb(93, 255, 136) : Color.White;  // 返回白色或绿色
        }


        /// <summary>
        /// Left button only. The rotate icon is tested first, so a click on it rotates the image
        /// instead of starting a drag.
        /// </summary>
        private void PictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            // 检查是否点击了旋转按钮
            if (rotateButtonArea.Contains(e.Location))
            {
                // 执行旋转操作
                if (originalImage != null)
                {
                    // RotateFlip turns the bitmap in place and swaps its width and height. The
                    // offsets and crop frame stay the same, so on screen the image turns about its
                    // top-left corner.
                    originalImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    pictureBox.Invalidate();
                    UpdatePreviewWithCrop();
                }
                return;
            }

            // startPoint is the last processed mouse position, not the press point. MouseMove
            // moves the image by the change since that position.
            isDragging = true;
            startPoint = new Point(e.X, e.Y);
        }

        private void PictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            // 检查鼠标是否悬停在按钮上
            if (rotateButtonArea.Contains(e.Location))
            {
                // Swapping happens only on entering or leaving the area, so the two images are
                // exchanged once per transition. Passing the area to Invalidate repaints just the
                // icon.
                if (!isRotateButtonHovered)
                {
                    isRotateButtonHovered = true;
                    var temp = rotateButtonImage;
                    rotateButtonImage = rotateButtonHoverImage;
                    rotateButtonHoverImage = temp;
                    pictureBox.Invalidate(rotateButtonArea);
                }
            }
            else if (isRotateButtonHovered)
            {
                isRotateButtonHovered = false;
                var temp = rotateButtonImage;
                rotateButtonImage = rotateButtonHoverImage;
                rotateButtonHoverImage = temp;
                pictureBox.Invalidate(rotateButtonArea);
            }

            // 拖动处理代码
            if (isDragging && originalImage != null)
            {
                // For example, startPoint (100, 100) and a mouse at (104, 97) move the image 4
                // right and 3 up, and (104, 97) becomes the new start.
                int deltaX = e.X - startPoint.X;
                int deltaY = e.Y - startPoint.Y;

                // 更新图片偏移值
                imageOffsetX += deltaX;
                imageOffsetY += deltaY;

                // 更新鼠标起始点
                startPoint = new Point(e.X, e.Y);

                // 使用异步刷新
                if (!isUpdating)
                {
                    // Offsets change on every move, but the redraw is deferred 20 ms and
                    // coalesced: moves made while isUpdating is true only update the offsets, and
                    // the queued refresh draws the latest state. The continuation runs on a
                    // thread-pool thread, so it reaches the UI through Invoke, where isUpdating is
                    // also cleared.
                    isUpdating = true;
                    Task.Delay(20).ContinueWith(_ =>
                    {
                        pictureBox.Invoke(new Action(() =>
                        {
                            pictureBox.Invalidate();
                            UpdatePreviewWithCrop();
                            isUpdating = false;
                        }));
                    });
                }
            }
        }

        private void PictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The drag ends on left release. The refresh here covers any moves made after the
                // last queued refresh.
                isDragging = false;
                UpdatePreviewWithCrop();  // 拖拽结束后强制刷新一次预览
            }
        }

        /// <summary>
        /// Renders the frame's source region into an 80x160 bitmap that becomes both the preview
        /// image and CroppedImage. An empty cropArea only triggers a warning; the render still
        /// runs.
        /// </summary>
        private void UpdatePreviewWithCrop()
        {
            if (originalImage == null)
            {
                MessageBox.Show("originalImage is null.");
                return;
            }

            if (previewBox == null)
            {
                MessageBox.Show("previewBox is null.");
                return;
            }

            if (cropArea == Rectangle.Empty)
            {
                MessageBox.Show("cropArea is not initialized.");
            }


            // 放大因子计算实际的图像采样区域是通过将裁剪区域的坐标和大小转换为图像的实际像素坐标和区域大小
            // Turns the on-screen crop frame into source-image pixels. The image is drawn at
            // imageOffset and scaled by zoomFactor, so example: frame left 90, offset -30, zoom 2
            // gives sampleX = 120 / 2 = 60, and a width of 350 / 2 = 175 source pixels.
            float sampleX = (cropArea.Left - imageOffsetX) / zoomFactor;
            float sampleY = (cropArea.Top - imageOffsetY) / zoomFactor;
            float sampleWidth = cropArea.Width / zoomFactor;
            float sampleHeight = cropArea.Height / zoomFactor;

            try
            {
                // 创建预览框位图
                Bitmap previewBitmap = new Bitmap(previewBox.Width, previewBox.Height);

                // The frame and the preview are both about 1:2, so the source region maps onto
                // 80x160 without visible stretching. At zoom 1, 350 source pixels shrink to 80.
                using (Graphics g = Graphics.FromImage(previewBitmap))
                {
                    // 设置高质量渲染
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    // 填充背景
                    g.Clear(Color.FromArgb(40, 40, 40));

                    // 确保绘制的区域适应预览框
                    Rectangle drawRect = new Rectangle(0, 0, previewBitmap.Width, previewBitmap.Height);

                    // 裁剪图片，确保不让图片部分超出采样区域
                    g.DrawImage(originalImage, drawRect, sampleX, sampleY, sampleWidth, sampleHeight, GraphicsUnit.Pixel);
                }
                // 更新预览框图片
                previewBox.Image = previewBitmap;

                // 保存裁剪后的图像
                CroppedImage?.Dispose();
                // The new bitmap is shown before the old one is disposed, so previewBox never
                // holds a disposed image. The previous CroppedImage was also the previous preview
                // image.
                CroppedImage = previewBitmap;

                // 更新上传按钮
                  btnUpload.Enabled = true;
                
            }
            catch (Exception ex)
            {
                // 捕获异常，输出错误信息
                Console.WriteLine("Error in UpdatePreviewWithCrop: " + ex.Message);
            }
        }

        /// <summary>
        /// After LoadImage, this handler moves the image to the canvas's top-left instead of
        /// keeping LoadImage's centering, and switches the preview border to green.
        /// </summary>
        private void BtnLoadImage_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp"; // 支持的图片格式
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    currentImagePath = openFileDialog.FileName; // 更新路径
                    LoadImage(currentImagePath); // 加载新图片
                    // LoadImage has reported a file that failed to load; with no image before it,
                    // there is none now.
                    if (originalImage == null) return;

                    // 获取加载后图片的宽和高
                    int width = originalImage.Width;
                    int height = originalImage.Height;

                    // 动态调整裁剪区域
                    AdjustCropAreaForResolution(width, height);


                    // Overrides LoadImage's centering: at zoom 1, the image's top-left corner now
                    // sits at the canvas's top-left.
                    imageOffsetX = 0;
                    imageOffsetY = 0;
                    zoomFactor = 1.0f;
                    // 刷新图片和预览框
                    pictureBox.Invalidate();
                    UpdatePreviewWithCrop(); // 更新预览区域以反映裁剪区域的新位置
                                             // 处理预览框的裁剪
                    previewBox.Paint -= PreviewBox_Paint; // 解绑旧的 Paint 方法
                    // Removing both handlers first leaves exactly one border handler attached,
                    // however many images are loaded. Removing a handler that is not attached, or
                    // the null field on the first load, changes nothing.
                    previewBox.Paint -= loadedPreviewPaint;
                    loadedPreviewPaint = (s, pe) =>
                    {
                        using (Pen borderPen = new Pen(Color.SpringGreen, 2))
                        {
                            borderPen.Alignment = PenAlignment.Inset;
                            // Inset alignment with the rectangle shifted by half the pen width
                            // keeps the 2-pixel border inside the 80x160 box.
                            pe.Graphics.DrawRectangle(borderPen, borderPen.Width / 2, borderPen.Width / 2, previewBox.Width - borderPen.Width, previewBox.Height - borderPen.Width);
                        }
                    };
                    previewBox.Paint += loadedPreviewPaint;
                    previewBox.Invalidate(); // 刷新预览框
                    
                }
            }
        }
        private void PreviewBox_Paint(object sender, PaintEventArgs e)
        {
            // This local previewBox hides the field; it is the control that raised the Paint
            // event.
            var previewBox = sender as PictureBox;
            if (previewBox != null)
            {
                using (Pen borderPen = new Pen(Color.Gray, 2)) // 边框颜色和宽度
                {
                    borderPen.Alignment = PenAlignment.Inset;
                    // 绘制边框
                    e.Graphics.DrawRectangle(borderPen, borderPen.Width / 2, borderPen.Width / 2, previewBox.Width - borderPen.Width, previewBox.Height - borderPen.Width);
                }
            }
        }
        
        /// <summary>
        /// Converts CroppedImage to a file, shows the progress bar, then sends the file to the
        /// chosen page through UpdateProcess. Exceptions show a message box and re-enable the
        /// button.
        /// </summary>
        private void BtnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                btnUpload.Enabled = false;

                // CroppedImage stays null until the first successful preview render.
                if (CroppedImage == null)
                {
                    MessageBox.Show("请先裁剪图片。");
                    return;
                }

                // 保存为 .bin 文件
                string binFilePath = SaveAsRGB565Bin(CroppedImage);

                // SaveAsRGB565Bin returns null after reporting its own error, so a failed
                // conversion skips the upload.
                if (!string.IsNullOrEmpty(binFilePath))
                {
                    // 获取选择的文件位置
                    int imagePosition = imageIntPage;

                    // 显示进度条
                    progressBarUpload.Value = 0;
                    progressBarUpload.Visible = true;
                    // 初始化更新
                    UpdateProcess uploadProcess = new UpdateProcess();

                    // UpdateProgressBar is subscribed before the command is sent, so progress
                    // reported during the call reaches the bar.
                    uploadProcess.Update_Progress_Value += new UpdateProcess.Delegate_Update_Progress_Value(UpdateProgressBar);
                    // 发送 img_upload_cmd，传入文件路径、图片存储的字地址
                    uploadProcess.SendImageUploadCommand(binFilePath, imagePosition);
                    // Re-enabled once SendImageUploadCommand has returned, before the result
                    // dialog opens.
                    btnUpload.Enabled = true;
             
                    // The dialog text comes from Result.UPDATE_STATUS and Result.ERROR as they
                    // stand when SendImageUploadCommand returns. uploadProcess and this form are
                    // also passed to the dialog.
                    FrmCustomMessageBox messageBox = new FrmCustomMessageBox(Result.UPDATE_STATUS ? "Upload Successful！" : "Upload Failed: " + Result.ERROR, uploadProcess, this);
                    messageBox.ShowDialog();

                }
            }
             
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message + "\nStack Trace: " + ex.StackTrace);
                btnUpload.Enabled = true;

            }
        }

        /// <summary>
        /// Public; hides the bar and the percentage label together. Nothing in the upload path
        /// above hides them once they are shown.
        /// </summary>
        public void HideProgressBar()
        {
            progressBarUpload.Visible = false;
            lblProgress.Visible = false;
        }

        // 创建一个方法，将裁剪后的 Bitmap 保存为 .bin 文件
        private string SaveAsRGB565Bin(Bitmap bitmap)
        {
            // Writes pixels row by row from top to bottom, two bytes per pixel, high byte first.
            // An 80x160 crop gives 80 * 160 * 2 = 25600 bytes. A new GUID name per call means each
            // upload writes a separate file in the imagebin folder under the program directory.
            try
            {
                // 创建imagebin路径
                CreateImageBinDirectory();

                // 指定保存路径
                string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "imagebin");
                string binFileName = $"{Guid.NewGuid()}.bin";
                string binFilePath = Path.Combine(folderPath, binFileName);

                using (MemoryStream ms = new MemoryStream())
                {
                    // 遍历每一个像素，转为RGB565格式
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            // 获取当前像素的颜色
                            Color pixelColor = bitmap.GetPixel(x, y);

                            // 转换为16位的RGB565格式
                            ushort rgb565Color = ConvertToRGB565(pixelColor);

                            // 将16位的颜色数据（rgb565Color）转换成两个字节（8位）并按照高字节在前的顺序写入内存流 ms 中。
                            // 将颜色数据写入内存流
                            byte[] buffer = new byte[2];
                            // 高字节右移8位，并进行与255的按位与操作，确保结果在0~255的范围内
                            buffer[0] = (byte)((rgb565Color >> 8) & 0xFF);
                            // High byte first: for 0xFC08 the bytes are FC then 08.
                            buffer[1] = (byte)(rgb565Color & 0xFF);
                            ms.Write(buffer, 0, buffer.Length);
                        }
                    }

                    // 将数据保存为二进制文件
                    File.WriteAllBytes(binFilePath, ms.ToArray());

                    // 返回.bin文件的路径
                    return binFilePath;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存为RGB565格式时发生错误: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Keeps the top 5, 6 and 5 bits of red, green and blue, and drops alpha. For example,
        /// (255, 128, 64) gives r = 31, g = 32, b = 8, and (31 &lt;&lt; 11) | (32 &lt;&lt; 5) | 8 =
        /// 0xFC08.
        /// </summary>
        private ushort ConvertToRGB565(Color color)
        {
            int r = color.R >> 3; // 5 位红色
            int g = color.G >> 2; // 6 位绿色
            int b = color.B >> 3; // 5 位蓝色
            return (ushort)((r << 11) | (g << 5) | b);
        }

        /// <summary>
        /// Steps zoomFactor by zoomIncrement and keeps the image point under the cursor still. It
        /// then centers or clamps the offsets on each axis and refreshes the canvas and preview.
        /// The SizeAll cursor shows during the zoom and is reset 100 ms later.
        /// </summary>
        private void PictureBox_MouseWheel(object sender, MouseEventArgs e)
        {
            if (originalImage == null) return;

            pictureBox.Cursor = Cursors.SizeAll;

            // 缩放因子计算
            int mouseX = e.X;
            int mouseY = e.Y;

            float prevZoomFactor = zoomFactor;
            // The limits are tested before stepping, so the result can pass maxZoom by less than
            // one step. For example, 4.99 plus 0.15 gives 5.14, after which zooming in is refused.
            // A zero Delta changes nothing and returns below.
            if (e.Delta > 0 && zoomFactor < maxZoom)
                zoomFactor += zoomIncrement;
            else if (e.Delta < 0 && zoomFactor > minZoom)
                zoomFactor -= zoomIncrement;

            // 检查是否缩放
            if (prevZoomFactor == zoomFactor)
            {
                // Reached only when neither branch changed the zoom.
                pictureBox.Cursor = Cursors.Default; // 缩放无效时恢复默认光标
                return;
            }

            // 缩放后重新计算图片区域
            int scaledWidth = (int)(originalImage.Width * zoomFactor);
            int scaledHeight = (int)(originalImage.Height * zoomFactor);

            // 保持鼠标位置为缩放中心
            float offsetRatioX = (mouseX - imageOffsetX) / prevZoomFactor;
            // offsetRatio is the image-pixel coordinate under the cursor at the old zoom; putting
            // it back under the cursor at the new zoom keeps that point still. For example, with
            // cursor x 265, offset 0 and zoom going from 1 to 1.1, the new offset is 265 -
            // (int)291.5 = -26.
            float offsetRatioY = (mouseY - imageOffsetY) / prevZoomFactor;

            imageOffsetX = mouseX - (int)(offsetRatioX * zoomFactor);
            imageOffsetY = mouseY - (int)(offsetRatioY * zoomFactor);

            // 调整 imageOffsetX 和 imageOffsetY，避免图片前景边缘溢出
            int pictureBoxWidth = pictureBox.Width;
            int pictureBoxHeight = pictureBox.Height;

            // 如果缩放后图片尺寸小于 pictureBox 尺寸，则调整 imageOffsetX/Y 使图片居中
            if (scaledWidth < pictureBoxWidth)
            {
                // An axis smaller than the canvas is centered, which overrides the cursor
                // anchoring on that axis.
                imageOffsetX = (pictureBoxWidth - scaledWidth) / 2;
            }
            else
            {
                // Otherwise the offset is kept between canvas size minus scaled size and 0, so the
                // image covers the canvas on that axis. For a 1584-wide image the range is -1054
                // to 0, and -26 stays.
                imageOffsetX = Math.Min(0, Math.Max(imageOffsetX, pictureBoxWidth - scaledWidth));
            }

            if (scaledHeight < pictureBoxHeight)
            {
                imageOffsetY = (pictureBoxHeight - scaledHeight) / 2;
            }
            else
            {
                imageOffsetY = Math.Min(0, Math.Max(imageOffsetY, pictureBoxHeight - scaledHeight));
            }

            // 刷新图像
            pictureBox.Invalidate();
            UpdatePreviewWithCrop(); // 同步更新预览框

            // The continuation runs on the thread pool, where InvokeRequired is true once the
            // handle exists, so the cursor is reset through Invoke.
            Task.Delay(100).ContinueWith(t =>
            {
                if (pictureBox.InvokeRequired)
                {
                    pictureBox.Invoke(new Action(() => pictureBox.Cursor = Cursors.Default)); // 预览区域恢复默认光标
                }
                else
                {
                    pictureBox.Cursor = Cursors.Default;
                }
            });
        }

        /// <summary>
        /// Called from upload progress reports, possibly on another thread. Both branches set the
        /// bar, the percentage text and the label's visibility. Value must lie within the bar's
        /// Minimum and Maximum, 0 to 100 unless changed, or the setter throws.
        /// </summary>
        private void UpdateProgressBar(int progressValue)
        {
            if (progressBarUpload.InvokeRequired)
            {
                progressBarUpload.Invoke(new Action(() =>
                {
                    progressBarUpload.Value = progressValue; // 更新进度条的值
                    lblProgress.Text = $"{progressValue}%";  // 更新文本
                    lblProgress.Visible = true; // 确保进度文本可见

                }));
            }
            else
            {
                progressBarUpload.Value = progressValue; // 更新进度条的值
                lblProgress.Text = $"{progressValue}%";  // 更新文本
                lblProgress.Visible = true; // 确保进度文本可见
            }
        }

        // 在程序目录下创建imagebin目录
        private void CreateImageBinDirectory()
        {
            // Same folder path that SaveAsRGB565Bin builds. The folder must exist before
            // File.WriteAllBytes writes into it.
            string directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "imagebin");

            // 检查目录是否存在，如果不存在则创建
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// The base call runs first, raising FormClosing while everything still exists. Afterwards,
        /// fonts, images, the repaint timer and CroppedImage are disposed and their fields set to
        /// null.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            // 清理字体资源
            if (customFont != null)
            {
                customFont.Dispose();
                customFont = null;
            }
            if (customRubikFont != null)
            {
                customRubikFont.Dispose();
                customRubikFont = null;
            }
            if (privateFonts != null)
            {
                privateFonts.Dispose();
                privateFonts = null;
            }
            if (rubikFonts != null)
            {
                rubikFonts.Dispose();
                rubikFonts = null;
            }

            // 清理图片资源
            if (originalImage != null)
            {
                originalImage.Dispose();
                originalImage = null;
            }

            // 清理旋转按钮图片资源
            if (rotateButtonImage != null)
            {
                rotateButtonImage.Dispose();
                rotateButtonImage = null;
            }

            if (rotateButtonHoverImage != null)
            {
                rotateButtonHoverImage.Dispose();
                rotateButtonHoverImage = null;
            }

            // 删除临时字体文件
            try
            {
                // Deletes the temp font files written by the constructor. The empty catch ignores
                // any failure, such as a file that is still open.
                string fontPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FuturaBookBT.ttf");
                string rubikPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RubikRegular.ttf");

                if (System.IO.File.Exists(fontPath))
                    System.IO.File.Delete(fontPath);
                if (System.IO.File.Exists(rubikPath))
                    System.IO.File.Delete(rubikPath);
            }
            catch { }

            // 其他资源清理
            if (timer != null)
            {
                // Stops the 100 ms repaints of pictureBox.
                timer.Stop();
                timer.Dispose();
                timer = null;
            }

            if (CroppedImage != null)
            {
                // CroppedImage is also previewBox's image, so disposing it here frees the bitmap
                // the preview shows.
                CroppedImage.Dispose();
                CroppedImage = null;
            }
        }
    /// <summary>
    /// Colors for the theme menu's professional renderer. The green highlight matches the hover
    /// color each item sets on itself, item borders are hidden, and the drop-down background is
    /// white.
    /// </summary>
    public class CustomMenuColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected
        {
            get { return Color.FromArgb(93, 255, 136); } // 悬停时的绿色背景
        }

        public override Color MenuItemBorder
        {
            get { return Color.Transparent; } // 去掉菜单项边框
        }

        public override Color ToolStripDropDownBackground
        {
            get { return Color.White; } // 菜单背景颜色为白色
        }
    }

    }
}
