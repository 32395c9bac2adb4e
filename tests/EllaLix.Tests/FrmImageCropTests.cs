using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace EllaLix.Tests
{
    public class FrmImageCropTests
    {
        [Fact]
        public void The_preview_is_80x160_and_shows_the_part_of_the_image_inside_the_crop_frame()
        {
            // The editor opens its images from ./Images, as the program does from its own folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // 530x705 fills the picture box at zoom 1. The crop frame (315x630 to 350x700, centred)
            // lies within x 90..440, so the red and blue side bands are outside it.
            string imagePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap image = new Bitmap(530, 705))
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.Lime);
                g.FillRectangle(Brushes.Yellow, 0, 352, 530, 353);
                g.FillRectangle(Brushes.Red, 0, 0, 90, 705);
                g.FillRectangle(Brushes.Blue, 440, 0, 90, 705);
                image.Save(imagePath);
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
    }
}
