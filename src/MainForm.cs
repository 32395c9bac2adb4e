/*
 * Builds a full-screen, borderless black window with a title and three panels. The left panel
 * holds theme-slot selection, image loading, a preview box and an upload button; the middle panel
 * is green; the right panel shows a four-step guide. Every size and position is computed once in
 * the constructor from the primary screen's pixel bounds, and no anchoring is set, so the layout
 * stays fixed after creation.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EllaLix
{
    public class MainForm : Form
    {
        public MainForm()
        {
            this.WindowState = FormWindowState.Maximized;
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackColor = Color.Black;

            // Get screen dimensions
            int screenWidth = Screen.PrimaryScreen.Bounds.Width;
            // On a 1920x1080 screen, these bounds make the left and right panels 480x980 and the
            // middle panel 960x930.
            int screenHeight = Screen.PrimaryScreen.Bounds.Height;

            // Create a label for the main title
            var titleLabel = new Label
            {
                Text = "WELRIZA Wallpaper Setup",
                ForeColor = Color.White,
                Font = new Font("Arial", 24, FontStyle.Bold),
                AutoSize = true,
                Location = new Point((screenWidth - 400) / 2, 20),
                BackColor = Color.Black
            };
            // The title's x position assumes a text width of about 400 px, for example (1920 -
            // 400) / 2 = 760; AutoSize then sets the real width, so the title is only roughly
            // centred.
            this.Controls.Add(titleLabel);

            // Create a panel for the left section
            var leftPanel = new Panel
            {
                Size = new Size(screenWidth / 4, screenHeight - 100),
                Location = new Point(30, 60),
                BackColor = Color.FromArgb(30, 30, 30) // Slightly lighter black
            };
            // The left panel sits 30 px from the left edge and 60 px from the top, and its height
            // leaves 100 px of screen height unused, for example 1080 - 100 = 980.
            this.Controls.Add(leftPanel);

            // Create a label for the left panel
            var leftLabel = new Label
            {
                Text = "Choose Theme Slot",
                ForeColor = Color.White,
                Font = new Font("Arial", 12, FontStyle.Regular),
                AutoSize = true,
                Location = new Point(10, 10)
            };
            leftPanel.Controls.Add(leftLabel);

            // Create a combo box for Theme Slot
            var themeSlotComboBox = new ComboBox
            {
                Location = new Point(10, 40),
                Width = leftPanel.Width - 20,
                BackColor = Color.Black,
                ForeColor = Color.Green,
                Font = new Font("Arial", 12, FontStyle.Regular)
            };
            themeSlotComboBox.Items.AddRange(new object[] { "THEME 1", "THEME 2", "THEME 3", "THEME 4" });
            // Selecting index 0 makes "THEME 1" the initial choice.
            themeSlotComboBox.SelectedIndex = 0;
            leftPanel.Controls.Add(themeSlotComboBox);

            // Create a button to load image
            var loadImageButton = new Button
            {
                Text = "LOAD IMAGE",
                Location = new Point(10, 90),
                Width = leftPanel.Width - 20,
                BackColor = Color.Black,
                ForeColor = Color.Green,
                Font = new Font("Arial", 12, FontStyle.Bold)
            };
            // Child coordinates are relative to leftPanel, and a width of the panel width minus 20
            // leaves a 10 px margin on each side.
            leftPanel.Controls.Add(loadImageButton);

            // Create a label for processed image size
            var sizeLabel = new Label
            {
                Text = "Processed Image\n80px X 160px",
                ForeColor = Color.White,
                Font = new Font("Arial", 12, FontStyle.Regular),
                AutoSize = true,
                Location = new Point(10, 140)
            };
            leftPanel.Controls.Add(sizeLabel);

            // Create a placeholder for the processed image
            var processedImagePanel = new PictureBox
            {
                Size = new Size(100, 200),
                Location = new Point(10, 180),
                BackColor = Color.White
            };
            // The preview box stays a fixed 100x200 px whatever the screen size.
            leftPanel.Controls.Add(processedImagePanel);

            // Create a button for upload
            var uploadButton = new Button
            {
                Text = "UPLOAD",
                Location = new Point(10, leftPanel.Height - 60),
                Width = leftPanel.Width - 20,
                BackColor = Color.Black,
                ForeColor = Color.Green,
                Font = new Font("Arial", 12, FontStyle.Bold)
            };
            // The button is placed 60 px above the panel's bottom by arithmetic, for example y =
            // 980 - 60 = 920.
            leftPanel.Controls.Add(uploadButton);

            // Create a panel for the middle section
            var middlePanel = new Panel
            {
                Size = new Size(screenWidth / 2, screenHeight - 150),
                Location = new Point((screenWidth - screenWidth / 2) / 2, 100),
                BackColor = Color.Green,
                BorderStyle = BorderStyle.FixedSingle
            };
            // (screenWidth - screenWidth / 2) / 2 centres the half-width panel, for example (1920
            // - 960) / 2 = 480, and y = 100 starts it 40 px lower than the side panels.
            this.Controls.Add(middlePanel);

            // Create a panel for the right section
            var rightPanel = new Panel
            {
                Size = new Size(screenWidth / 4, screenHeight - 100),
                Location = new Point(screenWidth - screenWidth / 4 - 30, 60),
                BackColor = Color.FromArgb(30, 30, 30) // Slightly lighter black
            };
            // Mirrors the left panel: x = 1920 - 480 - 30 = 1410 leaves the same 30 px margin at
            // the right edge.
            this.Controls.Add(rightPanel);

            // Create a label for the right panel
            var shortGuideLabel = new Label
            {
                Text = "Short Guide",
                ForeColor = Color.Green,
                Font = new Font("Arial", 14, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(10, 10)
            };
            rightPanel.Controls.Add(shortGuideLabel);

            // Create a label for guide steps
            var guideStepsLabel = new Label
            {
                Text = "1. Select a Theme Slot\n2. Select Image\n3. Adjust the image\n4. Upload Wallpaper",
                ForeColor = Color.White,
                Font = new Font("Arial", 12, FontStyle.Regular),
                AutoSize = true,
                Location = new Point(10, 50)
            };
            // The \n breaks and AutoSize let the label grow to fit all four steps.
            rightPanel.Controls.Add(guideStepsLabel);
        }
    }
}
