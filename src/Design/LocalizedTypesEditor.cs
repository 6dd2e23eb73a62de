using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BrariRen.Web.Localization.Design
{
	/// <summary>
	/// Provides the visual interface for the LocalizedTypes class.
	/// </summary>
	public class LocalizedTypesEditor : UITypeEditor
	{
		/// <summary>
		/// Initiates GUI interaction that enables editing the LocalizedTypes type.
		/// </summary>
		public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Clone returns the same instance, so the dialog works on value itself rather than on
			// a copy.
			LocalizedTypes editValue = ((LocalizedTypes)value).Clone() as LocalizedTypes;

			if (provider != null)
			{
				IWindowsFormsEditorService est = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if (est != null)
				{
					using (LocalizedTypesEditorUI ltEditor = new LocalizedTypesEditorUI (est))
					{
						ltEditor.LocalizedTypes = editValue;

						if (ltEditor.ShowDialog () == DialogResult.OK)
						{
							// context is dereferenced here, so it must be non-null whenever the
							// dialog is accepted.
							context.OnComponentChanged ();
							return editValue;
						}
					}
				}
			}

			// With no editor service, or when the dialog is cancelled, the incoming value is
			// returned unchanged.
			return value;
		}

		/// <summary>
		/// Returns a value indicating which UITypeEditor style to invoke for its graphical editor interface.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
