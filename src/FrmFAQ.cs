/*
 * Support window showing questions as clickable dark panels, each followed by a hidden answer
 * label, in a top-down scrolling FlowLayoutPanel. InitializeComponent must run before
 * InitializeFAQ, because item widths are read from the flow panel. Parallel arrays share one index
 * per item, and the panel's Tag holds that index. A click toggles the matching flag and the
 * answer's visibility, while hover lightens the panel and restores it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EllaLix
{
    public class FrmFAQ : Form
    {
        private FlowLayoutPanel flowLayoutPanel;
        private Panel[] questionPanels;
        private Label[] answerLabels;
        private Label[] questionLabels;
        private bool[] isExpanded;

        public FrmFAQ()
        {
            InitializeComponent();
            InitializeFAQ();
        }

        /// <summary>
        /// Any failure while loading the icon is swallowed, so the window keeps its default icon.
        /// TopDown flow with no wrapping and AutoScroll gives a single column that scrolls once
        /// expanded answers make it taller than the window.
        /// </summary>
        private void InitializeComponent()
        {
            // 设置窗体属性
            this.Text = "Support";
            this.Size = new Size(800, 600);
            this.StartPosition = FormStartPosition.CenterParent;
            this.BackColor = Color.FromArgb(25, 25, 25);
            this.ForeColor = Color.White;

            // 设置窗口图标
            try
            {
                string iconPath = System.IO.Path.Combine(Application.StartupPath, "Images", "EllaLix.ico");
                if (System.IO.File.Exists(iconPath))
                {
                    this.Icon = new System.Drawing.Icon(iconPath);
                }
            }
            catch { }

            // 创建流布局面板
            flowLayoutPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(20),
                BackColor = Color.FromArgb(25, 25, 25)
            };
            this.Controls.Add(flowLayoutPanel);
        }

        private void InitializeFAQ()
        {
            // 定义问题和答案
            string[] questions = new string[]
            {
                "1. How to Upgrade Firmware Using EllaLix",
                "2. How to Change the Wallpaper on the GarroRio Puremax 2"
            };

            // answers[i] pairs with questions[i]. The loop runs to questions.Length, so a shorter
            // answers array would throw IndexOutOfRangeException.
            string[] answers = new string[]
            {
                "1. Gather the Necessary Equipment:\nPrepare a USB-A to USB-C data cable and the SX-Link Dongle.\nDevices requiring the SX-Link include:\nGarroRio MQ Class\nGarroRio Puremax series\nSL Pro (SX730 Pro)\nGarroRio Vi Class\nGarroRio Vi Rod\nGarroRio V Pure\nDevices with SX735J chipset\n\n2. Verify that you have the latest version of EllaLix installed on your computer. And download the newest firmware specific to your device model.\n\n3. Enter Update Mode - Put your device into update mode as per its user manual - (PUREMAX series enter update mode automatically when connected)\n\n4. Connect the Device - Use the SX-Link and a USB-A to USB-C cable to connect your device to the computer.\n\n5. Launch EllaLix on your computer.\n\n6. Click the \"Firmware-Updates\" button.\n\n7. Browse for and select the firmware file you downloaded.\n\n8. Click \"Install\" to begin the upgrade process.\n\n9. Once the installation is finished, disconnect your device.\n\nFor more detailed instructions, visit the official GarroRio support page: https://www.vendor-support.example/support.html",
                "1. Connect your Puremax device to your computer using the SX-Link and a data-capable USB-C cable.\n\n2. Launch the EllaLix application on your computer.\n\n3. Click the \"Puremax-Wallpaper\" button.\n\n4. Choose a theme slot for your new wallpaper.\n\n5. Load your desired image.\n\n6. Adjust the image by dragging or scrolling to resize it as needed.\n\n7. Click \"Upload\" to set your wallpaper."
            };

            // 初始化数组
            questionPanels = new Panel[questions.Length];
            answerLabels = new Label[questions.Length];
            questionLabels = new Label[questions.Length];
            // All flags start false, matching the answer labels created with Visible false.
            isExpanded = new bool[questions.Length];

            // 为每个问题创建UI元素
            for (int i = 0; i < questions.Length; i++)
            {
                // The 40 subtracted matches the 20-pixel padding on each side of the flow panel.
                // The width is read once here, so later resizing of the window does not resize the
                // panel.
                Panel questionPanel = new Panel
                {
                    Width = flowLayoutPanel.Width - 40,
                    Height = 50,
                    BackColor = Color.FromArgb(35, 35, 35),
                    Margin = new Padding(0, 0, 0, 10)
                };

                Label lblQuestion = new Label
                {
                    Text = questions[i],
                    Font = new Font("Arial", 12, FontStyle.Bold),
                    ForeColor = Color.White,
                    AutoSize = true,
                    Location = new Point(10, 15),
                    Cursor = Cursors.Hand
                };

                // 先添加事件处理程序
                lblQuestion.Click += (s, e) => QuestionPanel_Click(questionPanel, e);
                lblQuestion.MouseEnter += (s, e) => Panel_MouseEnter(questionPanel, e);
                lblQuestion.MouseLeave += (s, e) => Panel_MouseLeave(questionPanel, e);

                questionPanel.Controls.Add(lblQuestion);
                // QuestionPanel_Click reads this index back with an int cast, so every question
                // panel needs it.
                questionPanel.Tag = i;

                // 添加事件处理程序
                questionPanel.Click += QuestionPanel_Click;
                questionPanel.MouseEnter += Panel_MouseEnter;
                questionPanel.MouseLeave += Panel_MouseLeave;

                // A MaximumSize height of 0 leaves height unbounded, so AutoSize wraps the text at
                // 60 less than the flow width and grows downward. Because the answer directly
                // follows its panel in the flow, showing or hiding it opens or closes space under
                // that question.
                Label lblAnswer = new Label
                {
                    Text = answers[i],
                    Font = new Font("Arial", 11),
                    ForeColor = Color.White,
                    AutoSize = true,
                    MaximumSize = new Size(flowLayoutPanel.Width - 60, 0),
                    Margin = new Padding(20, 0, 20, 20),
                    Visible = false
                };

                questionPanels[i] = questionPanel;
                questionLabels[i] = lblQuestion;
                answerLabels[i] = lblAnswer;

                flowLayoutPanel.Controls.Add(questionPanel);
                flowLayoutPanel.Controls.Add(lblAnswer);
            }
        }

        /// <summary>
        /// Walks up the parents to the first Panel, so it works whether the sender is the panel or
        /// a control inside it; a sender with no Panel ancestor is ignored. For example, a first
        /// click on item 0 flips isExpanded[0] from false to true and shows answerLabels[0], and a
        /// second click hides it again.
        /// </summary>
        private void QuestionPanel_Click(object sender, EventArgs e)
        {
            Control control = sender as Control;
            while (control != null && !(control is Panel))
            {
                control = control.Parent;
            }

            if (control is Panel panel)
            {
                int index = (int)panel.Tag;
                isExpanded[index] = !isExpanded[index];
                answerLabels[index].Visible = isExpanded[index];
            }
        }

        /// <summary>
        /// Uses the same parent walk as QuestionPanel_Click. Panel_MouseLeave undoes this shade by
        /// restoring the panel's starting colour.
        /// </summary>
        private void Panel_MouseEnter(object sender, EventArgs e)
        {
            Control control = sender as Control;
            while (control != null && !(control is Panel))
            {
                control = control.Parent;
            }

            if (control is Panel panel)
            {
                panel.BackColor = Color.FromArgb(45, 45, 45);
            }
        }

        private void Panel_MouseLeave(object sender, EventArgs e)
        {
            Control control = sender as Control;
            while (control != null && !(control is Panel))
            {
                control = control.Parent;
            }

            if (control is Panel panel)
            {
                panel.BackColor = Color.FromArgb(35, 35, 35);
            }
        }
    }
} 
