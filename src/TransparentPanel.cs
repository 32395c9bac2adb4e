/*
 * A Panel whose only change is turning on double buffering in its constructor.
 */
using System.Windows.Forms;

namespace EllaLix
{
    public class TransparentPanel : Panel
    {
        public TransparentPanel()
        {
            this.DoubleBuffered = true;
        }
    }
} 
