namespace RPGWorldServer
{
    partial class Form1
    {


        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btnStartServer = new System.Windows.Forms.Button();
            this.btnStopServer = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtListenOn = new System.Windows.Forms.TextBox();
            this.txtPathToDedicatedServer = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtServerArguments = new System.Windows.Forms.TextBox();
            this.btnTestConnection = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.txtCustomerGUID = new System.Windows.Forms.TextBox();
            this.btnLaunchManagementConsole = new System.Windows.Forms.Button();
            this.textLogMessages = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btnClearLog = new System.Windows.Forms.Button();
            this.chkHealthMonitor = new System.Windows.Forms.CheckBox();
            this.btnLookForZonesToLaunch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            //
            // btnStartServer
            //
            this.btnStartServer.Location = new System.Drawing.Point(14, 346);
            this.btnStartServer.Name = "btnStartServer";
            this.btnStartServer.Size = new System.Drawing.Size(75, 23);
            this.btnStartServer.TabIndex = 0;
            this.btnStartServer.Text = "Start Server";
            this.btnStartServer.UseVisualStyleBackColor = true;
            this.btnStartServer.Click += new System.EventHandler(this.btnStartServer_Click);
            //
            // btnStopServer
            //
            this.btnStopServer.Enabled = false;
            this.btnStopServer.Location = new System.Drawing.Point(95, 346);
            this.btnStopServer.Name = "btnStopServer";
            this.btnStopServer.Size = new System.Drawing.Size(75, 23);
            this.btnStopServer.TabIndex = 1;
            this.btnStopServer.Text = "Stop Server";
            this.btnStopServer.UseVisualStyleBackColor = true;
            this.btnStopServer.Click += new System.EventHandler(this.btnStopServer_Click);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 161);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Listen On:";
            //
            // txtListenOn
            //
            this.txtListenOn.Location = new System.Drawing.Point(15, 178);
            this.txtListenOn.Name = "txtListenOn";
            this.txtListenOn.Size = new System.Drawing.Size(636, 20);
            this.txtListenOn.TabIndex = 3;
            //
            // txtPathToDedicatedServer
            // 
            this.txtPathToDedicatedServer.Location = new System.Drawing.Point(13, 35);
            this.txtPathToDedicatedServer.Name = "txtPathToDedicatedServer";
            this.txtPathToDedicatedServer.Size = new System.Drawing.Size(636, 20);
            this.txtPathToDedicatedServer.TabIndex = 4;
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 18);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(130, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Path to Dedicated Server:";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 66);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(94, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Server Arguments:";
            //
            // txtServerArguments
            //
            this.txtServerArguments.Location = new System.Drawing.Point(13, 83);
            this.txtServerArguments.Name = "txtServerArguments";
            this.txtServerArguments.Size = new System.Drawing.Size(636, 20);
            this.txtServerArguments.TabIndex = 6;
            //
            // btnTestConnection
            //
            this.btnTestConnection.Enabled = false;
            this.btnTestConnection.Location = new System.Drawing.Point(446, 346);
            this.btnTestConnection.Name = "btnTestConnection";
            this.btnTestConnection.Size = new System.Drawing.Size(206, 23);
            this.btnTestConnection.TabIndex = 8;
            this.btnTestConnection.Text = "Test Connection to Management Server";
            this.btnTestConnection.UseVisualStyleBackColor = true;
            this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 114);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(48, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "API Key:";
            //
            // txtCustomerGUID
            //
            this.txtCustomerGUID.Location = new System.Drawing.Point(14, 131);
            this.txtCustomerGUID.Name = "txtCustomerGUID";
            this.txtCustomerGUID.Size = new System.Drawing.Size(636, 20);
            this.txtCustomerGUID.TabIndex = 9;
            //
            // btnLaunchManagementConsole
            //
            this.btnLaunchManagementConsole.Location = new System.Drawing.Point(275, 346);
            this.btnLaunchManagementConsole.Name = "btnLaunchManagementConsole";
            this.btnLaunchManagementConsole.Size = new System.Drawing.Size(165, 23);
            this.btnLaunchManagementConsole.TabIndex = 11;
            this.btnLaunchManagementConsole.Text = "Launch Management Console";
            this.btnLaunchManagementConsole.UseVisualStyleBackColor = true;
            this.btnLaunchManagementConsole.Click += new System.EventHandler(this.btnLaunchManagementConsole_Click);
            //
            // textLogMessages
            //
            this.textLogMessages.Location = new System.Drawing.Point(14, 262);
            this.textLogMessages.Multiline = true;
            this.textLogMessages.Name = "textLogMessages";
            this.textLogMessages.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textLogMessages.Size = new System.Drawing.Size(636, 72);
            this.textLogMessages.TabIndex = 12;
            //
            // label5
            //
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(13, 246);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(79, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Log Messages:";
            //
            // btnClearLog
            //
            this.btnClearLog.Location = new System.Drawing.Point(577, 236);
            this.btnClearLog.Name = "btnClearLog";
            this.btnClearLog.Size = new System.Drawing.Size(75, 23);
            this.btnClearLog.TabIndex = 14;
            this.btnClearLog.Text = "Clear Log";
            this.btnClearLog.UseVisualStyleBackColor = true;
            this.btnClearLog.Click += new System.EventHandler(this.btnClearLog_Click);
            //
            // chkHealthMonitor
            //
            this.chkHealthMonitor.AutoSize = true;
            this.chkHealthMonitor.Location = new System.Drawing.Point(15, 216);
            this.chkHealthMonitor.Name = "chkHealthMonitor";
            this.chkHealthMonitor.Size = new System.Drawing.Size(138, 17);
            this.chkHealthMonitor.TabIndex = 15;
            this.chkHealthMonitor.Text = "Run Health Monitoring?";
            this.chkHealthMonitor.UseVisualStyleBackColor = true;
            //
            // btnLookForZonesToLaunch
            //
            this.btnLookForZonesToLaunch.Location = new System.Drawing.Point(382, 216);
            this.btnLookForZonesToLaunch.Name = "btnLookForZonesToLaunch";
            this.btnLookForZonesToLaunch.Size = new System.Drawing.Size(158, 23);
            this.btnLookForZonesToLaunch.TabIndex = 16;
            this.btnLookForZonesToLaunch.Text = "Look for Zones to Launch";
            this.btnLookForZonesToLaunch.UseVisualStyleBackColor = true;
            this.btnLookForZonesToLaunch.Click += new System.EventHandler(this.btnLookForZonesToLaunch_Click);
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(664, 387);
            this.Controls.Add(this.btnLookForZonesToLaunch);
            this.Controls.Add(this.chkHealthMonitor);
            this.Controls.Add(this.btnClearLog);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.textLogMessages);
            this.Controls.Add(this.btnLaunchManagementConsole);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtCustomerGUID);
            this.Controls.Add(this.btnTestConnection);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtServerArguments);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPathToDedicatedServer);
            this.Controls.Add(this.txtListenOn);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnStopServer);
            this.Controls.Add(this.btnStartServer);
            this.Name = "Form1";
            this.Text = "RPG World Server";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button StartServer;
        private System.Windows.Forms.Button StopServer;
        private System.Windows.Forms.Button btnStartServer;
        private System.Windows.Forms.Button btnStopServer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtListenOn;
        private System.Windows.Forms.TextBox txtPathToDedicatedServer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtServerArguments;
        private System.Windows.Forms.Button btnTestConnection;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtCustomerGUID;
        private System.Windows.Forms.Button btnLaunchManagementConsole;
        private System.Windows.Forms.TextBox textLogMessages;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnClearLog;
        private System.Windows.Forms.CheckBox chkHealthMonitor;
        private System.Windows.Forms.Button btnLookForZonesToLaunch;
    }
}
