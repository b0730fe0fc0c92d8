/*
 * A skinned help dialog that shows an image and text from the form's resources about the CVV2
 * code; its one button sets DialogResult to OK to dismiss it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace ContactProvider.UI {
  public class SecurityCodeForm : Valdazo.Skins.SkinForm {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private Valdazo.Skins.SkinButton skinButton1;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
   
		protected override void Dispose( bool disposing ) {
		
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
		
			base.Dispose( disposing );
		
	}
		#region Windows Form Designer generated code
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SecurityCodeForm));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.skinButton1 = new Valdazo.Skins.SkinButton();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(31, 70);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(392, 144);
			this.pictureBox1.TabIndex = 7;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(7, 6);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(435, 56);
			this.label1.TabIndex = 6;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// skinButton1
			// 
			this.skinButton1.Location = new System.Drawing.Point(367, 220);
			this.skinButton1.Name = "skinButton1";
			this.skinButton1.Size = new System.Drawing.Size(75, 23);
			this.skinButton1.TabIndex = 8;
			this.skinButton1.Text = "&Close";
			this.skinButton1.UseVisualStyleBackColor = true;
			this.skinButton1.Click += new System.EventHandler(this.skinButton1_Click);
			// 
			// SecurityCodeForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(454, 254);
			this.Controls.Add(this.skinButton1);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.label1);
			this.Name = "SecurityCodeForm";
			this.ShowInTaskbar = false;
			this.Text = "What is a CVV2 Code?";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
    #endregion

    public SecurityCodeForm()
        {
      this.InitializeComponent();

    }
    private void skinButton1_Click(object sender, EventArgs e) {
        // On a form shown with ShowDialog, setting DialogResult closes it and returns OK to the
        // caller; a modeless form stays open.
        DialogResult = DialogResult.OK;
        
    } 
  }
}
