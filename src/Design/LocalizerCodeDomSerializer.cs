using System;
using System.Globalization;
using System.Web.UI;
using System.CodeDom;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace BrariRen.Web.Localization.Design
{

	/// <summary>
	/// This serializer writes the localizable properties of the page's control tree to resources
	/// before the normal CodeDOM output, and reapplies the stored resources after loading.
	/// </summary>
	public class LocalizerCodeDomSerializer : StorageBase
	{

		#region Serialization Routines

		/// <summary>
		/// Deserializes the control from the given CodeDOM source.
		/// </summary>
		/// <param name="manager">The designer serialization manager with which to deserialize the control.</param>
		/// <param name="codeObject">The CodeDOM source with which to deserialize the control.</param>
		/// <returns>A control that has been deserialized from CodeDOM.</returns>
		public override object Deserialize(System.ComponentModel.Design.Serialization.IDesignerSerializationManager manager, object codeObject) 
		{
			// The standard component serializer does the actual deserialization; localized
			// resources are applied only after it returns.
			CodeDomSerializer cdSerializer = (CodeDomSerializer)manager.GetSerializer(typeof(Component), typeof(CodeDomSerializer));

			object retVal = null;
			try 
			{
				retVal = cdSerializer.Deserialize(manager, codeObject);

				IDesignerHost dh = (IDesignerHost)manager.GetService(typeof(IDesignerHost));

				if (dh != null && retVal != null) 
				{
					TemplateControl page = dh.RootComponent as TemplateControl;

					if (page != null) 
					{
						// A public method named DesignerSync is found through reflection and
						// invoked with no arguments; types without one are skipped.
						MethodInfo mSync = retVal.GetType().GetMethod("DesignerSync");
						object[] syncParams = new object[0];
						if (mSync != null) 
						{
							mSync.Invoke(retVal, syncParams);
						}

						// Get the Storage
						PropertyDescriptor prop = TypeDescriptor.GetProperties(retVal).Find("StorageSupport", true);

						StorageSupport storage = null;
						if (prop != null) 
						{
							storage = prop.GetValue(retVal) as StorageSupport;
						}

						// Get the Language
 						prop = TypeDescriptor.GetProperties(retVal).Find("Language", true);

						CultureInfo lang = null;
						if (prop != null) 
						{
							lang = prop.GetValue(retVal) as CultureInfo;
						}

						// Apply the stored resources for the language
						ApplyLocalizedResources(manager, storage, lang);
					}
				}
			}
			catch (Exception e) 
			{
				// Failures are reported to the designer instead of being thrown, so retVal may be
				// the deserialized object or null.
				manager.ReportError(e);
			}

			return retVal;
		}
		
		/// <summary>
		/// Handles the custom control serialization for the WebControl.
		/// </summary>
		/// <param name="manager">The designer serialization manager with which to serialize the control.</param>
		/// <param name="val">The control to serialize.</param>
		/// <returns>The serialized data.</returns>
		public override object Serialize(IDesignerSerializationManager manager, object val) 
		{
			CodeDomSerializer cdSerializer = (CodeDomSerializer)manager.GetSerializer(typeof(Component), typeof(CodeDomSerializer));

			IDesignerHost dh = (IDesignerHost)manager.GetService(typeof(IDesignerHost));

			if (dh != null && val != null) 
			{
				MethodInfo mSync = val.GetType().GetMethod("DesignerSync");
				object[] syncParams = new object[0];
				if (mSync != null) 
				{
					mSync.Invoke(val, syncParams);
				}

				TemplateControl parent = dh.RootComponent as TemplateControl;
				if (parent != null ) 
				{
					// Get the Storage
					PropertyDescriptor prop = TypeDescriptor.GetProperties(val).Find("StorageSupport", true);

					StorageSupport storage = null;
					if (prop != null) 
					{
						storage = prop.GetValue(val) as StorageSupport;
					}

					// Save the resources of the control tree
					SerializeControlTree(dh, storage, manager, parent);
				}
			}

			// And now do the CodeDom serialization. 
			object retVal = null;
			if (cdSerializer != null)
			{
				retVal = cdSerializer.Serialize(manager, val);
			}

			// If we received a CodeStatementCollection, add the page assignment and the extender calls
			if( retVal is CodeStatementCollection )
			{
				
				CodeStatementCollection statementBody = (CodeStatementCollection)retVal;

				// First pageName.Page = this
				CodePropertyReferenceExpression statFieldRef = new CodePropertyReferenceExpression(
					new CodeVariableReferenceExpression(
						manager.GetName(val)), "Page");
				CodeThisReferenceExpression statThisRef = new CodeThisReferenceExpression();

				CodeAssignStatement statAssign = new CodeAssignStatement(
									statFieldRef, 
									statThisRef );
				// This appends "name.Page = this;" after the standard statements.
				statementBody.Add(statAssign);

				if (dh != null && dh.RootComponent != null && dh.RootComponent.Site != null) 
				{
					IExtenderListService els = dh.RootComponent.Site.GetService(typeof(IExtenderListService)) as IExtenderListService;

					// For each extender provider that is a named member of the page and carries
					// ProvidePropertyAttribute, this emits name.SetExtenderInfo(this.provider,
					// "Property").
					foreach (IExtenderProvider ep in els.GetExtenderProviders()) 
					{
						// If the name is null or empty, then the extender wasn't registered on our page.
						string epName = manager.GetName(ep);
						if (epName != null && epName != String.Empty) 
						{

							System.ComponentModel.AttributeCollection epAttrs = TypeDescriptor.GetAttributes(ep);

							// The indexer yields a single ProvidePropertyAttribute, so a provider
							// that offers several properties gets only one call.
							ProvidePropertyAttribute ppa = epAttrs[typeof(ProvidePropertyAttribute)] as ProvidePropertyAttribute;
							if (ppa != null) 
							{
								CodeMethodInvokeExpression setExtenderInfoCall = new CodeMethodInvokeExpression(
									// targetObject : the serialized control
									new CodeVariableReferenceExpression(manager.GetName(val)), 
									// method name : SetExtenderInfo 
									"SetExtenderInfo", 
									// Element : the extender field on the page
									new CodeFieldReferenceExpression(
										new CodeThisReferenceExpression(), epName),
									// Property : The name of the extended Property
									new CodePrimitiveExpression(ppa.PropertyName)
									);
								statementBody.Add(setExtenderInfoCall);
							}
						}
					}
				}
			}
			return retVal;
		}
		
		#endregion		
		
		
		#region TypeConverter Serialization
		/// <summary>
		/// Serializes the culture of the page being designed as an expression.
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="storage"></param>
		/// <param name="culture"></param>
		internal void SerializeCulture(IDesignerSerializationManager manager, StorageSupport storage, CultureInfo culture) 
		{
			if (manager != null) 
			{
				IDesignerHost dh = (IDesignerHost)manager.GetService(typeof(IDesignerHost));

				if (dh != null) 
				{
					TemplateControl page = dh.RootComponent as TemplateControl;

					if (page != null) 
					{
						// Serialize the CultureInfo object as an expression
						base.SerializeToExpression(manager, culture);
									
					}
				}
			}
		}
	
		/// Saving Control and all its children Controls issuing resource data accordingly
		internal void SerializeControls(IDesignerHost dh, StorageSupport storage, IDesignerSerializationManager manager, Control parent) 
		{

			// Iterate through our child controls.
			foreach (Control c in parent.Controls) 
			{
				manager.GetName(c);

				CodeStatementCollection cs = GetAttributes(new CodeStatementCollection()) as CodeStatementCollection;
				// Serialize all of the properties on the control.
				Attribute[] filter = GetAttributes(c) as Attribute[];
				SerializePropertiesToResources(manager, cs, c, filter);

				// This recurses into c's own children after c itself.
				SerializeControlTree(dh, storage, manager, c);
			}
		}
		
		#endregion
		/// <summary>
		/// For Through Serialization Filtering
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		internal object GetAttributes(object o) 
		{
			// The object is passed through unchanged; callers cast the result to the type they
			// need.
			return o;
		}
	}
}
