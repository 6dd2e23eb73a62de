using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BrariRen.Licensing;
using BrariRen.Web.Localization.Design;

namespace BrariRen.Web.Localization 
{
	/// <summary>
	/// Renders a localization interface as a <select> HTML list.
	/// </summary>
	[ ParseChildren (true, "Items" ),
	  LicenseProvider(typeof(ELNEROWebLicenseProvider)),
	  ToolboxBitmap (typeof (CulturePicker), "images.CulturePicker.bmp")
	]
	public class CulturePicker : WebControl, ILicenseInfo
	{
		ELNEROLicense license;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public CulturePicker () : this (false)
		{
		}


		/// <summary>
	    /// Initializes a new instance.
	    /// </summary>
		[ EditorBrowsable (EditorBrowsableState.Never) ]
		public CulturePicker (bool showDialogs) : base (HtmlTextWriterTag.Select)
		{
			license = null;

			// The license check runs only when there is no current HTTP request, as in the
			// designer, so pages served at run time skip it.
			if (HttpContext.Current == null)
			{
				if (showDialogs)
				{
					ELNEROWebLicenseProvider lp = new ELNEROWebLicenseProvider ();
					lp.ShowDialogs = showDialogs;

					// With dialogs requested, the provider is asked directly and any license it
					// returns is disposed at once, so Dispose has nothing left to release on this
					// path.
					license = (ELNEROLicense) lp.GetLicense (null, typeof (CulturePicker), this, false);
					if (license != null)
					{
						license.Dispose ();
						license = null;
					}
				}
				else
					license = (ELNEROLicense) LicenseManager.Validate (typeof (CulturePicker), this);
			}
			
			autoUICulture = true;
			autoCulture = true;
			autoPostBack = false;
			EnableViewState = false;
			items = new CultureListItemCollection ();
		}

		bool autoCulture;

		/// <summary>
		/// Gets or sets a value indicating whether the CurrentCulture property is set automatically from the selected item.
		/// </summary>
		[ Category ("Behavior") ]
		[ DefaultValue( true ) ]
		[ Description ("Automatically set the CurrentCulture if a specific culture is selected.") ]
		public bool AutoCulture 
		{
			get { return autoCulture; }
			set { autoCulture = value; }
		}


		bool autoPostBack;

		/// <summary>
		/// Gets or sets a value indicating whether the postback is automatically triggered after the selection of the control is changed.
		/// </summary>
		[ Category ("Behavior") ]
		[ DefaultValue( false ) ]
		[ Description ("Automatically postback to the server after selection is changed.") ]
		public bool AutoPostBack 
		{
			get { return autoPostBack; }
			set { autoPostBack = value; }
		}


		bool autoUICulture;

		/// <summary>
		/// Gets or sets a value indicating whether the CurrentUICulture property is set automatically from the selected item.
		/// </summary>
		[ Category ("Behavior") ]
		[ DefaultValue( true ) ]
		[ Description ("Automatically set the CurrentUICulture.") ]
		public bool AutoUICulture
		{
			get { return autoUICulture; }
			set { autoUICulture = value; }
		}


		CultureListItemCollection items;
		/// <summary>
		/// Gets access to the Items collection.
		/// </summary>
		[ Description ("The collection of items in the list.") ]
		[ PersistenceMode (PersistenceMode.InnerProperty) ]
		public CultureListItemCollection Items 
		{
			get { return items; }
		}


		/// <summary>
		/// Writes out additional attributes for the CulturePicker, such as the OnChange attribute.
		/// </summary>
		protected override void AddAttributesToRender (HtmlTextWriter writer) 
		{
			if ( Page != null )
            {
				// This throws unless the control renders inside a server form, because the
				// selection comes back only as a posted form field.
				Page.VerifyRenderingInServerForm (this);
				if ( autoPostBack ) 
				{
					writer.AddAttribute (HtmlTextWriterAttribute.Onchange, Page.GetPostBackClientEvent (this, String.Empty));
					writer.AddAttribute ("language", "javascript");
				}
			}

			// The field name must be UniqueID, because OnInit reads Page.Request[UniqueID] on
			// postback.
			writer.AddAttribute (HtmlTextWriterAttribute.Name, UniqueID);

			base.AddAttributesToRender(writer);
		}


		/// <summary>
		/// Cleans up resources and memory used by the CulturePicker instance.
		/// </summary>
		public override void Dispose()
		{
			if (license != null)
			{
				license.Dispose ();
				license = null;
			}
			
			base.Dispose ();
		}

		/// <summary>
		/// Render the inner contents of the CulturePicker to the output stream.
		/// </summary>
		protected override void RenderContents (HtmlTextWriter writer) 
		{
			
			// This is in case, at design-time, the user
			// just clicks "OK" on the collection builder. In that case,
			// no items will exist. We add one item to ensure that the
			// user sees a predefined label at design-time.
			if ((Site != null) && (Site.DesignMode) && (items.Count == 0)) 
			{
				writer.RenderBeginTag(HtmlTextWriterTag.Option);
				writer.Write(ID);
				writer.RenderEndTag();
				return;
			}

			bool selectedExists = false;
			// At most one item may be selected. A second selected item throws during render, after
			// the earlier options have already been written.
			foreach (CultureListItem item in items ) 
			{
				writer.WriteBeginTag ("option");

				if (item.Selected) 
				{
					if (selectedExists) 
						throw new HttpException ("A CulturePicker cannot have multiple items selected.");

					selectedExists = true;
					writer.WriteAttribute ("selected", "selected", false);
				}

				// The option value is the culture's name, which OnInit turns back into a
				// CultureInfo on postback.
				writer.WriteAttribute ("value", item.Culture.ToString (), true);
				writer.Write (">");
				HttpUtility.HtmlEncode (item.Text, writer);
				writer.WriteEndTag ("option");
				writer.WriteLine ();
			}
		}


		/// <summary>
		/// Determines at OnInit time whether to update the control value with the last selected value.
		/// </summary>
		protected override void OnInit (EventArgs e) 
		{
			string culture = null;
			// The request is read only on postback. A first request leaves culture null, so no
			// item is selected and the thread cultures are untouched.
			if ( Page != null && Page.IsPostBack )
				culture = Page.Request[UniqueID];

			CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
			if ( null != culture && culture != string.Empty) 
			{
				try
				{
					ci = new CultureInfo (culture);
					// A valid culture that no item carries still deselects every item and leaves
					// the thread cultures unchanged.
					SelectItem (ci);
				}
				catch (CultureNotFoundException)
				{
					// A posted value that names no culture keeps the invariant culture, as an empty one does.
				}
			}

			// Selection happens before base.OnInit, so handlers of this control's Init event
			// already see the thread cultures that were set.
			base.OnInit (e);
		}


		/// <summary>
		/// This is hidden from the property grid only; values still pass through to the base
		/// control and render.
		/// </summary>
		[Browsable(false)]
		public override Color BorderColor
		{
			get
			{
				return base.BorderColor;
			}

			set
			{
				base.BorderColor = value;
			}
		}

		[Browsable(false)]
		public override BorderStyle BorderStyle
		{
			get
			{
				return base.BorderStyle;
			}

			set
			{
				base.BorderStyle = value;
			}
		}

		[ Browsable (false) ]
		public override Unit BorderWidth
		{
			get
			{
				return base.BorderWidth;
			}

			set
			{
				base.BorderWidth = value;
			}
		}

		[ Browsable (false),
		  Bindable (false), 
		  EditorBrowsable(EditorBrowsableState.Never),
		] 
		public override string ToolTip 
		{ 
			// ToolTip always reads empty and ignores sets, so no title attribute is ever rendered.
			get {return string.Empty; } 
			set {} 
		}

		[ Browsable (false),
		  Bindable (false),
		  EditorBrowsable(EditorBrowsableState.Never),
		]
		public override bool EnableViewState {
	    	// The selection is restored from the posted value, not from view state, so view state
	    	// always reports off and sets are ignored.
	    	get { return false; }
	    	set { return; }
		}


		void SelectItem (CultureInfo ci) 
		{
			foreach (CultureListItem item in items) 
			{
				// Every non-matching item is deselected, so after this call at most one item is
				// selected, which keeps the render rule.
				if (item.Culture.Equals (ci)) 
				{
					item.Selected = true;
					// A neutral culture such as "fr" is applied only to CurrentUICulture;
					// CurrentCulture is set only from a specific culture.
					if ((autoCulture) && !ci.IsNeutralCulture)
						Thread.CurrentThread.CurrentCulture = ci;
					if (autoUICulture)
						Thread.CurrentThread.CurrentUICulture = ci;

				} 
				else 
				{
					item.Selected = false;
				}
			}
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public bool ShouldSerializeEnableViewState() 
		{
	    	return false;
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public System.Drawing.Color GetDlgBackCol() 
		{
			return System.Drawing.Color.White;
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public System.Drawing.Icon GetIcon() 
		{
			return new System.Drawing.Icon (GetType().Module.Assembly.GetManifestResourceStream ("BrariRen.Web.Localization.images.tmglogo.ico"));
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public System.Drawing.Bitmap GetLogo() 
		{
			return new System.Drawing.Bitmap (GetType().Module.Assembly.GetManifestResourceStream ("BrariRen.Web.Localization.images.LocalizerRegLogo.gif"));
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public System.Drawing.Color GetLogoBackCol() 
		{
			return System.Drawing.Color.FromArgb(222,231,237);
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public System.Uri GetProductUri() 
		{
			return new System.Uri ("http://www.product.example");
		}

		[EditorBrowsable (EditorBrowsableState.Never)]
		public int GetProductData() 
		{
			return 11002;
		}
	}
}
