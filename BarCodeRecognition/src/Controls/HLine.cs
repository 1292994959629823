/*
 * Paints a thin horizontal line across the control each time it repaints.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BarCodeRecognition.Controls
{
    /// <summary>A horizontal line across the control's width.</summary>
    public class HLine : Control
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The line sits at half the height with integer division, so a height of 5 draws it at
            // y = 2.
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, Height / 2, Width, Height / 2);
        }
    }
}
