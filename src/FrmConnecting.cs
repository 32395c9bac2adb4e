/*
 * Shows a borderless, topmost "Searching Device" splash with an animated GIF and closes itself
 * once Result.CLOSE_CONNECTING_FORM is true, checked on each TmrClose tick. The label font comes
 * from an embedded font loaded into memory on Load. The GIF is read in OnLoad; each frame change
 * invalidates the form, and OnPaint advances and draws the current frame.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EllaLix
{
    public partial class FrmConnecting : Form
    {
        Image    m_imgImage;
        EventHandler   m_evthdlAnimator;

        IntPtr fontBuffer;

        System.Drawing.Text.PrivateFontCollection pfc = new System.Drawing.Text.PrivateFontCollection();

        public FrmConnecting()
        {
            InitializeComponent();
            StyleSet();
        }

        public FrmConnecting(int left, int top)
        {
            InitializeComponent();
            StyleSet();
            // Centres the form in a 900 by 500 area starting at left, top; with the 300 by 200
            // designer size and left 100, Left becomes 100 + 300 = 400.
            this.Left = left + (900 - this.Width) / 2;
            this.Top = top + (500 - this.Height) / 2;
        }

        private void StyleSet()
        {
            // 컨트롤 깜박임 방지
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            m_evthdlAnimator = new EventHandler(this.OnImageAnimate);
        }

        private void FrmConnecting_Load(object sender, EventArgs e)
        {
            byte[] fontData = Properties.Resources.FontRegular;

            // The memory font data must stay at this address while the collection uses it, so the
            // buffer is kept in a field and freed only when the form is disposed.
            fontBuffer = Marshal.AllocCoTaskMem(fontData.Length);
            Marshal.Copy(fontData, 0, fontBuffer, fontData.Length);

            pfc.AddMemoryFont(fontBuffer, fontData.Length);

            // Families[0] is the first family of the loaded font; the size is given in pixels.
            LblSearching.Font = new Font(pfc.Families[0], 16, FontStyle.Regular, GraphicsUnit.Pixel, 0);

            TmrClose.Enabled = true;
        }

        private void FrmConnecting_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_imgImage != null)
            {
                // The animator is stopped before the image is disposed, so it no longer steps
                // frames of a disposed image.
                this.StopAnimate();
                m_imgImage.Dispose();
                m_imgImage = null;
            }               
        }

        protected override void OnPaint(PaintEventArgs e)    
        {
            base.OnPaint(e) ;

            if (m_imgImage != null)
            {
                // UpdateFrames moves the image to the frame the animator has reached, so the drawn
                // frame follows the animation.
                this.UpdateImage();
                e.Graphics.DrawImage(m_imgImage, new Rectangle(70, 110, 160, 13));           
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // base.OnLoad raises Load, so FrmConnecting_Load runs before the GIF is read.
            base.OnLoad(e);

            m_imgImage = System.Drawing.Image.FromFile(Application.StartupPath + "/images/connecting.gif"); 

            this.BeginAnimate();
        }

        private void BeginAnimate()
        {
            if (m_imgImage == null)
                return;

            if (ImageAnimator.CanAnimate(m_imgImage))
            {                    
                ImageAnimator.Animate(m_imgImage, m_evthdlAnimator);
            }             
        }

        private void StopAnimate()
        {
            if (m_imgImage == null)
                return;

            if (ImageAnimator.CanAnimate(m_imgImage))
            {
                ImageAnimator.StopAnimate(m_imgImage, m_evthdlAnimator);
            }                     
        }

        private void UpdateImage()
        {
            if( m_imgImage == null )
                return;

            if (ImageAnimator.CanAnimate(m_imgImage))
            {
                ImageAnimator.UpdateFrames(m_imgImage);
            }               
        }

        private void OnImageAnimate(object sender, System.EventArgs e)
        {
            // Called on each frame change; the repaint this requests draws the new frame.
            this.Invalidate();
        }

        private void TmrClose_Tick(object sender, EventArgs e)
        {
            if (Result.CLOSE_CONNECTING_FORM)
            {
                // The timer is stopped first so no further tick calls Close on a closing form.
                TmrClose.Enabled = false;
                this.Close();
            }
        }
    }
}
