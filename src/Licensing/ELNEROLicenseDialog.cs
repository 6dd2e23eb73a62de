/*
 * Shows a fixed-size modal dialog about a product licence. The constructor builds the controls and
 * then fills in the icon, colours, logo, licence line and product link from an ILicenseInfo and
 * the licence. Clicking the link opens its text through Process.Start, and OK closes the dialog
 * with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace BrariRen.Licensing
{
	/// <summary>
	/// Shows the licence of a product: its logo, the licence type, the product number and a link to the product.
	/// </summary>
	internal class ELNEROLicenseDialog : Form
	{
		private PictureBox pbLogo;
		private Label lblLicense;
		private LinkLabel llProduct;
		private Button btnOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="info">The product whose licence is shown.</param>
		/// <param name="license">The licence granted.</param>
		public ELNEROLicenseDialog(ILicenseInfo info, ELNEROLicense license)
		{
			// InitializeComponent has to run first, because the lines below write to controls it
			// creates.
			InitializeComponent();
			this.Icon = info.GetIcon();
			this.BackColor = info.GetDlgBackCol();
			this.pbLogo.Image = info.GetLogo();
			this.pbLogo.BackColor = info.GetLogoBackCol();
			// For a trial licence this reads "Trial licence, product number " followed by whatever
			// GetProductData returns.
			this.lblLicense.Text = license.LicenseType + " licence, product number " + info.GetProductData();
			this.llProduct.Text = info.GetProductUri().ToString();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.pbLogo = new System.Windows.Forms.PictureBox();
			this.lblLicense = new System.Windows.Forms.Label();
			this.llProduct = new System.Windows.Forms.LinkLabel();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pbLogo
			// 
			this.pbLogo.Location = new System.Drawing.Point(16, 16);
			this.pbLogo.Name = "pbLogo";
			this.pbLogo.Size = new System.Drawing.Size(248, 64);
			this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pbLogo.TabIndex = 0;
			// 
			// lblLicense
			// 
			this.lblLicense.Location = new System.Drawing.Point(16, 96);
			this.lblLicense.Name = "lblLicense";
			this.lblLicense.Size = new System.Drawing.Size(248, 16);
			this.lblLicense.TabIndex = 1;
			// 
			// llProduct
			// 
			this.llProduct.Location = new System.Drawing.Point(16, 120);
			this.llProduct.Name = "llProduct";
			this.llProduct.Size = new System.Drawing.Size(248, 16);
			this.llProduct.TabIndex = 2;
			this.llProduct.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llProduct_LinkClicked);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(189, 152);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			// 
			// ELNEROLicenseDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(280, 189);
			this.Controls.Add(this.pbLogo);
			this.Controls.Add(this.lblLicense);
			this.Controls.Add(this.llProduct);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ELNEROLicenseDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Licence";
			this.ResumeLayout(false);

		}
		#endregion

		private void llProduct_LinkClicked (object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The link shows the product URI as text, so that string is what Process.Start opens.
			Process.Start (llProduct.Text);
		}
	}
}
