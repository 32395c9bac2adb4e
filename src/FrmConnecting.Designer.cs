namespace EllaLix
{
    partial class FrmConnecting
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // The memory font goes once the controls that use it are gone.
            if (disposing)
            {
                pfc.Dispose();
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(fontBuffer);
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmConnecting));
            this.LblSearching = new System.Windows.Forms.Label();
            this.TmrClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // LblSearching
            // 
            this.LblSearching.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.LblSearching.BackColor = System.Drawing.Color.Transparent;
            this.LblSearching.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblSearching.ForeColor = System.Drawing.Color.Black;
            this.LblSearching.Location = new System.Drawing.Point(60, 54);
            this.LblSearching.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.LblSearching.Name = "LblSearching";
            this.LblSearching.Size = new System.Drawing.Size(181, 22);
            this.LblSearching.TabIndex = 34;
            this.LblSearching.Text = "Searching Device";
            this.LblSearching.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // TmrClose
            // 
            this.TmrClose.Tick += new System.EventHandler(this.TmrClose_Tick);
            // 
            // FrmConnecting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(25, 25, 25);
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(300, 200);
            this.Controls.Add(this.LblSearching);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmConnecting";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmConnecting_FormClosing);
            this.Load += new System.EventHandler(this.FrmConnecting_Load);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label LblSearching;
        private System.Windows.Forms.Timer TmrClose;
    }
}
