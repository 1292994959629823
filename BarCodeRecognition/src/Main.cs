/*
 * Handles the form's licence display and its four-step progress display. On load,
 * LicenceCheck_DoWork verifies the licence on the worker's thread. LicenceCheck_RunWorkerCompleted
 * then either returns or shows the activation dialog and exits. UpdateUi and
 * UpdateMaintenanceWarning read A.Licence to fill the licence labels, the two licence menu items
 * and the maintenance warning. The four step rows draw on three hidden picture boxes whose images
 * mark a step as done, active or pending. ResetSteps and ShowStep1 to ShowStep4 copy those images
 * into the rows and make the active row's label bold, and the pipe message handlers in
 * Main.Messages.cs call them.
 */
using BarcodeOCR.Contracts.Configuration;
using BarCodeRecognition.Controls;
using LicenceTester;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;

namespace BarCodeRecognition
{
    public partial class Main : Form
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this value is set before
        /// InitializeComponent runs.
        /// </summary>
        private string configFileSuffix = A.StringTable.Get(3081);
        private string value1 = "";
        private string value2 = "";
        private string value3 = "";
        private int numericValue = 1;
        private string value4 = "";
        /// <summary>
        /// ResetSteps writes this back to statusLabel; with its empty default, a reset clears the
        /// status line.
        /// </summary>
        private string initialStatusText = "";
        private string value5 = "";
        private string value6 = "";
        private string value7 = "";
        private string value8 = "";
        private string value9 = "";
        private string value10 = "";
        private string value11 = "";

        private string value12 = "";
        private string value13 = "";
        private string value14 = "";

        /// <summary>
        /// Static, so one reference is shared by every Main instance.
        /// </summary>
        private static BarCodeRecognition.UI.About aboutForm;

        private ServiceController serviceController = null;
        private List<ConfigurationData> configurations;

        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.ComponentModel.BackgroundWorker backgroundWorker2;

        private int intState1;
        private int intState2 = 0;

        private bool boolState;

        /// <summary>
        /// Created in InitializeComponent and disposed by Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private MenuStrip mainMenuStrip;
        private ToolStripMenuItem menuItem1;
        private ToolStripMenuItem menuItem2;
        private ToolStripMenuItem menuItem3;
        private Label label1;
        private HLine hLine1;
        private Button button1;
        private Button button2;
        private Label licenceTypeLabel;
        private Label licenceInfoLabel;
        private Label label2;
        private VLine vLine1;
        private Button button3;
        private Label label3;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private Button button4;
        private Button button5;
        private ToolStripMenuItem menuItem4;
        private PictureBox pictureBox1;
        private ToolStripMenuItem menuItem5;
        private ToolStripMenuItem activateMenuItem;
        private ToolStripMenuItem menuItem6;
        private ToolStripMenuItem menuItem7;
        private Label label4;
        private Timer timer1;
        private Button button6;
        private ToolStripMenuItem menuItem8;
        private ToolStripMenuItem menuItem9;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        private PictureBox pictureBox4;
        private ToolStripMenuItem menuItem10;
        private ToolStripMenuItem menuItem11;
        private ToolStripMenuItem menuItem12;
        private ToolStripMenuItem licenceMenuItem;
        private ToolStripMenuItem menuItem13;
        private ToolStripMenuItem menuItem14;
        private ToolStripMenuItem menuItem15;
        private ToolStripMenuItem menuItem16;
        private ToolStripMenuItem menuItem17;
        private ToolStripMenuItem menuItem18;
        private ToolStripMenuItem menuItem19;
        private ToolStripMenuItem menuItem20;
        private StatusStrip statusStrip;
        private ToolStripMenuItem menuItem21;
        private ToolStripMenuItem menuItem22;
        private ToolStripMenuItem menuItem23;
        private ToolStripDropDownButton dropDownButton1;
        private ToolStripMenuItem menuItem24;
        private ToolStripMenuItem menuItem25;
        private ToolStripMenuItem menuItem26;
        private ToolStripMenuItem menuItem27;
        private ToolStripSeparator separator1;
        private PictureBox maintenanceWarningPictureBox;
        private Label maintenanceWarningLabel;
        private LinkLabel maintenanceLinkLabel;
        private Button button7;
        private ToolStripMenuItem menuItem28;
        private Label statusLabel;
        private PictureBox step1PictureBox;
        private PictureBox step2PictureBox;
        private PictureBox step4PictureBox;
        private Label step2Label;
        /// <summary>
        /// This box, activeImagePictureBox and pendingImagePictureBox stay hidden; they only hold
        /// the images that the step methods copy into the step rows.
        /// </summary>
        private PictureBox doneImagePictureBox;
        private PictureBox activeImagePictureBox;
        private PictureBox pendingImagePictureBox;
        private HLine hLine2;
        private Label detailLabel3;
        private Label detailLabel2;
        private Label detailLabel4;
        private Label step1Label;
        private Label step4Label;
        private Label label5;
        private Label label6;
        private Label detailLabel1;
        private Label step3Label;
        private PictureBox step3PictureBox;
        private ToolStripMenuItem menuItem29;
        private ToolStripMenuItem menuItem30;
        private ToolStripMenuItem menuItem31;
        private ToolStripMenuItem menuItem32;

        /// <summary>
        /// Imports the Windows uxtheme SetWindowTheme function, which sets the visual theme of a
        /// window handle and returns an HRESULT that is zero on success.
        /// </summary>
        [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);

        /// <summary>
        /// Only builds the controls. The licence check, the labels and the pipe server start later,
        /// in Main_Load.
        /// </summary>
        public Main()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the form's thread after LicenceCheck_DoWork finishes. A true result returns at
        /// once. A false result, or a null one that Convert.ToBoolean turns into false, opens the
        /// activation dialog with the licence's last error in readable form.
        /// </summary>
        private void LicenceCheck_RunWorkerCompleted(
          object sender,
          System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (System.Convert.ToBoolean(e.Result))
                return;
            LicenceTester.Activation activation = new LicenceTester.Activation(true, false, A.Licence.LastErrorInReadableForm);
            ((Form)activation).ShowDialog();
            // Runs only after the modal dialog closes, whatever the user did in it, so the
            // application ends even after a successful activation.
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Runs on the worker's thread, so it touches no controls. Its result reaches the completed
        /// handler only through e.Result.
        /// </summary>
        private void LicenceCheck_DoWork(
          object sender,
          System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // The verification runs here, off the form's thread, so the window can draw while
                // it works.
                e.Result = A.Licence.Verify(false);
            }
            catch (System.Exception)
            {
                // An exception from Verify counts as a passed check, so the completed handler
                // returns without showing the dialog.
                e.Result = true;
            }
        }

        /// <summary>
        /// Fills the two licence labels and switches the two licence menu items. Exactly one of
        /// Activate and Licence ends up enabled, and Activate is enabled only for a trial.
        /// </summary>
        public void UpdateUi()
        {
            // Trial is checked first, so a trial licence gets the trial texts whatever IsUnlimited
            // says.
            if (A.Licence.IsTrial)
            {
                this.licenceTypeLabel.Text = A.Translator.Translate(A.StringTable.Get(4954));
                // The remaining trial days fill the first placeholder of the translated format.
                this.licenceInfoLabel.Text = string.Format(A.Translator.Translate(A.StringTable.Get(4925)), A.Licence.RemainingTrialDays);
            }
            else
            {
                // Outside a trial, an unlimited licence gets entry 4979 and any other licence gets
                // entry 5022.
                if (A.Licence.IsUnlimited)
                    this.licenceTypeLabel.Text = A.Translator.Translate(A.StringTable.Get(4979));
                else
                    this.licenceTypeLabel.Text = A.Translator.Translate(A.StringTable.Get(5022));
                // After the company name is formatted in, every occurrence of the string from
                // entry 5086 becomes a line break, so one table text can span several lines in the
                // label.
                this.licenceInfoLabel.Text = string.Format(A.Translator.Translate(A.StringTable.Get(5045)), A.Licence.Company).Replace(A.StringTable.Get(5086), System.Environment.NewLine);
            }
            if (A.Licence.IsTrial)
            {
                this.activateMenuItem.Enabled = true;
                this.licenceMenuItem.Enabled = false;
            }
            else
            {
                this.activateMenuItem.Enabled = false;
                this.licenceMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// Shows the warning picture, text and link only for a licence that is neither trial nor
        /// unlimited and whose maintenance end is 2 to 44 whole days away. In every other case all
        /// three are hidden.
        /// </summary>
        private void UpdateMaintenanceWarning()
        {
            // TimeSpan.Days drops the part-day toward zero. An end 10 days and 5 hours ahead gives
            // 10 and shows the warning. One 45 days ahead, or one already past, which gives zero
            // or a negative count, hides it.
            if (A.Licence.IsTrial || A.Licence.IsUnlimited || A.Licence.MaintenaceUntil.Subtract(System.DateTime.Now).Days >= 45 || (A.Licence.MaintenaceUntil.Subtract(System.DateTime.Now).Days <= 1))
            {
                this.maintenanceWarningPictureBox.Visible = false;
                this.maintenanceWarningLabel.Visible = false;
                this.maintenanceLinkLabel.Visible = false;
            }
            else
            {
                this.maintenanceWarningPictureBox.Visible = true;
                this.maintenanceWarningLabel.Visible = true;
                this.maintenanceLinkLabel.Visible = true;
                // The texts are set only when the warning is shown; while hidden, the controls
                // keep whatever text they held.
                this.maintenanceWarningLabel.Text = A.Translator.Translate(A.StringTable.Get(5089));
                this.maintenanceLinkLabel.Text = A.Translator.Translate(A.StringTable.Get(5140));
            }
        }

        /// <summary>
        /// Returns every step row to pending: regular font, pending image and empty detail text.
        /// The status line goes back to initialStatusText.
        /// </summary>
        private void ResetSteps()
        {
            this.statusLabel.Text = this.initialStatusText;
            // new Font(font, style) builds a new font from an existing one with only the style
            // changed, so the family and size carry over.
            this.step1Label.Font = new Font(this.step1Label.Font, FontStyle.Regular);
            this.step1PictureBox.Image = this.pendingImagePictureBox.Image;
            this.step2Label.Font = new Font(this.step2Label.Font, FontStyle.Regular);
            this.step2PictureBox.Image = this.pendingImagePictureBox.Image;
            this.step3Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step3PictureBox.Image = this.pendingImagePictureBox.Image;
            this.detailLabel1.Text = "";
            this.step4Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step4PictureBox.Image = this.pendingImagePictureBox.Image;
            this.detailLabel2.Text = "";
            this.detailLabel3.Text = "";
            this.detailLabel4.Text = "";
            this.detailLabel1.Text = "";
        }

        /// <summary>
        /// Marks step 1 active and steps 2 to 4 pending. The pipe's read and repeat messages land
        /// here through Read and RepeatRead.
        /// </summary>
        private void ShowStep1()
        {
            this.step1Label.Font = new Font(this.step1Label.Font, FontStyle.Bold);
            this.step1PictureBox.Image = this.activeImagePictureBox.Image;
            this.step2Label.Font = new Font(this.step2Label.Font, FontStyle.Regular);
            this.step2PictureBox.Image = this.pendingImagePictureBox.Image;
            this.step3Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step3PictureBox.Image = this.pendingImagePictureBox.Image;
            this.step4Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step4PictureBox.Image = this.pendingImagePictureBox.Image;
        }

        /// <summary>
        /// Step 1 done, step 2 active, steps 3 and 4 pending.
        /// </summary>
        private void ShowStep2()
        {
            this.step1Label.Font = new Font(this.step1Label.Font, FontStyle.Regular);
            this.step1PictureBox.Image = this.doneImagePictureBox.Image;
            this.step2Label.Font = new Font(this.step2Label.Font, FontStyle.Bold);
            this.step2PictureBox.Image = this.activeImagePictureBox.Image;
            this.step3Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step3PictureBox.Image = this.pendingImagePictureBox.Image;
            this.step4Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step4PictureBox.Image = this.pendingImagePictureBox.Image;
        }

        /// <summary>
        /// Steps 1 and 2 done, step 3 active, step 4 pending. The pipe's suspend message lands here
        /// through Suspend.
        /// </summary>
        private void ShowStep3()
        {
            this.step1Label.Font = new Font(this.step1Label.Font, FontStyle.Regular);
            this.step1PictureBox.Image = this.doneImagePictureBox.Image;
            this.step2Label.Font = new Font(this.step2Label.Font, FontStyle.Regular);
            this.step2PictureBox.Image = this.doneImagePictureBox.Image;
            this.step4Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step4PictureBox.Image = this.pendingImagePictureBox.Image;
            this.step3Label.Font = new Font(this.step4Label.Font, FontStyle.Bold);
            this.step3PictureBox.Image = this.activeImagePictureBox.Image;
        }

        /// <summary>
        /// Steps 1 to 3 done and step 4 active, so every row shows either the done or the active
        /// image.
        /// </summary>
        private void ShowStep4()
        {
            this.step1Label.Font = new Font(this.step1Label.Font, FontStyle.Regular);
            this.step1PictureBox.Image = this.doneImagePictureBox.Image;
            this.step2Label.Font = new Font(this.step2Label.Font, FontStyle.Regular);
            this.step2PictureBox.Image = this.doneImagePictureBox.Image;
            this.step3Label.Font = new Font(this.step4Label.Font, FontStyle.Regular);
            this.step3PictureBox.Image = this.doneImagePictureBox.Image;
            this.step4Label.Font = new Font(this.step4Label.Font, FontStyle.Bold);
            this.step4PictureBox.Image = this.activeImagePictureBox.Image;
        }

        /// <summary>
        /// Cuts a text longer than maxLength to its first maxLength characters and appends the
        /// string from entry 5175. With maxLength 5, a 7-character text keeps 5 characters plus
        /// that suffix, while a 5-character text comes back unchanged. A null text throws when its
        /// Length is read.
        /// </summary>
        private static string Truncate(string text, int maxLength)
        {
            if (text.Length > maxLength)
                return text.Substring(0, maxLength) + A.StringTable.Get(5175);
            else
                return text;
        }
    }
}
