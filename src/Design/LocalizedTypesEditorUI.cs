using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BrariRen.Web.Localization.Design
{
	/// <summary>
	/// Provides the visual interface for the LocalizedTypesEditor class.
	/// </summary>
	public class LocalizedTypesEditorUI : Form
	{
		private TreeView tvTypes;
		private Button btnOK;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		IWindowsFormsEditorService _editorSvc = null;

		LocalizedTypes _ltypes = null;
		/// <summary>
		/// Gets or sets the LocalizedTypes object shown by this form.
		/// </summary>
		public LocalizedTypes LocalizedTypes
		{
			get {
				return _ltypes;
			}
			set {_ltypes = value;}
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="svc">The system-provided service that provides access to the member designer to which this object belongs to.</param>
		public LocalizedTypesEditorUI(IWindowsFormsEditorService svc)
		{
			InitializeComponent();
			_editorSvc = svc;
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
			this.tvTypes = new System.Windows.Forms.TreeView();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// tvTypes
			// 
			this.tvTypes.ImageIndex = -1;
			this.tvTypes.Location = new System.Drawing.Point(16, 16);
			this.tvTypes.Name = "tvTypes";
			this.tvTypes.SelectedImageIndex = -1;
			this.tvTypes.Size = new System.Drawing.Size(248, 272);
			this.tvTypes.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(381, 16);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "OK";
			// 
			// LocalizedTypesEditorUI
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 333);
			this.Controls.Add(this.tvTypes);
			this.Controls.Add(this.btnOK);
			this.Name = "LocalizedTypesEditorUI";
			this.Text = "LocalizedTypesEditorUI";
			this.Load += new System.EventHandler(this.LocalizedTypesEditorUI_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The tree is built on Load, so LocalizedTypes must be set before ShowDialog. Each type
		/// becomes a root node whose children are its localizable property names.
		/// </summary>
		private void LocalizedTypesEditorUI_Load (object sender, EventArgs e)
		{
			foreach (LocalizedProperties lp in _ltypes.LocalizedPropertySet())
			{
				TreeNode typenode = tvTypes.Nodes.Add (lp.Container.ToString ());
				foreach (string prop in lp.Properties)
				{
					typenode.Nodes.Add (prop);
				}
			}
		}
	}
}
