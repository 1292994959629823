using System;
using System.Windows.Forms;

namespace BarCodeRecognition
{
    /// <summary>
    /// The texts, values and step actions that the pipe messages of Main.PipeServer.cs use.
    /// </summary>
    public partial class Main : Form
    {
        private Label lblBarcode;
        private Label lblData;
        private Label lblLastRead;
        private Label lblStatus;
        private Label lblDeviceMessage;
        private Label lblDeviceMessage2;

        // {0}: the data field.
        private string txtData = "Data: {0}";
        // {0}: the count, {1}: the waiting text.
        private string txtWaiting = "Waiting ({0}): {1}";
        // {0}: the read count, {1}: the waiting time.
        private string txtWaitingTime = "Read {0}: waiting {1}";
        // {0}: the idle time, {1}: a line break.
        private string txtWaitingTime2 = "Idle:{1}{0}";
        private string txtBusy = "Busy";
        // {0}: the current number, {1}: the total.
        private string txtBusyNumber = "Busy: {0} of {1}";
        // {0}/{1}: undeferred/deferred totals, {2}: property name, {3}: property code,
        // {4}: a line break, {5}: the history field.
        private string txtLastRead = "Last read: {5}{4}Undeferred: {0}, deferred: {1}{4}{2} ({3})";
        // {0}: the daily message.
        private string Daily_Message = "Message of the day: {0}";
        // {0}/{1}: third/fourth field, {2}: first field, {3}: second field, {4}: a line break.
        private string additional_Messages = "{2} ({3}){4}{0} {1}";
        private string Read_Time = "Read";

        private int undeferred_Total = 0;
        private int deferred_Total = 0;
        private string property_Name = "";
        private string property_Code = "";

        /// <summary>The first <paramref name="length"/> characters of <paramref name="text"/>.</summary>
        private static string Left(string text, int length)
        {
            return text.Length <= length ? text : text.Substring(0, length);
        }

        private void Read()
        {
            ShowStep1();
        }

        private void RepeatRead()
        {
            ResetSteps();
            ShowStep1();
        }

        private void Hold()
        {
            ResetSteps();
        }

        private void Suspend()
        {
            ShowStep3();
        }

        /// <summary>
        /// Restarts the program. Called from the pipe thread, so it runs on the form's thread; under
        /// Mono, Application.Exit leaves the message loop running while the activation dialog is
        /// open, so the process then ends itself.
        /// </summary>
        private void ApplicationRestart()
        {
            BeginInvoke(new MethodInvoker(() =>
            {
                Application.Restart();
                Environment.Exit(0);
            }));
        }
    }
}
