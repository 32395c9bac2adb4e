using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EllaLix.Tests
{
    public class FrmFAQTests
    {
        [Fact]
        public void A_click_on_a_question_shows_its_answer_and_a_second_click_hides_it()
        {
            MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
            using (FrmFAQ frmFAQ = new FrmFAQ())
            {
                // Visible is true only for a control whose form is shown.
                frmFAQ.Show();
                Control flowLayoutPanel = frmFAQ.Controls[0];
                Control questionPanel = flowLayoutPanel.Controls[0];
                Control answer = flowLayoutPanel.Controls[1];

                // First on the question's text, then on its panel.
                onClick.Invoke(questionPanel.Controls[0], new object[] { EventArgs.Empty });
                Assert.True(answer.Visible);
                onClick.Invoke(questionPanel, new object[] { EventArgs.Empty });
                Assert.False(answer.Visible);
            }
        }
    }
}
