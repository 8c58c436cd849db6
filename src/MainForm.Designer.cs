namespace V8_Timeout
{
    partial class MainForm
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

        private void InitializeComponent()
        {
            this.portCombo = new System.Windows.Forms.ComboBox();
            this.configurationBox = new System.Windows.Forms.GroupBox();
            this.button1 = new System.Windows.Forms.Button();
            this.dbox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.bbox = new System.Windows.Forms.ComboBox();
            this.configurationBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // portCombo
            // 
            this.portCombo.DisplayMember = "Yes";
            this.portCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.portCombo.FormattingEnabled = true;
            this.portCombo.Location = new System.Drawing.Point(6, 21);
            this.portCombo.Name = "portCombo";
            this.portCombo.Size = new System.Drawing.Size(143, 24);
            this.portCombo.TabIndex = 9;
            this.portCombo.TabStop = false;
            // 
            // configurationBox
            // 
            this.configurationBox.Controls.Add(this.portCombo);
            this.configurationBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.configurationBox.Location = new System.Drawing.Point(248, 122);
            this.configurationBox.Name = "configurationBox";
            this.configurationBox.Size = new System.Drawing.Size(155, 52);
            this.configurationBox.TabIndex = 17;
            this.configurationBox.TabStop = false;
            this.configurationBox.Text = "Configuration";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(13, 143);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(103, 23);
            this.button1.TabIndex = 18;
            this.button1.Text = "Set";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // dbox
            // 
            this.dbox.FormattingEnabled = true;
            this.dbox.Location = new System.Drawing.Point(116, 27);
            this.dbox.Name = "dbox";
            this.dbox.Size = new System.Drawing.Size(121, 21);
            this.dbox.TabIndex = 19;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 13);
            this.label1.TabIndex = 20;
            this.label1.Text = "Default Timeout :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(99, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "Bluetooth Timeout :";
            // 
            // bbox
            // 
            this.bbox.FormattingEnabled = true;
            this.bbox.Location = new System.Drawing.Point(116, 56);
            this.bbox.Name = "bbox";
            this.bbox.Size = new System.Drawing.Size(121, 21);
            this.bbox.TabIndex = 21;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(415, 186);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.bbox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.dbox);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.configurationBox);
            this.Name = "MainForm";
            this.Text = "V8 - Timeout";
            this.configurationBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox portCombo;
        private System.Windows.Forms.GroupBox configurationBox;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox dbox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox bbox;
    }
}
