/*
 * Shows a borderless, topmost 300×200 form with a status label and an animated GIF, and closes it
 * on its own. On load it copies an embedded font resource into unmanaged memory for the label and
 * starts a timer that polls a shared static flag. It also loads the GIF from the application
 * folder. Each frame change from ImageAnimator invalidates the form, so OnPaint draws the current
 * frame. The form closes when the flag is set, or one second after SetStatus receives "SUCCESS".
 * Dispose frees the font collection and its buffer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using EllaLix.Properties;

namespace EllaLix
{
    public class FrmImageConnecting : Form
    {
        private IntPtr fontBuffer;

        private Image m_imgImage;

        private EventHandler m_evthdlAnimator;

        private IContainer components = null;

        private Label LblSearching;

        private PrivateFontCollection pfc = new PrivateFontCollection();

        private System.Windows.Forms.Timer TmrClose;

        public FrmImageConnecting()
        {
            InitializeComponent();
            StyleSet();
        }

        public FrmImageConnecting(Form parentForm)
        {
            InitializeComponent();
            StyleSet();
            StartPosition = FormStartPosition.Manual;
            // Centres on the parent: a parent at Left 100 and 900 wide, with this form 300 wide,
            // gives Left = 100 + 300 = 400.
            Left = parentForm.Left + (parentForm.Width - Width) / 2;
            Top = parentForm.Top + (parentForm.Height - Height) / 2;
        }

        public FrmImageConnecting(int left, int top)
        {
            InitializeComponent();
            StyleSet();
            // Centres inside a fixed 900×500 area at (left, top); a 300-wide form gets Left = left
            // + 300. StartPosition is already Manual from InitializeComponent, so these values
            // hold.
            Left = left + (900 - Width) / 2;
            Top = top + (500 - Height) / 2;
        }

        private void StyleSet()
        {
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // The same handler is passed to Animate and StopAnimate.
            m_evthdlAnimator = OnImageAnimate;
        }

        public void SetStatus(string message, Color color, float fontSize)
        {
            LblSearching.Text = message;
            LblSearching.ForeColor = color;
            // Replaces the memory font set on load with Arial, sized in pixels.
            LblSearching.Font = new Font("Arial", fontSize, FontStyle.Bold, GraphicsUnit.Pixel);
            // Only an exact, case-sensitive "SUCCESS" schedules the delayed close.
            if (message == "SUCCESS")
            {
                Task.Run(async delegate
                {
                    await Task.Delay(1000);
                    // The delay runs on a pool thread, so Close must be marshalled back to the UI
                    // thread, unless the timer has closed the form meanwhile.
                    if (!IsDisposed) Invoke((Action)delegate
                    {
                        Close();
                    });
                });
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            Console.WriteLine("FrmImageConnecting 正在关闭");
            base.OnFormClosing(e);
        }

        private void FrmImageConnecting_Load(object sender, EventArgs e)
        {
            byte[] fontRegular = Resources.FontRegular;
            // The font data must stay allocated while pfc uses it, so the buffer is kept in a
            // field and freed when the form is disposed.
            fontBuffer = Marshal.AllocCoTaskMem(fontRegular.Length);
            Marshal.Copy(fontRegular, 0, fontBuffer, fontRegular.Length);
            pfc.AddMemoryFont(fontBuffer, fontRegular.Length);
            // Families[0] is the one family added from the resource.
            LblSearching.Font = new Font(pfc.Families[0], 16f, FontStyle.Regular, GraphicsUnit.Pixel, 0);
            // The timer starts polling only after the font is in place; no Interval is set, so it
            // ticks at the WinForms default.
            TmrClose.Enabled = true;
        }

        private void FrmImageConnecting_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_imgImage != null)
            {
                // Animation stops before the image is disposed, so the animator stops working with
                // it.
                StopAnimate();
                m_imgImage.Dispose();
                m_imgImage = null;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_imgImage != null)
            {
                // UpdateFrames moves the image to the frame the animator marked as due. That frame
                // is then stretched into the fixed 160×13 box at (70, 110).
                UpdateImage();
                e.Graphics.DrawImage(m_imgImage, new Rectangle(70, 110, 160, 13));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Image.FromFile throws if the GIF is missing from the images folder under the startup
            // path.
            m_imgImage = Image.FromFile(Application.StartupPath + "/images/connecting.gif");
            BeginAnimate();
        }

        private void BeginAnimate()
        {
            // CanAnimate is false for single-frame images, so those are only drawn, never
            // animated.
            if (m_imgImage != null && ImageAnimator.CanAnimate(m_imgImage))
            {
                ImageAnimator.Animate(m_imgImage, m_evthdlAnimator);
            }
        }

        private void StopAnimate()
        {
            if (m_imgImage != null && ImageAnimator.CanAnimate(m_imgImage))
            {
                ImageAnimator.StopAnimate(m_imgImage, m_evthdlAnimator);
            }
        }

        private void UpdateImage()
        {
            if (m_imgImage != null && ImageAnimator.CanAnimate(m_imgImage))
            {
                ImageAnimator.UpdateFrames(m_imgImage);
            }
        }

        private void OnImageAnimate(object sender, EventArgs e)
        {
            // Each frame change triggers a repaint, and OnPaint then picks up the new frame.
            Invalidate();
        }

        private void TmrClose_Tick(object sender, EventArgs e)
        {
            if (Result.CLOSE_CONNECTING_FORM)
            {
                // The timer is disabled before Close, so later ticks cannot close the form again.
                TmrClose.Enabled = false;
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // The memory font goes once the controls that use it are gone.
            if (disposing)
            {
                // The collection is disposed before its backing memory is freed.
                pfc.Dispose();
                Marshal.FreeCoTaskMem(fontBuffer);
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            LblSearching = new System.Windows.Forms.Label();
            TmrClose = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            LblSearching.Anchor = System.Windows.Forms.AnchorStyles.Top;
            LblSearching.BackColor = System.Drawing.Color.Transparent;
            LblSearching.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f);
            LblSearching.ForeColor = System.Drawing.Color.Black;
            LblSearching.Location = new System.Drawing.Point(38, 51);
            LblSearching.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            LblSearching.Name = "LblSearching";
            LblSearching.Size = new System.Drawing.Size(218, 22);
            LblSearching.TabIndex = 34;
            LblSearching.Text = "Searching for PUREMAX";
            LblSearching.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            TmrClose.Tick += new System.EventHandler(TmrClose_Tick);
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            ClientSize = new System.Drawing.Size(300, 200);
            Controls.Add(LblSearching);
            DoubleBuffered = true;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "FrmImageConnecting";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            TopMost = true;
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(FrmImageConnecting_FormClosing);
            Load += new System.EventHandler(FrmImageConnecting_Load);
            ResumeLayout(false);
        }
    }
}
