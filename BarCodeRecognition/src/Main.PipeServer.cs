/*
 * Runs an endless loop on a named pipe server in which each client connection delivers one text
 * message, split on '#' into fields. Field 1 is a command type that picks a device action (Read,
 * RepeatRead, ApplicationRestart, Suspend or Hold), field 2 is a source tag that picks which form
 * labels to refresh, field 0 is data shown in lblData, and later fields carry source-specific
 * values. The server is disconnected after each message so the next WaitForConnection can accept a
 * new client.
 */
using System;
using System.Windows.Forms;

using System.Windows;
using System.IO.Pipes;
using System.IO;


namespace BarCodeRecognition
{
    public partial class Main : Form
    {
        /// <summary>
        /// Never returns normally; it blocks the calling thread for as long as it runs, ending only
        /// if an exception escapes.
        /// </summary>
        private void startPipeServer(NamedPipeServerStream pipeServer)
        {
            while (true)
            {
                // Blocks until a client connects; a NamedPipeServerStream serves one client at a
                // time, so the Disconnect at the end of each pass is what allows this call to
                // succeed again.
                pipeServer.WaitForConnection();
                StreamReader sr = new StreamReader(pipeServer);
                // ReadToEnd returns only once the client closes its end, so each connection
                // carries exactly one message.
                string message = sr.ReadToEnd();
                string[] messageArray = message.Split('#');
                // "x#read#barcode#123" yields four fields and is handled; "x#read" yields two and
                // is dropped with no action or label change.
                if (messageArray.Length < 3)
                {
                    pipeServer.Disconnect();
                    continue;
                }
                string data = messageArray[0];
                string type = messageArray[1];
                string source = messageArray[2];

                if (type == "read")
                {
                    Read();
                }
                else if (type == "repeat")
                {
                    RepeatRead();
                }
                else if (type == "3N9Restart")
                {
                    ApplicationRestart();
                }
                else if (type == "suspend")
                {
                    Suspend();
                }
                else if (type != "3N9Restart")
                {
                    // Any type not matched above, "hold" as well as an unknown or empty one, falls
                    // through to Hold.
                    Hold();
                }

                // Each source branch checks the field count before indexing extra fields; a
                // matching source with too few fields changes no label, though the action chosen
                // above has already run.
                if (source == "barcode" && messageArray.Length > 3)//barcode
                {
                    lblBarcode.Text = messageArray[3];
                }
                else if (source == "3N9")//3n9
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    lblLastRead.Text = Read_Time;

                    lblStatus.Text = "";
                    lblDeviceMessage.Text = "";
                    lblDeviceMessage2.Text = "";
                }
                else if (source == "App" && messageArray.Length > 3)//app
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    // For "App" the first txtWaiting argument is always 1 and the second is field
                    // 3.
                    lblLastRead.Text = String.Format(txtWaiting, 1, messageArray[3]);

                    lblStatus.Text = "";
                    lblDeviceMessage.Text = "";
                    lblDeviceMessage2.Text = "";
                }
                else if (source == "Property" && messageArray.Length > 4)//property
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    lblLastRead.Text = String.Format(txtWaiting, messageArray[3], messageArray[4]);

                }
                else if (source == "Busy" && messageArray.Length > 3)//Busy
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    lblLastRead.Text = String.Format(Daily_Message, messageArray[3]);

                    lblStatus.Text = txtBusy;

                    lblDeviceMessage.Text = "";
                    lblDeviceMessage2.Text = "";

                }
                else if (source == "BusyNumber")//Busy number
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    // BusyNumber needs no extra fields and formats txtBusyNumber with the fixed
                    // values 0 and 1.
                    lblStatus.Text = String.Format(txtBusyNumber, 0, 1);


                    lblDeviceMessage.Text = "";
                    lblDeviceMessage2.Text = "";
                }
                else if (source == "BusyNumberPlus" && messageArray.Length > 4)//Busy number plus
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    // The argument order is swapped: field 4 fills placeholder 0 and field 3 fills
                    // placeholder 1.
                    lblStatus.Text = String.Format(txtBusyNumber, messageArray[4], messageArray[3]);


                    lblDeviceMessage.Text = "";
                    lblDeviceMessage2.Text = "";
                }
                else if ((source == "DeviceMessage" || source == "DeviceMessageLong") && messageArray.Length > 6)//Device message
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));

                    String first = messageArray[3];
                    String second = messageArray[4];
                    String third = messageArray[5];
                    String fourth = messageArray[6];
                    // Fields 5 and 6 are the first two format arguments, then field 3 passed
                    // through Left with 16, field 4 and a newline; DeviceMessageLong is handled
                    // the same as DeviceMessage.
                    lblDeviceMessage.Text = String.Format(additional_Messages, third, fourth, Left(first, 16), second, Environment.NewLine);
                }
                else if ((source == "Idle" || source == "IdleLong") && messageArray.Length > 3)
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    lblDeviceMessage2.Text = String.Format(txtWaitingTime2, messageArray[3], Environment.NewLine);
                }
                else if (source == "lastreadtime" && messageArray.Length > 4)
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    int readCount;
                    // A count of "4" is shown as 5; a non-numeric count leaves lblDeviceMessage2
                    // unchanged.
                    if (int.TryParse(messageArray[3], out readCount))
                    {
                        readCount = readCount + 1;
                        lblDeviceMessage2.Text = String.Format(txtWaitingTime, readCount, messageArray[4]);
                    }
                }
                else if (source == "history" && messageArray.Length > 3)
                {
                    lblData.Text = String.Format(txtData, Left(data, 24));
                    // The totals, property_Name and property_Code come from the form's own state;
                    // only field 3 comes from the message.
                    lblDeviceMessage2.Text = String.Format(txtLastRead, undeferred_Total, deferred_Total, Left(property_Name, 16), property_Code, Environment.NewLine, messageArray[3]);


                }
                else if (source == "command")
                {
                    
                    // Hold runs whatever the type field was, so it can run twice in one pass;
                    // lblData keeps its previous text while the other four labels are cleared.
                    Hold();
                    lblLastRead.Text = "";
                    lblStatus.Text = "";
                    lblDeviceMessage.Text = "";
                    lblDeviceMessage2.Text = "";
                }
                // Runs after every handled message, whatever the source, before the loop waits for
                // the next client.
                pipeServer.Disconnect();
            }
        }
    }
}
