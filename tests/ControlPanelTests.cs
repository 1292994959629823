/*
 * Drives one Main control panel form through reflection, without showing it. The class fixture
 * resets the form's steps and starts its pipe server on a background thread, on a pipe name unique
 * to the run. The fixture is shared by every test in the class. Each test connects as a pipe
 * client, writes one message of '#'-separated fields, and then polls the labels the server sets
 * until they match or five seconds pass. Because the form is shared, tests first set the labels
 * they check to "-", or wait for a marker, so that stale text from another test cannot pass an
 * assertion.
 */
using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BarCodeRecognition;
using Xunit;

namespace BarcodeOCR.Tests
{
    /// <summary>One control panel window (not shown) whose pipe server listens on a pipe of its own.</summary>
    public sealed class ControlPanelFixture : IDisposable
    {
        /// <summary>
        /// Created but never shown. All tests in the class share this one instance through
        /// IClassFixture, so state left by one test is visible to the next.
        /// </summary>
        public readonly Main Form = new Main();
        /// <summary>
        /// The GUID suffix keeps this pipe apart from any other server on the machine and from
        /// other fixture instances.
        /// </summary>
        public readonly string PipeName = "BarCodeRecognitionTest" + Guid.NewGuid().ToString("N");

        public ControlPanelFixture()
        {
            // Resets the steps before the server thread exists, so no message can be handled
            // against the form's initial step state.
            ControlPanelTests.Call(Form, "ResetSteps");
            // The stream is created on the test thread, so the pipe exists by the time the
            // constructor returns and a test's Connect(5000) finds it.
            NamedPipeServerStream server = new NamedPipeServerStream(PipeName, PipeDirection.In);
            // startPipeServer blocks on the pipe, so it gets its own thread. As a background
            // thread it does not keep the test process alive after the run.
            Thread thread = new Thread(() => ControlPanelTests.Call(Form, "startPipeServer", server));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
            // Only the form is disposed here. The pipe thread is a background thread and is not
            // joined.
            Form.Dispose();
        }
    }

    /// <summary>The control panel's licence check, licence panel and pipe messages.</summary>
    public class ControlPanelTests : IClassFixture<ControlPanelFixture>
    {
        private readonly ControlPanelFixture fixture;

        public ControlPanelTests(ControlPanelFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Looks up an instance method of any visibility by name and invokes it. An exception
        /// inside the method arrives wrapped in TargetInvocationException. The args must match the
        /// method's parameters in count and type.
        /// </summary>
        internal static object Call(Main form, string method, params object[] args)
        {
            return typeof(Main).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(form, args);
        }

        private T Field<T>(string name)
        {
            // Reads a private field of the shared form. The cast throws if T is not the field's
            // type.
            return (T)typeof(Main).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fixture.Form);
        }

        /// <summary>
        /// Opens a fresh connection per message and writes the UTF-8 bytes with no terminator or
        /// length prefix. Disposing the client closes the connection, so the message ends where the
        /// pipe closes.
        /// </summary>
        private void Send(string message)
        {
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", fixture.PipeName, PipeDirection.Out))
            {
                client.Connect(5000);
                byte[] bytes = Encoding.UTF8.GetBytes(message);
                client.Write(bytes, 0, bytes.Length);
            }
        }

        private static void WaitFor(Label label, string expected)
        {
            // Polls every 20 ms for up to five seconds. The final Assert then reports the text
            // actually found if the deadline passed.
            DateTime end = DateTime.Now.AddSeconds(5);
            while (label.Text != expected && DateTime.Now < end)
                Thread.Sleep(20);
            Assert.Equal(expected, label.Text);
        }

        /// <summary>Sends a message that sets lblBarcode, and waits until the server has handled it.</summary>
        private void SendAndSync(string message)
        {
            // A new marker per call means a match on lblBarcode can only come from this call's
            // sync message. If messages are handled in the order sent, the first message is then
            // done.
            string marker = Guid.NewGuid().ToString("N");
            Send(message);
            Send("sync#suspend#barcode#" + marker);
            WaitFor(Field<Label>("lblBarcode"), marker);
        }

        [Fact]
        public void LicenceCheckRefuses()
        {
            DoWorkEventArgs args = new DoWorkEventArgs(null);
            // Called directly with a null sender. The method must leave a bool in args.Result, or
            // the cast below throws.
            Call(fixture.Form, "LicenceCheck_DoWork", null, args);
            Assert.False((bool)args.Result);
        }

        [Fact]
        public void LicencePanelShowsNoLicenceAndNoMaintenanceWarning()
        {
            fixture.Form.UpdateUi();
            Call(fixture.Form, "UpdateMaintenanceWarning");
            Assert.Equal("str5022", Field<Label>("licenceTypeLabel").Text);
            Assert.Equal("str5045", Field<Label>("licenceInfoLabel").Text);
            Assert.False(Field<ToolStripMenuItem>("activateMenuItem").Enabled);
            Assert.True(Field<ToolStripMenuItem>("licenceMenuItem").Enabled);
            Assert.Equal("", Field<Label>("maintenanceWarningLabel").Text);
        }

        [Fact]
        public void PipeMessageUpdatesLabelsAndSteps()
        {
            Call(fixture.Form, "ResetSteps");
            // A worked case: the 26-letter first field shows on lblData as its first 24 letters,
            // ABCDEFGHIJKLMNOPQRSTUVWX. The trailing field 5 shows as "Waiting (1): 5".
            Send("ABCDEFGHIJKLMNOPQRSTUVWXYZ#read#App#5");
            WaitFor(Field<Label>("lblLastRead"), "Waiting (1): 5");
            Assert.Equal("Data: ABCDEFGHIJKLMNOPQRSTUVWX", Field<Label>("lblData").Text);
            // Assert.Same demands the very Image object of the active-image box, not an equal
            // picture.
            Assert.Same(Field<PictureBox>("activeImagePictureBox").Image, Field<PictureBox>("step1PictureBox").Image);
        }

        [Fact]
        public void TooFewFields_MessageDroppedBeforeItsAction()
        {
            Field<Label>("lblData").Text = "-";
            Field<Label>("statusLabel").Text = "-";
            // Only two fields, with no source or value. Neither label may change, so the message
            // must be dropped before "hold" acts.
            SendAndSync("D-few#hold");
            Assert.Equal("-", Field<Label>("lblData").Text);
            Assert.Equal("-", Field<Label>("statusLabel").Text);
        }

        [Fact]
        public void Hold_ResetsTheStepsWithoutRestarting()
        {
            // Moves to step 3 first, so a reset done by "hold" is visible in step 3's picture.
            Call(fixture.Form, "ShowStep3");
            string marker = Guid.NewGuid().ToString("N");
            Send("D-hold#hold#barcode#" + marker);
            WaitFor(Field<Label>("lblBarcode"), marker);
            Assert.Same(Field<PictureBox>("pendingImagePictureBox").Image, Field<PictureBox>("step3PictureBox").Image);
        }

        [Fact]
        public void TooFewFieldsForItsSource_LabelsKept()
        {
            Field<Label>("lblData").Text = "-";
            // Property takes two values after the source (see "Property#2#9" below). Here one is
            // given, so lblData must keep its "-".
            SendAndSync("D-short#suspend#Property#2");
            Assert.Equal("-", Field<Label>("lblData").Text);
        }

        // '|' in the expected text stands for a line break.
        [Theory]
        [InlineData("D#suspend#barcode#B-4711", "lblBarcode", "B-4711")]
        [InlineData("D-3N9-ABCDEFGHIJKLMNOPQRSTUVWXYZ#suspend#3N9", "lblData", "Data: D-3N9-ABCDEFGHIJKLMNOPQR")]
        [InlineData("D-App#suspend#App#7", "lblLastRead", "Waiting (1): 7")]
        [InlineData("D-Prop#suspend#Property#2#9", "lblLastRead", "Waiting (2): 9")]
        [InlineData("D-Busy#suspend#Busy#hello", "lblLastRead", "Message of the day: hello")]
        [InlineData("D-BN#suspend#BusyNumber", "lblStatus", "Busy: 0 of 1")]
        [InlineData("D-BNP#suspend#BusyNumberPlus#10#3", "lblStatus", "Busy: 3 of 10")]
        [InlineData("D-DM#suspend#DeviceMessage#ABCDEFGHIJKLMNOPQRST#b#c#d", "lblDeviceMessage", "ABCDEFGHIJKLMNOP (b)|c d")]
        [InlineData("D-Idle#suspend#IdleLong#12s", "lblDeviceMessage2", "Idle:|12s")]
        [InlineData("D-LRT#suspend#lastreadtime#2#30s", "lblDeviceMessage2", "Read 3: waiting 30s")]
        [InlineData("D-H#suspend#history#H1", "lblDeviceMessage2", "Last read: H1|Undeferred: 0, deferred: 0| ()")]
        [InlineData("D-C#suspend#command", "lblStatus", "")]
        public void EachSourceSetsItsLabelFromItsFields(string message, string label, string expected)
        {
            // Worked cases from the data above. BusyNumber with no numbers gives "Busy: 0 of 1".
            // lastreadtime 2 gives "Read 3". The 20-letter DeviceMessage field is cut to 16
            // letters, followed by "(b)" and a line break before "c d".
            Field<Label>(label).Text = "-";
            Send(message);
            // The '|' in the expected text is replaced by the platform's line break before
            // comparing.
            WaitFor(Field<Label>(label), expected.Replace("|", Environment.NewLine));
        }
    }
}
