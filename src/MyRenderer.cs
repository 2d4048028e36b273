/*
 * Draws the check mark of context menu items again in high-contrast mode, as the image on a
 * highlight-coloured box with a frame, over what the professional renderer drew first.
 */
using System.Drawing;
using System.Windows.Forms;


namespace IAStorIcon
{
    class MyRenderer : ToolStripProfessionalRenderer
    {
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            base.OnRenderItemCheck(e);
            // Only menu items in high-contrast mode are redrawn; everything else keeps the base
            // drawing.
            if ((e != null) && (e.Item is ToolStripMenuItem) && SystemInformation.HighContrast)
            {
                Color highlight = SystemColors.MenuHighlight;
                // ToArgb compares colour values only, so any black, named or not, is replaced by
                // white.
                if (highlight.ToArgb() == Color.Black.ToArgb())
                {
                    highlight = Color.White;
                }
                // The 18x18 inner box sits one pixel inside the 20x20 frame, leaving a one-pixel
                // border; the image goes at (5,3), one pixel inside the inner box.
                Rectangle frameBox = new Rectangle(3, 1, 20, 20);
                Rectangle innerBox = new Rectangle(4, 2, 18, 18);
                using (SolidBrush frameBrush = new SolidBrush(SystemColors.WindowFrame))
                {
                    using (SolidBrush highlightBrush = new SolidBrush(highlight))
                    {
                        e.Graphics.FillRectangle(frameBrush, frameBox);
                        e.Graphics.FillRectangle(highlightBrush, innerBox);
                        e.Graphics.DrawImage(e.Image, new Point(5, 3));
                    }
                }
            }
        }
    }
}
