using System.Windows.Forms;

namespace BarCodeRecognition.UI
{
    /// <summary>The about window: a plain form.</summary>
    public class About : Form
    {
    }
}
