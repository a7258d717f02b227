namespace Replay {
	partial class EditParameters {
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
            this.components = new System.ComponentModel.Container();
            this.lBParams = new System.Windows.Forms.ListBox();
            this.lName = new System.Windows.Forms.Label();
            this.lNameCaption = new System.Windows.Forms.Label();
            this.lValueCaption = new System.Windows.Forms.Label();
            this.bClose = new System.Windows.Forms.Button();
            this.tBValue = new System.Windows.Forms.TextBox();
            this.cMStbValue = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.chooseFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cMStbValue.SuspendLayout();
            this.SuspendLayout();
            // 
            // lBParams
            // 
            this.lBParams.FormattingEnabled = true;
            this.lBParams.Location = new System.Drawing.Point(12, 12);
            this.lBParams.Name = "lBParams";
            this.lBParams.Size = new System.Drawing.Size(260, 160);
            this.lBParams.TabIndex = 0;
            this.lBParams.SelectedIndexChanged += new System.EventHandler(this.lBParams_SelectedIndexChanged);
            //
            // lName
            // 
            this.lName.AutoSize = true;
            this.lName.Location = new System.Drawing.Point(53, 183);
            this.lName.Name = "lName";
            this.lName.Size = new System.Drawing.Size(0, 13);
            this.lName.TabIndex = 1;
            // 
            // lNameCaption
            // 
            this.lNameCaption.AutoSize = true;
            this.lNameCaption.Location = new System.Drawing.Point(12, 183);
            this.lNameCaption.Name = "lNameCaption";
            this.lNameCaption.Size = new System.Drawing.Size(38, 13);
            this.lNameCaption.TabIndex = 2;
            this.lNameCaption.Text = "Name:";
            // 
            // lValueCaption
            // 
            this.lValueCaption.AutoSize = true;
            this.lValueCaption.Location = new System.Drawing.Point(12, 206);
            this.lValueCaption.Name = "lValueCaption";
            this.lValueCaption.Size = new System.Drawing.Size(37, 13);
            this.lValueCaption.TabIndex = 3;
            this.lValueCaption.Text = "Value:";
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(197, 229);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 5;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // tBValue
            // 
            this.tBValue.ContextMenuStrip = this.cMStbValue;
            this.tBValue.Location = new System.Drawing.Point(55, 203);
            this.tBValue.Name = "tBValue";
            this.tBValue.Size = new System.Drawing.Size(217, 20);
            this.tBValue.TabIndex = 6;
            this.tBValue.TextChanged += new System.EventHandler(this.tBValue_TextChanged);
            // 
            // cMStbValue
            // 
            this.cMStbValue.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.chooseFileToolStripMenuItem});
            this.cMStbValue.Name = "cMStbValue";
            this.cMStbValue.Size = new System.Drawing.Size(153, 48);
            this.cMStbValue.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cMStbValue_ItemClicked);
            // 
            // chooseFileToolStripMenuItem
            // 
            this.chooseFileToolStripMenuItem.Name = "chooseFileToolStripMenuItem";
            this.chooseFileToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.chooseFileToolStripMenuItem.Text = "Choose file...";
            //
            // EditParameters
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 264);
            this.Controls.Add(this.tBValue);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.lValueCaption);
            this.Controls.Add(this.lNameCaption);
            this.Controls.Add(this.lName);
            this.Controls.Add(this.lBParams);
            this.Name = "EditParameters";
            this.Text = "Edit Parameters...";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EditParameters_FormClosing);
            this.cMStbValue.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ListBox lBParams;
        private System.Windows.Forms.Label lName;
        private System.Windows.Forms.Label lNameCaption;
        private System.Windows.Forms.Label lValueCaption;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.TextBox tBValue;
        private System.Windows.Forms.ContextMenuStrip cMStbValue;
        private System.Windows.Forms.ToolStripMenuItem chooseFileToolStripMenuItem;
    }
}
