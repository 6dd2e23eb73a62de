using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BrariRen.Web.Localization.Design
{
	/// <summary>
	/// A class to represent types and their localizable properties.
	/// </summary>
	public class LocalizedProperties
	{
		private Type _container = null;

		/// <summary>
		/// Gets or sets the Type that this object represents.
		/// </summary>
		public Type Container
		{
			get {return _container;}
			set {_container = value;}
		}

		private ArrayList _props = new ArrayList ();

		/// <summary>
		/// Gets or sets the property names of the properties of this type that can be localized.
		/// </summary>
		public IList Properties
		{
			get {return _props;}
			// The setter copies the list and a null value throws. The getter returns the live
			// list, which callers can change.
			set {_props = new ArrayList (value);}
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="containerType">The Type these properties belongs to.</param>
		public LocalizedProperties (Type containerType)
		{
			_container = containerType;
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="containerType">The Type these properties belongs to.</param>
		/// <param name="propertyNames">The property names of the properties of this type that can be localized.</param>
		public LocalizedProperties (Type containerType, string[] propertyNames)
		{
			_container = containerType;
			// A null array throws ArgumentNullException.
			_props.AddRange (propertyNames);
		}

		/// <summary>
		/// Returns a human-readable string representation of this instance.
		/// </summary>
		public override string ToString()
		{
			string ret = "(empty)";
			if (_container != null)
			{
				string props = "";
				// Every element must be a string, or the cast throws. Each name takes a leading
				// comma, so Text and ToolTip on type X give ",Text,ToolTip on X".
				foreach (string s in _props)
					props += "," + s;

				ret = string.Format ("{0} on {1}", props, _container.ToString());
			}

			return ret;
		}
	}
}
