using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace BrariRen.Web.Localization.Design
{
	/// <summary>
	/// Class to represent localizable types and their property sets.
	/// </summary>
	[Editor(typeof(LocalizedTypesEditor), typeof(System.Drawing.Design.UITypeEditor))]
	[TypeConverter(typeof(LocalizedTypesConverter))]
	public class LocalizedTypes : ICloneable
	{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public LocalizedTypes ()
		{
		}

		/// <summary>
		/// Returns a value indicating whether the type of an object is localizable.
		/// </summary>
		public bool CanLocalize (object c)
		{
			// A null object is not localizable.
			if (c == null)
				return false;
			return CanLocalize (c.GetType ());
		}

		/// <summary>
		/// Returns a value indicating whether the specified Type represents a localizable type.
		/// </summary>
		public virtual bool CanLocalize (Type t)
		{
			// This is an exact type match: subclasses of the listed types return false.
			if (t == null)
				return false;

			if (t == typeof (Label))
				return true;

			if (t == typeof (TextBox))
				return true;

			if (t == typeof (Button))
				return true;

			if (t == typeof (CheckBox))
				return true;

			if (t == typeof (CulturePicker))
				return true;

			if (t == typeof (CultureListItem))
				return true;

			if (t == typeof (CompareValidator))
				return true;

			if (t == typeof (CustomValidator))
				return true;

			if (t == typeof (RangeValidator))
				return true;

			if (t == typeof (RegularExpressionValidator))
				return true;

			if (t == typeof (RequiredFieldValidator))
				return true;

			if (t == typeof (ValidationSummary))
				return true;

			if(t == typeof(CheckBoxList))
				return true;

			if(t == typeof(ListBox))
				return true;

			if(t == typeof(DropDownList))
				return true;

			if(t == typeof(ListItem))
				return true;

			if(t == typeof(HyperLink))
				return true;

			if(t == typeof(Image))
				return true;

			if(t == typeof(ImageButton))
				return true;

			if(t == typeof(LinkButton))
				return true;

			if(t == typeof(Literal))
				return true;

			if(t == typeof(Panel))
				return true;

			if(t == typeof(RadioButton))
				return true;

			if(t == typeof(AdRotator))
				return true;

			return false;
		}

		/// <summary>
		/// Returns an enumerable list of localizable properties of an object.
		/// </summary>
		public IEnumerable LocalizableProperties (object c)
		{
			// c must not be null, because GetType is called on it.
			return LocalizableProperties (c.GetType());
		}

		/// <summary>
		/// Returns an enumerable list of localizable properties for the specified type.
		/// </summary>
		public virtual IEnumerable LocalizableProperties (Type t)
		{
			// Each branch starts from this base list and adds or removes names for its type;
			// unlisted types get the whole list. For example, HyperLink yields Text, ToolTip, dir,
			// StatusText, AlertText, ConfirmText, ImageUrl and NavigateUrl.
			ArrayList p = new ArrayList (new string[] {"Text", "ToolTip", "dir", "StatusText", "AlertText", "ConfirmText"});

			// CulturePicker keeps only dir and Items.
			if (t == typeof(CulturePicker))
			{
				p.Add ("Items");
				p.Remove ("Text");
				p.Remove ("ToolTip");
				p.Remove ("StatusText");
				p.Remove ("AlertText");
				p.Remove ("ConfirmText");
				return p;
			}
			
			if (t == typeof(CultureListItem))
			{
				p.Remove("ToolTip");
				p.Remove("StatusText");
				p.Remove("AlertText");
				p.Remove("ConfirmText");
				return p;
			}

			if (t == typeof (CompareValidator) || t == typeof (CustomValidator) || t == typeof (RangeValidator) || t == typeof (RegularExpressionValidator) || t == typeof (RequiredFieldValidator))
			{
				p.Add ("ErrorMessage");
				p.Remove ("StatusText");
				p.Remove ("AlertText");
				p.Remove ("ConfirmText");
				return p;
			}

			if (t == typeof (ValidationSummary))
			{
				p.Add ("HeaderText");
				p.Remove ("StatusText");
				p.Remove ("AlertText");
				p.Remove ("ConfirmText");
				p.Remove ("Text");
				return p;
			}

			if(t == typeof(HyperLink))
			{
				p.Add("ImageUrl");
				p.Add("NavigateUrl");
				return p;
			}

			if(t == typeof(Image))
			{
				p.Remove("Text");
				p.Add("ImageUrl");
				return p;
			}

			if(t == typeof(ImageButton))
			{
				p.Remove("Text");
				p.Add("ImageUrl");
				return p;
			}

			if(t == typeof(Literal))
			{
				p.Remove("ToolTip");
				return p;
			}

			if(t == typeof(TextBox))
			{
				p.Remove("Text");
				p.Add ("MaskExpression");
				return p;
			}

			if(t == typeof(CheckBoxList))
			{
				p.Add("Items");
				p.Remove("Text");
				p.Remove("ToolTip");
				return p;
			}

			if(t == typeof(ListBox))
			{
				p.Add("Items");
				p.Remove("Text");
				p.Remove("ToolTip");
				return p;
			}

			if(t == typeof(DropDownList))
			{
				p.Add("Items");
				p.Remove("Text");
				p.Remove("ToolTip");
				return p;
			}

			if(t == typeof(ListItem))
			{
				p.Remove("ToolTip");
				return p;
			}

			if(t == typeof(Panel))
			{
				p.Remove("Text");
				return p;
			}

			if(t == typeof(AdRotator))
			{
				p.Add("AdvertisementFile");
				p.Remove("Text");
				return p;
			}

			return p;
		}

		/// <summary>
		/// Returns a set of localizable types and their properties that can be localized.
		/// </summary>
		public IList LocalizedPropertySet ()
		{
			// Only System.Web is scanned, so types defined elsewhere, such as CulturePicker, never
			// appear here even though CanLocalize accepts them.
			Assembly a = Assembly.Load ("System.Web");
			Type[] types = GetTypesFromAssembly (a);

			Type c = typeof (System.Web.UI.Control);

			ArrayList set = new ArrayList ();

			foreach (Type t in types)
			{
				// Both tests must pass, so ListItem, which CanLocalize accepts but which is not a
				// Control, is left out.
				bool isControl = t.IsSubclassOf (c);
				bool isLocalizable = CanLocalize (t);

				if (isControl && isLocalizable)
				{
					LocalizedProperties tl = new LocalizedProperties (t);
					foreach (string prop in LocalizableProperties(t))
						tl.Properties.Add (prop);

					set.Add (tl);
				}
			}

			return set;
		}

		/// <summary>
		/// Reflects the specified assembly and returns a list of the Type objects defined in its modules.
		/// </summary>
		public static Type[] GetTypesFromAssembly(Assembly a)
		{
            Module[] ms = a.GetModules();
			ArrayList list = new ArrayList ();

			if (ms != null)
			{
				// Types from every module are concatenated in module order.
				for (int i = 0; i < ms.Length; ++i)
				{
					Type[] ts = ms[i].GetTypes ();
					list.AddRange (ts);
				}
			}

			return (Type[]) list.ToArray (typeof (Type));
		}

		/// <summary>
		/// Returns this instance.
		/// </summary>
		public object Clone()
		{
			// The same instance is returned, so callers that "clone" go on to edit the original
			// object.
			return this;
		}

	}

	/// <summary>
	/// A class to convert the design-time value of a LocalizedTypes object to another representation.
	/// </summary>
	public class LocalizedTypesConverter : TypeConverter
	{
		/// <summary>
		/// Determines whether this object can convert itself to another type.
		/// </summary>
		public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor) || destinationType == typeof(string))
				return true;

			return base.CanConvertTo (context, destinationType);
		}

		/// <summary>
		/// Converts the generic object into another type.
		/// </summary>
		public override object ConvertTo (ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			object ret = null;
			LocalizedTypes v = (LocalizedTypes)value;

			if (destinationType == typeof(InstanceDescriptor))
			{
				ConstructorInfo ctor = typeof(LocalizedTypes).GetConstructor(Type.EmptyTypes);

				// The descriptor names the parameterless constructor with no arguments, so
				// generated code recreates a default instance and carries no state.
				ret = new InstanceDescriptor (ctor, null, false);
			}
			else if (destinationType == typeof(string))
			{
				// The display text is the type name in parentheses, e.g. "(LocalizedTypes)".
				ret = string.Format ("({0})", value.GetType().Name);
			}
			else
			{
				ret = base.ConvertTo (context, culture, value, destinationType);
			}
			return ret;
		}
	}
}
