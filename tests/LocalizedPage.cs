using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrariRen.Web.Localization.Tests
{
	/// <summary>
	/// A code-behind class as Visual Studio writes it; its resources are LocalizedPage.resx and LocalizedPage.fr.resx.
	/// </summary>
	public class LocalizedPage : Page
	{
		public Label Label1;
		public DropDownList DropDownList1;
		public CulturePicker CulturePicker1;
		public TableCell Cell1;
		public Localizer localizer1;
		private IContainer components;

		/// <summary>
		/// The Localization style that InitializeComponent gives the Localizer.
		/// </summary>
		public LocalizationStyle Style = LocalizationStyle.OnLoad;

		/// <summary>
		/// The text of Label1 and the thread's cultures once the page's Load has run.
		/// </summary>
		public string TextAfterLoad;
		public CultureInfo CultureAfterLoad, UICultureAfterLoad;

		override protected void OnInit(EventArgs e)
		{
			// The Localizer is created and attached to the page before base.OnInit raises Init.
			InitializeComponent();
			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			// base.OnLoad runs first so that Load handlers, OnLoad localization among them, are
			// done before the values are recorded.
			base.OnLoad(e);
			TextAfterLoad = Label1.Text;
			CultureAfterLoad = Thread.CurrentThread.CurrentCulture;
			UICultureAfterLoad = Thread.CurrentThread.CurrentUICulture;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer1 = new BrariRen.Web.Localization.Localizer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
			this.localizer1.Localization = Style;
			this.localizer1.Page = this;
			((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
		}
	}

	/// <summary>
	/// Stands for the page class that ASP.NET compiles from the .aspx: it builds the markup's controls.
	/// </summary>
	public class CompiledPage : LocalizedPage
	{
		public CompiledPage()
		{
			CulturePicker1 = new CulturePicker();
			CulturePicker1.ID = "CulturePicker1";
			CulturePicker1.AutoPostBack = true;
			CulturePicker1.Items.Add(new CultureListItem("invariant"));
			CulturePicker1.Items.Add(new CultureListItem("french", new CultureInfo("fr-FR")));
			CulturePicker1.Items.Add(new CultureListItem("japanese", new CultureInfo("ja")));
			Label1 = new Label();
			Label1.ID = "Label1";
			Label1.Text = "markup";
			DropDownList1 = new DropDownList();
			DropDownList1.ID = "DropDownList1";
			DropDownList1.Items.Add("one");
			DropDownList1.Items.Add("two");
			Cell1 = new TableCell();
			Cell1.ID = "Cell1";
			Cell1.Text = "markup";
			Controls.Add(CulturePicker1);
			Controls.Add(Label1);
			Controls.Add(DropDownList1);
			Controls.Add(Cell1);
		}

		/// <summary>
		/// The form that stands around the controls in the .aspx is left out: Mono's HtmlForm needs a web host.
		/// </summary>
		public override void VerifyRenderingInServerForm(Control control)
		{
		}

		/// <summary>
		/// Processes a request with the given query (a postback when it holds __VIEWSTATE) on a thread
		/// in the invariant culture, and returns the output.
		/// </summary>
		public string Process(string query)
		{
			StringWriter writer = new StringWriter();
			// The request may change the thread's cultures, so they are saved here and restored in
			// finally. Later tests on the same thread then start from their own cultures.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
			try
			{
				// Each request starts from the invariant culture, so expected texts do not depend
				// on the machine's settings.
				Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
				ProcessRequest(new HttpContext(new HttpRequest("Default.aspx", "http://localhost/Default.aspx", query), new HttpResponse(writer)));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = uiCulture;
			}
			return writer.ToString();
		}
	}
}
