using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace EllaLix.Tests
{
    public class FrmImageCropTests
    {
        private static string SaveImage(Bitmap image)
        {
            string imagePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            image.Save(imagePath);
            return imagePath;
        }

        [Fact]
        public void The_preview_is_80x160_and_shows_the_part_of_the_image_inside_the_crop_frame()
        {
            // The editor opens its images from the program's folder, whatever the working directory.
            Environment.CurrentDirectory = Path.GetTempPath();
            // 530x705 fills the picture box at zoom 1. The crop frame (315x630 to 350x700, centred)
            // lies within x 90..440, so the red and blue side bands are outside it.
            string imagePath;
            using (Bitmap image = new Bitmap(530, 705))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.Lime);
                g.FillRectangle(Brushes.Yellow, 0, 352, 530, 353);
                g.FillRectangle(Brushes.Red, 0, 0, 90, 705);
                g.FillRectangle(Brushes.Blue, 440, 0, 90, 705);
                imagePath = SaveImage(image);
            }

            using (FrmImageCrop frmImageCrop = new FrmImageCrop(imagePath))
            {
                Bitmap preview = frmImageCrop.CroppedImage;

                Assert.Equal(new Size(80, 160), preview.Size);
                foreach (int x in new[] { 1, 40, 78 })
                {
                    Assert.Equal(Color.Lime.ToArgb(), preview.GetPixel(x, 40).ToArgb());
                    Assert.Equal(Color.Yellow.ToArgb(), preview.GetPixel(x, 120).ToArgb());
                }
            }
        }

        [Fact]
        public void After_rotating_a_portrait_image_the_preview_still_shows_the_framed_area()
        {
            // 400x800 is drawn centred at (65, -47); the frame starts 25..42 pixels right of the
            // image's left edge. Rotated, the image is 800x400 and fills only the frame's upper half.
            string imagePath;
            using (Bitmap image = new Bitmap(800, 400))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.Lime);
                g.FillRectangle(Brushes.Red, 0, 0, 20, 400);
                // Turned back, so that the editor's clockwise turn restores this picture.
                image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                imagePath = SaveImage(image);
            }

            using (FrmImageCrop frmImageCrop = new FrmImageCrop(imagePath))
            {
                // A click on the rotate button, whose area the picture box's paint sets.
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(FrmImageCrop).GetField("rotateButtonArea", flags).SetValue(frmImageCrop, new Rectangle(490, 10, 30, 30));
                typeof(FrmImageCrop).GetMethod("PictureBox_MouseDown", flags).Invoke(frmImageCrop,
                    new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 500, 20, 0) });
                Bitmap preview = frmImageCrop.CroppedImage;

                Assert.Equal(Color.Lime.ToArgb(), preview.GetPixel(1, 40).ToArgb());
                Assert.NotEqual(Color.Lime.ToArgb(), preview.GetPixel(40, 140).ToArgb());
            }
        }
    }
}
