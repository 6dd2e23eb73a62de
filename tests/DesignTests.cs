/*
 * Exercises the design-time side of the library. LocalizedTypes decides which control types, and
 * which of their properties, can be localized, and its TypeConverter and UITypeEditor serve a
 * property grid. StorageSupport records which properties are localized. EditorHost stands in for
 * the grid: it counts change notifications and shows dialogs modally, while FormCloser works the
 * editor's dialog from inside its message loop.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Linq;
using System.Web.UI.WebControls;
using System.Windows.Forms.Design;
using WinForms = System.Windows.Forms;
using BrariRen.Web.Localization.Design;
using Xunit;

namespace BrariRen.Web.Localization.Tests
{
	public class DesignTests
	{
		/// <summary>
		/// The context and services a property grid hands to a type editor.
		/// </summary>
		class EditorHost : ITypeDescriptorContext, IWindowsFormsEditorService
		{
			/// <summary>
			/// Counts OnComponentChanged calls, so a test can tell whether the editor reported an
			/// edit.
			/// </summary>
			public int Changes;
			public void OnComponentChanged() { Changes++; }
			public bool OnComponentChanging() { return true; }
			public IContainer Container { get { return null; } }
			public object Instance { get { return null; } }
			public PropertyDescriptor PropertyDescriptor { get { return null; } }
			/// <summary>
			/// A modal UITypeEditor asks the context for IWindowsFormsEditorService, and the host
			/// answers with itself; any other service request gets null.
			/// </summary>
			public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
			public void CloseDropDown() { }
			public void DropDownControl(WinForms.Control control) { }
			/// <summary>
			/// The dialog is shown modally, so the editor blocks here until FormCloser's timer
			/// closes it.
			/// </summary>
			public WinForms.DialogResult ShowDialog(WinForms.Form dialog) { return dialog.ShowDialog(); }
		}

		/// <summary>
		/// An empty subclass of Label, which shows that CanLocalize matches the exact type and not
		/// derived types.
		/// </summary>
		class MyLabel : Label
		{
		}

		[Fact]
		public void OnlyTheListedTypesCanBeLocalized()
		{
			LocalizedTypes types = new LocalizedTypes();
			Assert.True(types.CanLocalize(new Label()));
			Assert.True(types.CanLocalize(new RequiredFieldValidator()));
			Assert.False(types.CanLocalize(new MyLabel()));
			// A null argument returns false instead of throwing.
			Assert.False(types.CanLocalize((object)null));
		}

		[Theory]
		[InlineData(typeof(Label), "Text ToolTip dir StatusText AlertText ConfirmText")]
		[InlineData(typeof(CulturePicker), "dir Items")]
		[InlineData(typeof(CultureListItem), "Text dir")]
		[InlineData(typeof(RangeValidator), "Text ToolTip dir ErrorMessage")]
		[InlineData(typeof(ValidationSummary), "ToolTip dir HeaderText")]
		[InlineData(typeof(HyperLink), "Text ToolTip dir StatusText AlertText ConfirmText ImageUrl NavigateUrl")]
		[InlineData(typeof(Image), "ToolTip dir StatusText AlertText ConfirmText ImageUrl")]
		[InlineData(typeof(Literal), "Text dir StatusText AlertText ConfirmText")]
		[InlineData(typeof(TextBox), "ToolTip dir StatusText AlertText ConfirmText MaskExpression")]
		[InlineData(typeof(DropDownList), "dir StatusText AlertText ConfirmText Items")]
		[InlineData(typeof(ListItem), "Text dir StatusText AlertText ConfirmText")]
		[InlineData(typeof(Panel), "ToolTip dir StatusText AlertText ConfirmText")]
		[InlineData(typeof(AdRotator), "ToolTip dir StatusText AlertText ConfirmText AdvertisementFile")]
		public void EachTypeHasItsLocalizableProperties(Type type, string properties)
		{
			// The names come back in a fixed order. For Label, for example, that is the six names
			// listed, joined by single spaces.
			Assert.Equal(properties, string.Join(" ", new LocalizedTypes().LocalizableProperties(type).Cast<string>()));
		}

		[Fact]
		public void ThePropertySetListsTheLocalizableWebControls()
		{
			IList set = new LocalizedTypes().LocalizedPropertySet();

			LocalizedProperties label = set.Cast<LocalizedProperties>().Single(p => p.Container == typeof(Label));
			Assert.Contains("Text", label.Properties.Cast<string>());
			Assert.Contains(set.Cast<LocalizedProperties>(), p => p.Container == typeof(DropDownList));
			// ListItem is missing from the set even though LocalizableProperties gives it
			// properties of its own.
			Assert.DoesNotContain(set.Cast<LocalizedProperties>(), p => p.Container == typeof(ListItem));
		}

		[Fact]
		public void TheConverterWritesTheConstructorAndAName()
		{
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(LocalizedTypes));
			LocalizedTypes value = new LocalizedTypes();

			// Invoking the InstanceDescriptor builds a new LocalizedTypes, which lets a designer
			// write the value into code as a constructor call.
			InstanceDescriptor descriptor = (InstanceDescriptor)converter.ConvertTo(value, typeof(InstanceDescriptor));
			Assert.IsType<LocalizedTypes>(descriptor.Invoke());
			// As a string, the value shows as its type name in parentheses.
			Assert.Equal("(LocalizedTypes)", converter.ConvertTo(value, typeof(string)));
		}

		[Fact]
		public void TheEditorReturnsTheEditedValueOnOK()
		{
			EditorHost host = new EditorHost();
			LocalizedTypes value = new LocalizedTypes();
			UITypeEditor editor = (UITypeEditor)TypeDescriptor.GetEditor(value, typeof(UITypeEditor));
			object result = null;
			WinForms.TreeNode label = null;

			Assert.True(FormCloser.WhileOpen(() => result = editor.EditValue(host, host, value), form =>
			{
				// The editor's tree names each type by its full name, and Label's node has a child
				// node for each of its properties.
				label = FormCloser.Find<WinForms.TreeView>(form, t => true).Nodes.Cast<WinForms.TreeNode>().Single(n => n.Text == typeof(Label).ToString());
				FormCloser.Find<WinForms.Button>(form, b => b.DialogResult == WinForms.DialogResult.OK).PerformClick();
			}));
			Assert.Contains("Text", label.Nodes.Cast<WinForms.TreeNode>().Select(n => n.Text));
			// Confirming with OK returns the very object that was passed in and reports exactly
			// one change.
			Assert.Same(value, result);
			Assert.Equal(1, host.Changes);

			// Closing the dialog without OK reports no change, so the count stays at 1.
			Assert.True(FormCloser.WhileOpen(() => editor.EditValue(host, host, value), form => form.Close()));
			Assert.Equal(1, host.Changes);
		}

		[Fact]
		public void TheTrialTracksAtMostTwentyProperties()
		{
			StorageSupport storage = new StorageSupport();
			// Each name built by MakeStandardName("List1", i) + ".Text" takes the form
			// "List1:19.Text", as the checks below read it.
			for (int i = 0; i < 25; i++)
				storage.SetPropertyLocalized(StorageSupport.MakeStandardName("List1", i.ToString()) + ".Text");

			Assert.True(storage.GetPropertyLocalized("List1:19.Text"));
			// Of the 25 names set, only the first twenty (indexes 0 to 19) are recorded; the later
			// ones are dropped.
			Assert.False(storage.GetPropertyLocalized("List1:20.Text"));
			// Clearing the list forgets every recorded name, including the first.
			storage.ClearPropertyLocalizedList();
			Assert.False(storage.GetPropertyLocalized("List1:0.Text"));
		}
	}
}
