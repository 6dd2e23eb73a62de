/*
 * A component dropped on a web form that applies resource values to the page's controls at run
 * time and keeps track, in the designer, of which properties must be written to resources. At run
 * time EndInit hooks the page's Load or PreRender event, and Localize builds a ResourceManager for
 * the page class, hands it with the page to StorageSupport.LocalizeControlsRecursive, and then
 * releases it. In the designer CanExtend creates a LocalizationExtenderProvider and subscribes to
 * component change events. OnComponentChanged and OnComponentAdded then record "ID.Property" keys
 * in StorageSupport. StorageSupport is shared state read by the design-time serializers. The
 * constructors check the license only when no HTTP request is current.
 */
namespace BrariRen.Web.Localization
{
	using System;
	using System.Reflection;
	using System.Globalization;
	using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
	using System.Collections;
	using System.Drawing;
	using System.Drawing.Design;
	using System.Resources;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.Design;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Windows.Forms.Design;
	using System.CodeDom;
	using BrariRen.Web.Localization.Design;
	using BrariRen.Licensing;

    /// <summary>
    /// The serializer attribute routes design-time code generation to LocalizerCodeDomSerializer.
    /// The filter attribute limits the toolbox item to System.Web.UI designers, and the license
    /// provider attribute is used by LicenseManager.Validate in the constructor.
    /// </summary>
    [ToolboxBitmap(typeof(Localizer), "images.Localizer.bmp"),
    DesignerSerializer(typeof(LocalizerCodeDomSerializer), typeof(CodeDomSerializer)),
    ToolboxItemFilter("System.Web.UI", System.ComponentModel.ToolboxItemFilterType.Require),
    LicenseProviderAttribute(typeof(ELNEROWebLicenseProvider))]
	public class Localizer : System.ComponentModel.Component, IExtenderProvider, ISupportInitialize, ILicenseInfo
	{
		/// <summary>
		/// Set only in the constructor outside an HTTP request. In dialog mode it is disposed at
		/// once; otherwise it is kept until design-time Dispose.
		/// </summary>
		private ELNEROLicense m_license = null;

        /// <summary>
        /// Read only by EndInit. OnLoad hooks Page.Load and OnPreRender hooks Page.PreRender; any
        /// other value hooks nothing, so Localize would have to be called directly.
        /// </summary>
        private LocalizationStyle m_localization = LocalizationStyle.OnLoad;
        [
        DefaultValue(LocalizationStyle.OnLoad),
        Description("Indicates whether to automatically attach to the Load or PreRender event."),
        DesignOnly(true)]
        public LocalizationStyle Localization
        {
            set { m_localization = value; }
            get { return m_localization; }
        }

        /// <summary>
        /// The setter accepts the invariant culture or any culture whose two-letter language is
        /// "fr" or "ja". For example fr-CA passes, while de-DE throws ArgumentOutOfRangeException
        /// and leaves the stored culture unchanged. An accepted value is also passed to the
        /// extender provider, which exists only after CanExtend has run in a designer.
        /// </summary>
        private CultureInfo m_cultureInfo = CultureInfo.InvariantCulture;
        [
        Description("Indicates the current Localizable Language.")]
        public CultureInfo Language
        {
            get { return m_cultureInfo; }
            set
            {
                if (!value.Equals(CultureInfo.InvariantCulture) &&
                    value.TwoLetterISOLanguageName != "fr" &&
                    value.TwoLetterISOLanguageName != "ja")
                {
                    throw new ArgumentOutOfRangeException("Language", value,
                        "This Trial version can only be used to produce Invariant, French and Japanese resources");
                }
                m_cultureInfo = value;
                if (m_extenderProvider != null)
                {
                    m_extenderProvider.SetLanguage(null, value);
                }
            }
        }

		/// <summary>
		/// Created lazily by CanExtend only when a designer host is available, so it stays null at
		/// run time. DesignerSync and the page branches of OnComponentChanged need it to exist.
		/// </summary>
		private LocalizationExtenderProvider m_extenderProvider = null;

        /// <summary>
        /// Every constructor ends in Localizer(bool), which creates this object, so the property
        /// accessors below can use it without a null check.
        /// </summary>
        private StorageSupport m_storageSupport = null;
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Browsable(false)]
        public LocalizedTypes LocalizedTypes
        {
            get { return m_storageSupport.LocalizedTypes; }
            set { m_storageSupport.LocalizedTypes = value; }
        }
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Browsable(false)]
        public StorageSupport StorageSupport
        {
            get { return m_storageSupport; }
        }

        private System.ComponentModel.Container components = null;
        private System.Resources.ResourceManager m_resources = null;
        /// <summary>
        /// The page whose controls are localized. It must be set before EndInit for the event
        /// hookup and before GetResourceManager, which reads its type.
        /// </summary>
        private TemplateControl m_page = null;
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Browsable(false)]
        public TemplateControl Page
        {
            get { return m_page; }
            set { m_page = value; }
        }

		#region Constructors

		/// <summary>
		/// Adding to the container means the container disposes this component.
		/// </summary>
		public Localizer(System.ComponentModel.IContainer container) : this()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
		}

        /// <summary>
        ///     Constructor used by Visual Studio.NET when adding webform to application
        /// </summary>
		public Localizer() : this(false)
		{
		}
		
		/// <summary>
		/// When no HTTP request is current, the license is checked. With dialogs, a provider is
		/// fetched directly and its license is disposed at once, leaving m_license null. Otherwise
		/// LicenseManager.Validate is used, which throws if no valid license is granted. Inside a
		/// request no check is made.
		/// </summary>
		public Localizer(bool showDialogs)
		{
            // only check for license if we are not running in a website
            if (null == HttpContext.Current)
            {
                if (showDialogs)
                {
                    ELNEROWebLicenseProvider provider = new ELNEROWebLicenseProvider();
                    provider.m_showDialogs = showDialogs;
                    m_license = (ELNEROLicense)provider.GetLicense(
                        null, typeof(Localizer), this, false);

                    if (null != m_license)
                    {
                        m_license.Dispose();
                        m_license = null;
                    }
                }
                else
                {
                    // validate license
                    m_license = (ELNEROLicense)System.ComponentModel.LicenseManager.Validate(typeof(Localizer), this);
                }
            }

            // Storage is built only after the license check, so a failed Validate leaves no partly
            // built state.
            m_storageSupport = new StorageSupport();
            m_storageSupport.LocalizedTypes = new LocalizedTypes();

            //This call is required by the Windows.Forms Designer.
            InitializeComponent();
		}


		#endregion Constructors

		#region Web Form Designer generated code

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
        }
		#endregion

        /// <summary>
        /// Pushes the current culture to the extender provider again, so CanExtend must already
        /// have created it.
        /// </summary>
        public void DesignerSync()
        {
            m_extenderProvider.SetLanguage(null, m_cultureInfo);
        }

        #region > Serialization methods

        /// <summary>
        /// Records the provider under the property name. Calls with a null provider or a null or
        /// empty name are ignored.
        /// </summary>
        public void SetExtenderInfo(object provider, string propertyProvided)
        {
            if (provider != null && propertyProvided != null && propertyProvided != String.Empty)
            {
                m_storageSupport.RuntimeExtenders.Add(propertyProvided, provider);
            }
        }

        /// <summary>
        /// Does nothing without a page. The cached ResourceManager is released after each pass, so
        /// the next call to GetResourceManager builds a fresh one.
        /// </summary>
        public void Localize()
        {
            if (m_page != null)
            {
                ResourceManager resources = GetResourceManager();
                // Update the resources in the page
                m_storageSupport.LocalizeControlsRecursive(m_page, resources);
                // Cleanup
                if (m_resources != null)
                {
                    m_resources.ReleaseAllResources();
                    m_resources = null;
                }
            }
        }

        /// <summary>
        /// Goes through the Language setter, so the extender provider is also reset to the
        /// invariant culture.
        /// </summary>
        public void ResetLanguage()
        {
            Language = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Language is persisted only when it differs from the invariant culture, which is its
        /// starting value.
        /// </summary>
        public bool ShouldSerializeLanguage()
        {
            return !CultureInfo.InvariantCulture.Equals(m_cultureInfo);
        }

		/// <summary>
		/// Uses the base type of the page's runtime type. The ResourceManager then looks up
		/// resources by that class's name and assembly rather than by the type the page object
		/// actually is. The result is cached until Localize or Dispose clears it.
		/// </summary>
		public System.Resources.ResourceManager GetResourceManager()
		{
            if (m_resources == null)
            {
                Type pageType = m_page.GetType().BaseType;
                m_resources = new System.Resources.ResourceManager(pageType);
            }
			return m_resources;
		}

        #region > SetLocalizable methods

        /// <summary>
        /// Serves both as the designer's LoadComplete handler and as the entry point from
        /// CanExtend. Removing the handler before adding it keeps exactly one subscription however
        /// often this runs, and each load then marks the page's properties again.
        /// </summary>
        private void SetLocalizableComponents(object sender, EventArgs e)
        {
            if (Site != null)
            {
                if (Site.DesignMode)
                {
                    IDesignerHost designHost = 
                        Site.GetService(typeof(IDesignerHost)) as IDesignerHost;

                    if (designHost != null)
                    {
                        if (designHost.RootComponent is TemplateControl)
                        {
                            // remove any existing handlers on the LoadComplete event
                            designHost.LoadComplete -= new EventHandler(SetLocalizableComponents);
                            designHost.LoadComplete += new EventHandler(SetLocalizableComponents);
                            
                            TemplateControl templateControl = 
                                (TemplateControl)designHost.RootComponent;

                            // Set this page to allow localization automatically
                            SetLocalizableComponents(templateControl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks "ID.Property" keys (for example "Label1.Text") for every localizable control at
        /// every depth. In any culture other than the invariant one, nothing is marked.
        /// </summary>
        private void SetLocalizableComponents(Control parent)
        {
            // if we are in invariant culture, then we are able to set the
            // localize flags since any properties changed are being persisted
            // in the correct place (the InvariantCulture resource list)
            if (m_cultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                foreach (Control control in parent.Controls)
                {
                    if (CanLocalize(control))
                    {
                        foreach (string propertyName in m_storageSupport.LocalizedTypes.LocalizableProperties(control))
                        {
                            // "[controlName].[propertyName] - ex. Label1.Text"
                            string propertyKey = control.ID + "." + propertyName;
                            m_storageSupport.SetPropertyLocalized(propertyKey);
                        }
                    }
                    SetLocalizableComponents(control);
                }
            }
        }

        #endregion > SetLocalizable methods

        internal bool CanLocalize(object c)
        {
            return m_storageSupport.LocalizedTypes.CanLocalize(c);
        }

        internal System.Collections.IEnumerable LocalizablePropertiesForControl(object c)
        {
            return m_storageSupport.LocalizedTypes.LocalizableProperties(c);
        }

        #endregion > Serialization methods

        #region > Designer methods

        #region > IExtenderProvider implementation

        /// <summary>
        /// The designer calls this for each component. The first call with a host creates the
        /// extender provider for the page and sets the page to localizable. The change handlers are
        /// removed before being added, so repeated calls leave one subscription each. The method
        /// returns false every time, so this component adds no properties to anything.
        /// </summary>
        public bool CanExtend(object extendee)
        {
            IDesignerHost designHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (designHost != null && m_extenderProvider == null)
            {
                TemplateControl page = (TemplateControl)designHost.RootComponent;

                // Create the extender provider if it is null
                m_extenderProvider = new LocalizationExtenderProvider(page.Site, page);
                m_extenderProvider.SetLocalizable(page, true);
            }

            // subscribe ourselves to changes to the component before any can happen
            // so that we can persist this information to the resx files (if in the 
            // invariantculture)
            if (designHost != null)
            {
                IComponentChangeService changeService =
                    designHost.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                if (changeService != null)
                {
                    changeService.ComponentChanged -=
                        new ComponentChangedEventHandler(OnComponentChanged);
                    changeService.ComponentAdding -=
                        new ComponentEventHandler(OnComponentAdding);
                    changeService.ComponentAdded -=
                        new ComponentEventHandler(OnComponentAdded);
                    changeService.ComponentRename -=
                        new ComponentRenameEventHandler(OnComponentRenaming);

                    changeService.ComponentChanged +=
                        new ComponentChangedEventHandler(OnComponentChanged);
                    changeService.ComponentAdding +=
                        new ComponentEventHandler(OnComponentAdding);
                    changeService.ComponentAdded +=
                        new ComponentEventHandler(OnComponentAdded);
                    changeService.ComponentRename +=
                        new ComponentRenameEventHandler(OnComponentRenaming);
                }

                // get the webform to allow localization automatically
                SetLocalizableComponents(null, null);
            }

            // I don't want anything to use this extender, ever, so always return false
            return false;
        }

        #endregion > IExtenderProvider implementation

        #region > Event handlers

        /// <summary>
        /// Subscribed together with the other handlers but has no effect.
        /// </summary>
        private void OnComponentAdding(object sender, ComponentEventArgs e)
        {
        }

        /// <summary>
        /// A newly added Localizer is destroyed straight away, so each form keeps the one already
        /// present. Any other localizable control has all of its localizable properties marked as
        /// soon as it is added.
        /// </summary>
        private void OnComponentAdded(object sender, ComponentEventArgs e)
        {
            IUIService uiService = (IUIService)GetService(typeof(IUIService));

            // Once the user adds another Localizer to the collection of components, 
            // the Localizer will be an orphan because no Localizable property will be set to true.
            if (e.Component is Localizer)
            {
                // Insure that only one Localizer ever exists on a WebForm.
                IDesignerHost designHost = null;
                if (Site != null)
                {
                    designHost = (IDesignerHost)Site.GetService(typeof(IDesignerHost));
                    if (designHost != null)
                    {
                        designHost.DestroyComponent(e.Component);
                    }
                }
                if (uiService != null)
                {
                    uiService.ShowMessage("Only one Localizer should exist on a web form at a time.");
                }
            }
            else
            {
                Control control = e.Component as Control;
                if (CanLocalize(control))
                {
                    foreach (string propertyName in m_storageSupport.LocalizedTypes.LocalizableProperties(control))
                    {
                        // "[controlName].[propertyName] - ex. Label1.Text"
                        string propertyKey = control.ID + "." + propertyName;
                        m_storageSupport.SetPropertyLocalized(propertyKey);
                    }
                    // The keys are marked in every culture; the warning is shown only when the
                    // current culture is not the invariant one.
                    if (!m_cultureInfo.Equals(CultureInfo.InvariantCulture))
                    {
                        uiService.ShowMessage(
                            "WARNING: It is recommended that you switch back to the Invariant (Default) culture before " +
                            "adding new controls to the Page. Adding a new control while in a Localized culture causes " +
                            "the changes you make to localizable properties to be written back to the Invariant Culture " +
                            "resource (resx) file.");
                    }
                }
            }
        }

        /// <summary>
        /// Only shows a warning. Recorded keys are built from control IDs and are not moved to the
        /// new name.
        /// </summary>
        private void OnComponentRenaming(object sender, ComponentRenameEventArgs e)
        {
            IUIService uiService = (IUIService)GetService(typeof(IUIService));
            if (uiService != null)
            {
                uiService.ShowMessage(
                    "You've renamed a control. Any localized properties you may have set on it will be lost.");
            }
        }

        /// <summary>
        /// Records each edited property as "ID.Property" so that the serializers write it.
        /// Page-level changes to Language and Localizable are instead redirected to the extender
        /// provider.
        /// </summary>
        private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            Control control = e.Component as Control;
            IDesignerHost designHost = null;

            if (Site != null)
            {
                designHost = (IDesignerHost)Site.GetService(typeof(IDesignerHost));
            }

            if (e.Component is System.Web.UI.Page && e.Member != null)
            {
                // See if the page has a new culture info
                if (e.Member.Name == "Language")
                {
                    if (e.NewValue != null)
                    {
                        try
                        {
                            // Any culture other than the invariant culture or French or Japanese
                            // throws in the setter before it is stored. The catch then sends the
                            // previous culture back to the extender provider, undoing the page's
                            // change.
                            this.Language = e.NewValue as CultureInfo;
                        }
                        // Catch exception if switched to invariant culture
                        // reset language to a supported localized culture
                        catch (ArgumentOutOfRangeException)
                        {
                            m_extenderProvider.SetLanguage(null, this.Language);
                        }
                    }
                }
                else
                    // If localizable changes (to make this easier on the user!), change the value
                    if (e.Member.Name == "Localizable")
                    {
                        // Whenever the page's Localizable value changes, it is set back to true.
                        m_extenderProvider.SetLocalizable(null, true);
                    }
            }
            else if (e.Member != null)
            {
                // Any property change on a component redraws its design-time HTML through the
                // shared helper.
                if (designHost != null && e.Member is PropertyDescriptor)
                {
                    StorageBase.RefreshDesignerProperty(
                        designHost, e.Component, (e.Member as PropertyDescriptor), e.NewValue);
                }

                // we treat a control's id as it's name for tracking / localisation
                string controlIdPropertyName = "";
                // Controls are keyed by ID. Other components are keyed by an "id" property found
                // with a case-insensitive search, and if none is found nothing is recorded.
                if (control != null)
                {
                    controlIdPropertyName = control.ID + "." + e.Member.Name;
                }
                else
                {
                    // property of a sub-component
                    PropertyDescriptor prop = System.ComponentModel.TypeDescriptor.GetProperties(e.Component).Find("id", true);
                    if (prop != null)
                    {
                        object idValue = prop.GetValue(e.Component);
                        if (idValue != null)
                        {
                            controlIdPropertyName = idValue.ToString() + "." + e.Member.Name;
                        }
                    }
                }

                // Every changed member is recorded, whether or not it is in the localizable list
                // and whatever the current culture.
                if (controlIdPropertyName != "")
                {
                    // "[controlName].[propertyName] - ex. Label1.Text"
                    m_storageSupport.SetPropertyLocalized(controlIdPropertyName);
                }
            }
        }

        #region > events

        /// <summary>
        /// Hooked to either Load or PreRender by EndInit; both simply run Localize.
        /// </summary>
        private void OnPageLoad(object sender, EventArgs e)
        {
            this.Localize();
        }

        #endregion > events

        #endregion > Event handlers

        #endregion > Designer methods


        #region > Disposal methods

        /// <summary>
        ///		Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases a ResourceManager still cached from a GetResourceManager call that Localize
            // did not follow.
            if (m_resources is IDisposable)
            {
                m_resources.ReleaseAllResources();
                ((IDisposable)m_resources).Dispose();
                m_resources = null;
            }

            // remove listening to the page
            // we can remove the page from the object model without warning
            // because cleanup may occur from within the Windows Forms Designer
            if (Site != null)
            {
                // Only in design mode: the change handlers and the LoadComplete handler are
                // removed, the page's Localizable flag is turned off, and the extender provider
                // and license are disposed.
                if (Site.DesignMode)
                {
                    IDesignerHost designHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (designHost != null)
                    {
                        IComponentChangeService changeService = 
                            designHost.GetService(typeof(IComponentChangeService)) as IComponentChangeService;

                        if (changeService != null)
                        {
                            changeService.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
                            changeService.ComponentAdding -= new ComponentEventHandler(OnComponentAdding);
                            changeService.ComponentAdded -= new ComponentEventHandler(OnComponentAdded);
                            changeService.ComponentRename -= new ComponentRenameEventHandler(OnComponentRenaming);
                        }
                        // Unhook react to page's being loaded
                        designHost.LoadComplete -= new EventHandler(SetLocalizableComponents);
                    }

                    // Cleanup IExtenderProvider in the Design Environment
                    if (m_extenderProvider != null)
                    {
                        m_extenderProvider.SetLocalizable(m_page, false);
                        m_extenderProvider.Dispose();
                        m_extenderProvider = null;
                    }

                    if (m_license != null)
                    {
                        m_license.Dispose();
                        m_license = null;
                    }
                }
            }

            base.Dispose(disposing);
        }

        #endregion > Disposal methods

        public void BeginInit()
        {   
        }

        /// <summary>
        /// Runs after the designer or page code has set the properties, so m_page and Localization
        /// are known by the time the page event is hooked.
        /// </summary>
        public void EndInit()
        {
            if (m_localization == LocalizationStyle.OnLoad)
            {
                if (m_page != null)
                {
                    m_page.Load += new EventHandler(this.OnPageLoad);
                }
            }
            else
                if (m_localization == LocalizationStyle.OnPreRender)
            {
                if (m_page != null)
                {
                    m_page.PreRender += new EventHandler(this.OnPageLoad);
                }
            }
        }

        #region > ILicenseInfo implementation

        /// <summary>
        /// The ILicenseInfo members supply the colors, images and product details used by the
        /// licensing dialogs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Color GetDlgBackCol()
        {
            return Color.White;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Icon GetIcon()
        {
            // Builds a new Icon from a resource stream in this component's assembly on each call,
            // and the caller owns it.
            return new Icon(this.GetType().Module.Assembly.GetManifestResourceStream(
                "BrariRen.Web.Localization.images.tmglogo.ico"));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Bitmap GetLogo()
        {
            // Builds a new Bitmap on each call in the same way as GetIcon.
            return new Bitmap(this.GetType().Module.Assembly.GetManifestResourceStream(
                "BrariRen.Web.Localization.images.LocalizerRegLogo.gif"));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Color GetLogoBackCol()
        {
            return Color.FromArgb(222, 231, 237);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Uri GetProductUri()
        {
            return new Uri("http://www.product-site.example");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public int GetProductData()
        {
            return 11002;
        }

        #endregion > ILicenseInfo implementation
    }
}
