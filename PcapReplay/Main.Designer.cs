namespace Replay {
	partial class Main {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.cBRealtime = new System.Windows.Forms.CheckBox();
            this.cBStream = new System.Windows.Forms.ComboBox();
            this.cBDissector = new System.Windows.Forms.ComboBox();
            this.cBTunneler = new System.Windows.Forms.ComboBox();
            this.cBOutput = new System.Windows.Forms.ComboBox();
            this.bRunCustom = new System.Windows.Forms.Button();
            this.cBThread = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cBRealtime
            // 
            this.cBRealtime.AutoSize = true;
            this.cBRealtime.Location = new System.Drawing.Point(109, 124);
            this.cBRealtime.Name = "cBRealtime";
            this.cBRealtime.Size = new System.Drawing.Size(67, 17);
            this.cBRealtime.TabIndex = 3;
            this.cBRealtime.Text = "Realtime";
            this.cBRealtime.UseVisualStyleBackColor = true;
            // 
            // cBStream
            // 
            this.cBStream.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBStream.FormattingEnabled = true;
            this.cBStream.Location = new System.Drawing.Point(12, 12);
            this.cBStream.Name = "cBStream";
            this.cBStream.Size = new System.Drawing.Size(420, 21);
            this.cBStream.TabIndex = 7;
            // 
            // cBDissector
            // 
            this.cBDissector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBDissector.FormattingEnabled = true;
            this.cBDissector.Location = new System.Drawing.Point(12, 39);
            this.cBDissector.Name = "cBDissector";
            this.cBDissector.Size = new System.Drawing.Size(420, 21);
            this.cBDissector.TabIndex = 8;
            // 
            // cBTunneler
            // 
            this.cBTunneler.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBTunneler.FormattingEnabled = true;
            this.cBTunneler.Location = new System.Drawing.Point(12, 66);
            this.cBTunneler.Name = "cBTunneler";
            this.cBTunneler.Size = new System.Drawing.Size(420, 21);
            this.cBTunneler.TabIndex = 9;
            // 
            // cBOutput
            // 
            this.cBOutput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cBOutput.FormattingEnabled = true;
            this.cBOutput.Location = new System.Drawing.Point(12, 93);
            this.cBOutput.Name = "cBOutput";
            this.cBOutput.Size = new System.Drawing.Size(420, 21);
            this.cBOutput.TabIndex = 10;
            // 
            // bRunCustom
            // 
            this.bRunCustom.Location = new System.Drawing.Point(12, 120);
            this.bRunCustom.Name = "bRunCustom";
            this.bRunCustom.Size = new System.Drawing.Size(75, 23);
            this.bRunCustom.TabIndex = 11;
            this.bRunCustom.Text = "Start";
            this.bRunCustom.UseVisualStyleBackColor = true;
            this.bRunCustom.Click += new System.EventHandler(this.bRunCustom_Click);
            // 
            // cBThread
            // 
            this.cBThread.AutoSize = true;
            this.cBThread.Location = new System.Drawing.Point(190, 124);
            this.cBThread.Name = "cBThread";
            this.cBThread.Size = new System.Drawing.Size(60, 17);
            this.cBThread.TabIndex = 14;
            this.cBThread.Text = "Thread";
            this.cBThread.UseVisualStyleBackColor = true;
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(447, 151);
            this.Controls.Add(this.cBThread);
            this.Controls.Add(this.bRunCustom);
            this.Controls.Add(this.cBOutput);
            this.Controls.Add(this.cBTunneler);
            this.Controls.Add(this.cBDissector);
            this.Controls.Add(this.cBStream);
            this.Controls.Add(this.cBRealtime);
            this.Name = "Main";
            this.Text = "Replay";
            this.Load += new System.EventHandler(this.Main_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox cBRealtime;
        private System.Windows.Forms.ComboBox cBStream;
        private System.Windows.Forms.ComboBox cBDissector;
        private System.Windows.Forms.ComboBox cBTunneler;
        private System.Windows.Forms.ComboBox cBOutput;
        private System.Windows.Forms.Button bRunCustom;
        private System.Windows.Forms.CheckBox cBThread;
    }
}
