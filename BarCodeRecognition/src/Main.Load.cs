/*
 * Starts the form's work when it loads. The licence check runs on a worker, the licence labels and
 * step images are set, and a background thread begins serving the named pipe.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;

namespace BarCodeRecognition
{
    public partial class Main : Form
    {
        /// <summary>The name of the pipe that <see cref="startPipeServer"/> listens on.</summary>
        internal const string PipeName = "BarCodeRecognition";

        private void Main_Load(object sender, EventArgs e)
        {
            this.backgroundWorker1.RunWorkerAsync();
            UpdateUi();
            UpdateMaintenanceWarning();
            ResetSteps();
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.In);
            Thread pipeThread = new Thread(() => startPipeServer(pipeServer));
            // A background thread does not keep the process alive once the form's thread ends.
            pipeThread.IsBackground = true;
            pipeThread.Start();
        }
    }
}
