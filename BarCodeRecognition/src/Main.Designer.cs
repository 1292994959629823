namespace BarCodeRecognition
{
    partial class Main
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>A blank 16x16 image of one colour: the placeholder of the step images.</summary>
        private static System.Drawing.Bitmap BlankImage(System.Drawing.Color color)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(16, 16);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
            }
            return bitmap;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.activateMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.licenceTypeLabel = new System.Windows.Forms.Label();
            this.licenceInfoLabel = new System.Windows.Forms.Label();
            this.maintenanceWarningLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.step1Label = new System.Windows.Forms.Label();
            this.step2Label = new System.Windows.Forms.Label();
            this.step3Label = new System.Windows.Forms.Label();
            this.step4Label = new System.Windows.Forms.Label();
            this.detailLabel1 = new System.Windows.Forms.Label();
            this.detailLabel2 = new System.Windows.Forms.Label();
            this.detailLabel3 = new System.Windows.Forms.Label();
            this.detailLabel4 = new System.Windows.Forms.Label();
            this.lblBarcode = new System.Windows.Forms.Label();
            this.lblData = new System.Windows.Forms.Label();
            this.lblLastRead = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblDeviceMessage = new System.Windows.Forms.Label();
            this.lblDeviceMessage2 = new System.Windows.Forms.Label();
            this.maintenanceLinkLabel = new System.Windows.Forms.LinkLabel();
            this.maintenanceWarningPictureBox = new System.Windows.Forms.PictureBox();
            this.step1PictureBox = new System.Windows.Forms.PictureBox();
            this.step2PictureBox = new System.Windows.Forms.PictureBox();
            this.step3PictureBox = new System.Windows.Forms.PictureBox();
            this.step4PictureBox = new System.Windows.Forms.PictureBox();
            this.doneImagePictureBox = new System.Windows.Forms.PictureBox();
            this.activeImagePictureBox = new System.Windows.Forms.PictureBox();
            this.pendingImagePictureBox = new System.Windows.Forms.PictureBox();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.mainMenuStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // mainMenuStrip
            //
            this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.activateMenuItem,
            this.licenceMenuItem});
            this.mainMenuStrip.Location = new System.Drawing.Point(0, 0);
            this.mainMenuStrip.Name = "mainMenuStrip";
            this.mainMenuStrip.Size = new System.Drawing.Size(660, 24);
            //
            // activateMenuItem
            //
            this.activateMenuItem.Name = "activateMenuItem";
            this.activateMenuItem.Text = "Activate";
            //
            // licenceMenuItem
            //
            this.licenceMenuItem.Name = "licenceMenuItem";
            this.licenceMenuItem.Text = "Licence";
            //
            // licenceTypeLabel
            //
            this.licenceTypeLabel.Location = new System.Drawing.Point(12, 36);
            this.licenceTypeLabel.Name = "licenceTypeLabel";
            this.licenceTypeLabel.Size = new System.Drawing.Size(260, 20);
            this.licenceTypeLabel.Text = "";
            //
            // licenceInfoLabel
            //
            this.licenceInfoLabel.Location = new System.Drawing.Point(12, 60);
            this.licenceInfoLabel.Name = "licenceInfoLabel";
            this.licenceInfoLabel.Size = new System.Drawing.Size(260, 40);
            this.licenceInfoLabel.Text = "";
            //
            // maintenanceWarningPictureBox
            //
            this.maintenanceWarningPictureBox.Location = new System.Drawing.Point(12, 252);
            this.maintenanceWarningPictureBox.Name = "maintenanceWarningPictureBox";
            this.maintenanceWarningPictureBox.Size = new System.Drawing.Size(16, 16);
            this.maintenanceWarningPictureBox.Image = BlankImage(System.Drawing.Color.Orange);
            this.maintenanceWarningPictureBox.Visible = false;
            //
            // maintenanceWarningLabel
            //
            this.maintenanceWarningLabel.Location = new System.Drawing.Point(36, 252);
            this.maintenanceWarningLabel.Name = "maintenanceWarningLabel";
            this.maintenanceWarningLabel.Size = new System.Drawing.Size(236, 20);
            this.maintenanceWarningLabel.Text = "";
            this.maintenanceWarningLabel.Visible = false;
            //
            // maintenanceLinkLabel
            //
            this.maintenanceLinkLabel.Location = new System.Drawing.Point(36, 272);
            this.maintenanceLinkLabel.Name = "maintenanceLinkLabel";
            this.maintenanceLinkLabel.Size = new System.Drawing.Size(236, 20);
            this.maintenanceLinkLabel.Text = "";
            this.maintenanceLinkLabel.Visible = false;
            //
            // statusLabel
            //
            this.statusLabel.Location = new System.Drawing.Point(12, 110);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(316, 20);
            this.statusLabel.Text = "";
            //
            // step1PictureBox
            //
            this.step1PictureBox.Location = new System.Drawing.Point(12, 140);
            this.step1PictureBox.Name = "step1PictureBox";
            this.step1PictureBox.Size = new System.Drawing.Size(16, 16);
            //
            // step1Label
            //
            this.step1Label.Location = new System.Drawing.Point(36, 140);
            this.step1Label.Name = "step1Label";
            this.step1Label.Size = new System.Drawing.Size(150, 20);
            this.step1Label.Text = "Step 1";
            //
            // detailLabel1
            //
            this.detailLabel1.Location = new System.Drawing.Point(192, 140);
            this.detailLabel1.Name = "detailLabel1";
            this.detailLabel1.Size = new System.Drawing.Size(136, 20);
            this.detailLabel1.Text = "";
            //
            // step2PictureBox
            //
            this.step2PictureBox.Location = new System.Drawing.Point(12, 168);
            this.step2PictureBox.Name = "step2PictureBox";
            this.step2PictureBox.Size = new System.Drawing.Size(16, 16);
            //
            // step2Label
            //
            this.step2Label.Location = new System.Drawing.Point(36, 168);
            this.step2Label.Name = "step2Label";
            this.step2Label.Size = new System.Drawing.Size(150, 20);
            this.step2Label.Text = "Step 2";
            //
            // detailLabel2
            //
            this.detailLabel2.Location = new System.Drawing.Point(192, 168);
            this.detailLabel2.Name = "detailLabel2";
            this.detailLabel2.Size = new System.Drawing.Size(136, 20);
            this.detailLabel2.Text = "";
            //
            // step3PictureBox
            //
            this.step3PictureBox.Location = new System.Drawing.Point(12, 196);
            this.step3PictureBox.Name = "step3PictureBox";
            this.step3PictureBox.Size = new System.Drawing.Size(16, 16);
            //
            // step3Label
            //
            this.step3Label.Location = new System.Drawing.Point(36, 196);
            this.step3Label.Name = "step3Label";
            this.step3Label.Size = new System.Drawing.Size(150, 20);
            this.step3Label.Text = "Step 3";
            //
            // detailLabel3
            //
            this.detailLabel3.Location = new System.Drawing.Point(192, 196);
            this.detailLabel3.Name = "detailLabel3";
            this.detailLabel3.Size = new System.Drawing.Size(136, 20);
            this.detailLabel3.Text = "";
            //
            // step4PictureBox
            //
            this.step4PictureBox.Location = new System.Drawing.Point(12, 224);
            this.step4PictureBox.Name = "step4PictureBox";
            this.step4PictureBox.Size = new System.Drawing.Size(16, 16);
            //
            // step4Label
            //
            this.step4Label.Location = new System.Drawing.Point(36, 224);
            this.step4Label.Name = "step4Label";
            this.step4Label.Size = new System.Drawing.Size(150, 20);
            this.step4Label.Text = "Step 4";
            //
            // detailLabel4
            //
            this.detailLabel4.Location = new System.Drawing.Point(192, 224);
            this.detailLabel4.Name = "detailLabel4";
            this.detailLabel4.Size = new System.Drawing.Size(136, 20);
            this.detailLabel4.Text = "";
            //
            // lblBarcode
            //
            this.lblBarcode.Location = new System.Drawing.Point(340, 40);
            this.lblBarcode.Name = "lblBarcode";
            this.lblBarcode.Size = new System.Drawing.Size(300, 20);
            this.lblBarcode.Text = "";
            //
            // lblData
            //
            this.lblData.Location = new System.Drawing.Point(340, 64);
            this.lblData.Name = "lblData";
            this.lblData.Size = new System.Drawing.Size(300, 20);
            this.lblData.Text = "";
            //
            // lblLastRead
            //
            this.lblLastRead.Location = new System.Drawing.Point(340, 88);
            this.lblLastRead.Name = "lblLastRead";
            this.lblLastRead.Size = new System.Drawing.Size(300, 20);
            this.lblLastRead.Text = "";
            //
            // lblStatus
            //
            this.lblStatus.Location = new System.Drawing.Point(340, 112);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(300, 20);
            this.lblStatus.Text = "";
            //
            // lblDeviceMessage
            //
            this.lblDeviceMessage.Location = new System.Drawing.Point(340, 136);
            this.lblDeviceMessage.Name = "lblDeviceMessage";
            this.lblDeviceMessage.Size = new System.Drawing.Size(300, 36);
            this.lblDeviceMessage.Text = "";
            //
            // lblDeviceMessage2
            //
            this.lblDeviceMessage2.Location = new System.Drawing.Point(340, 176);
            this.lblDeviceMessage2.Name = "lblDeviceMessage2";
            this.lblDeviceMessage2.Size = new System.Drawing.Size(300, 52);
            this.lblDeviceMessage2.Text = "";
            //
            // doneImagePictureBox
            //
            this.doneImagePictureBox.Image = BlankImage(System.Drawing.Color.Green);
            this.doneImagePictureBox.Name = "doneImagePictureBox";
            this.doneImagePictureBox.Visible = false;
            //
            // activeImagePictureBox
            //
            this.activeImagePictureBox.Image = BlankImage(System.Drawing.Color.RoyalBlue);
            this.activeImagePictureBox.Name = "activeImagePictureBox";
            this.activeImagePictureBox.Visible = false;
            //
            // pendingImagePictureBox
            //
            this.pendingImagePictureBox.Image = BlankImage(System.Drawing.Color.LightGray);
            this.pendingImagePictureBox.Name = "pendingImagePictureBox";
            this.pendingImagePictureBox.Visible = false;
            //
            // backgroundWorker1
            //
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.LicenceCheck_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.LicenceCheck_RunWorkerCompleted);
            //
            // Main
            //
            this.ClientSize = new System.Drawing.Size(660, 300);
            this.Controls.Add(this.mainMenuStrip);
            this.Controls.Add(this.licenceTypeLabel);
            this.Controls.Add(this.licenceInfoLabel);
            this.Controls.Add(this.maintenanceWarningPictureBox);
            this.Controls.Add(this.maintenanceWarningLabel);
            this.Controls.Add(this.maintenanceLinkLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.step1PictureBox);
            this.Controls.Add(this.step1Label);
            this.Controls.Add(this.detailLabel1);
            this.Controls.Add(this.step2PictureBox);
            this.Controls.Add(this.step2Label);
            this.Controls.Add(this.detailLabel2);
            this.Controls.Add(this.step3PictureBox);
            this.Controls.Add(this.step3Label);
            this.Controls.Add(this.detailLabel3);
            this.Controls.Add(this.step4PictureBox);
            this.Controls.Add(this.step4Label);
            this.Controls.Add(this.detailLabel4);
            this.Controls.Add(this.lblBarcode);
            this.Controls.Add(this.lblData);
            this.Controls.Add(this.lblLastRead);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblDeviceMessage);
            this.Controls.Add(this.lblDeviceMessage2);
            this.Controls.Add(this.doneImagePictureBox);
            this.Controls.Add(this.activeImagePictureBox);
            this.Controls.Add(this.pendingImagePictureBox);
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "Main";
            this.Text = "BarCodeRecognition";
            this.Load += new System.EventHandler(this.Main_Load);
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
