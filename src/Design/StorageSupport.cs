using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using System.Resources.Tools;
using System.Collections;
using System.Reflection;

using System.CodeDom;
using System.CodeDom.Compiler;

using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace BrariRen.Web.Localization.Design
{
	/// <summary>
	/// This class stores localized objects and keeps track of which objects have been
	/// localized.
	/// </summary>
	public class StorageSupport
	{
		#region  Instance Variables

		/// <summary>
		/// Tracks whether the properties of an object have been localized or not.
		/// </summary>
		private Hashtable _propertyTracker = new Hashtable();

		/// <summary>
		/// Stores the localizable object for this document.
		/// </summary>
		private LocalizedTypes _localizedTypes = null;

		#endregion	// Instance Variables

		/// <summary>
		/// A hashtable of all of the extenders, keyed by the name of the property
		/// they provide.
		/// </summary>
		private Hashtable _extenders = new Hashtable(3, 1.0f);

		#region Properties

		/// <summary>
		/// The extenders known to this storage, keyed by property name.
		/// </summary>
		public Hashtable RuntimeExtenders 
		{ 
			get { return _extenders; } 
		}

		/// <summary>
		/// The localizable types for this document.
		/// </summary>
		public LocalizedTypes LocalizedTypes 
		{
			get { return _localizedTypes; }
			set 
			{
				_localizedTypes = value;
			}
		}
		#endregion

		/// <summary>
		/// Returns whether or not an object can be localized.
		/// <param id="">The object to test.</param>
		/// <returns>Boolean -- true if the object can be localized, otherwise false.</returns>
		/// </summary>
		public bool CanLocalize(object c)
		{
			// LocalizedTypes must be assigned before this or LocalizablePropertiesForControl is
			// called.
			return _localizedTypes.CanLocalize(c);
		}

		/// <summary>
		/// Returns an IEnumerable of all of the localizable properties
		/// for an object.
		/// </summary>
		/// <param id="">The control to examine.</param>
		public IEnumerable LocalizablePropertiesForControl(object c)
		{
			return _localizedTypes.LocalizableProperties(c);
		}

		/// <summary>
		/// Sets the localized resource for a given control and all of its child
		/// controls.  If the control cannot be localized, but has children that
		/// can, the children have LocalizeControl called on them.
		/// </summary>
		/// <param id="">The parent control</param>
		public void LocalizeControlsRecursive(Control parent, ResourceManager rm) 
		{
			// Iterate through our child controls.
			foreach (Control c in parent.Controls) 
			{
				// Check to see if this type can be localized.
				if (CanLocalize(c)) 
				{
					LocalizeControl(c, rm);
				}
				LocalizeControlsRecursive(c, rm);
			}
		}

		/// <summary>
		/// Applies stored resources to one object. Control properties use the key "ID.Property".
		/// List and culture-picker items use "ID:index.Property", for example "Colors:2.Text".
		/// Objects that are not a Control get no own-property lookups, because their names come
		/// from the ID.
		/// </summary>
		internal void LocalizeControl(object o, ResourceManager rm) 
		{
			// Retrieve a list of localizable properties.
			IEnumerable localizableProperties = LocalizablePropertiesForControl(o);
			// Get a collection of the overal properties.
			PropertyDescriptorCollection overallProperties = TypeDescriptor.GetProperties(o);

			// Normal controls inherit from Control and are easy to
			// deal with because they have IDs.
			Control c = o as Control;

			// First, do the properties on the object itself.
			foreach(string property in localizableProperties) 
			{
				if (c != null)
					LocalizeProperty(c, c.ID, property, overallProperties, rm);
			}
			
			// Next, see if this is a list control.			
			if (o is ListControl) 
			{
				ListControl l = o as ListControl;

				bool first = true;
				for (int j = 0; j < l.Items.Count; j++) 
				{

					string itemName = MakeStandardName(l.ID, j.ToString());
					ListItem item = l.Items[j];

					// All items in one list share a type, so the property list and descriptors are
					// read from the first item and reused for the rest. An empty list does no
					// lookups.
					if (first) 
					{
						localizableProperties = LocalizablePropertiesForControl(item);
						overallProperties = TypeDescriptor.GetProperties(item);
						first = false;
					}

					foreach(string property in localizableProperties) 
					{
						LocalizeProperty(item, itemName, property, overallProperties, rm);
					}
				}
			}

			// Lastly, see if this is a CulturePicker
			if (o is CulturePicker) 
			{
				CulturePicker cp = o as CulturePicker;

				bool cpFirst = true;
				for (int j = 0; j < cp.Items.Count; j++) 
				{
					string itemName = MakeStandardName(cp.ID, j.ToString());
					CultureListItem item = cp.Items[j];

					if (cpFirst) 
					{
						localizableProperties = LocalizablePropertiesForControl(item);
						overallProperties = TypeDescriptor.GetProperties(item);
						cpFirst = false;
					}

					foreach(string property in localizableProperties) 
					{
						LocalizeProperty(item, itemName, property, overallProperties, rm);
					}
				}
			}
		}

		/// <summary>
		/// When the resource manager has no value for "componentName.propertyName", nothing is
		/// changed and no exception is thrown.
		/// </summary>
		internal void LocalizeProperty(object c, string componentName, string propertyName, PropertyDescriptorCollection overallProperties, ResourceManager rm) 
		{
			// Find locale strings and set them.

			PropertyDescriptor desc = overallProperties.Find(propertyName, true);

			string name = componentName + "." + propertyName;

			// Retrieve information from our "storage".
			object value = rm.GetObject(name);

			if (value != null) 
			{
				// If we got one, apped our pair
				if (desc != null) 
				{
					desc.SetValue(c, value);
				}
				else 
				{
					// With no ordinary descriptor, the property is taken to be an extender
					// property, looked up by its bare name. If no extender is registered under it,
					// the value is dropped.
					IComponent component = _extenders[propertyName] as IComponent;
					if (component != null) 
					{
						string setMethodName = "Set" + propertyName;
						Type extenderType = component.GetType();
						// The match is exact on (Control, String), so the extender must declare
						// Set<Property> with those parameter types. Invoke is passed the stored
						// value as the second argument.
						MethodInfo pvMethod = extenderType.GetMethod(setMethodName, new Type[] { typeof(Control), typeof(String) });
						if (pvMethod != null) 
						{
							pvMethod.Invoke(component, new object[] { c, value });

							// RefreshRequired is optional. It is called only after a successful
							// set.
							MethodInfo refreshMethod = extenderType.GetMethod("RefreshRequired", new Type[] {});
							if (refreshMethod != null) 
							{
								refreshMethod.Invoke(component, new object[] {});
							}
						}
						else
							throw new System.MissingMethodException(component.ToString(), setMethodName);
					}
				}
			}
		}
		#region IStorageSupport Members
		/// <summary>
		/// Gets the localized property state of an item.
		/// </summary>
		/// <param id="">The item id of the item in question.</param>
		/// <returns>Boolean - true if the property has been localized, otherwise false.</returns>
		public bool GetPropertyLocalized(string qualifiedPropName) 
		{
			return _propertyTracker.ContainsKey(qualifiedPropName);
		}

		/// <summary>
		/// Sets the localized property state of an item.
		/// </summary>
		/// <param id="">The item id to change</param>
		public void SetPropertyLocalized(string qualifiedPropName) 
		{
			if (!GetPropertyLocalized(qualifiedPropName)) 
			{
				// Once 20 names are tracked, further names are not added, and GetPropertyLocalized
				// returns false for them.
				if (_propertyTracker.Count >= 20) 
				{
					return;
				}

				_propertyTracker.Add(qualifiedPropName, null);
			}
		}

		/// <summary>
		/// Clears our local list of properties we've localized.
		/// </summary>
		public void ClearPropertyLocalizedList() 
		{

			_propertyTracker.Clear();
		}

		#endregion

		#region PUBLIC METHODS

		/// <summary>
		/// Creates the standard name for a localization resource name using the control/item
		/// name and the item index.
		/// </summary>
		public static string MakeStandardName(String parentName, String itemIndex) 
		{
			return String.Format("{0}:{1}", parentName, itemIndex);
		}

		#endregion	// PUBLIC METHODS

	}
}
