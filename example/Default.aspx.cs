using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrariRen.Web.Localization;

namespace BrariRen.Web.Localization.Example
{
	/// <summary>
	/// The code-behind of Default.aspx: its Localizer gives the page's controls their texts
	/// from Default.aspx.resx and its fr and ja satellites.
	/// </summary>
	public class Default : System.Web.UI.Page
	{
		protected CulturePicker CulturePicker1;
		protected Label Label1;
		protected DropDownList DropDownList1;
		protected Localizer localizer1;
		private System.ComponentModel.IContainer components;

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer1 = new BrariRen.Web.Localization.Localizer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.localizer1.Page = this;
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
		}
		#endregion
	}
}
