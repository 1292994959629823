/*
 * Paints a thin vertical line down the control each time it repaints.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BarCodeRecognition.Controls
{
    /// <summary>A vertical line down the control's height.</summary>
    public class VLine : Control
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The line sits at half the width with integer division, so a width of 5 draws it at x
            // = 2.
            e.Graphics.DrawLine(SystemPens.ControlDark, Width / 2, 0, Width / 2, Height);
        }
    }
}
