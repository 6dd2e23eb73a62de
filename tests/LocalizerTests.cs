/*
 * Checks how Localizer applies page resources: the default texts on a first request and the French
 * ones after fr-FR is posted. Further tests show that the LocalizationStyle decides whether texts
 * are set before Load, before rendering or not at all. Others show that an extender's Set method
 * receives properties a control lacks, and that the trial rejects most languages.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using Xunit;

namespace BrariRen.Web.Localization.Tests
{
	public class LocalizerTests
	{
		/// <summary>
		/// An extender that provides StatusText to controls.
		/// </summary>
		class StatusTextProvider : Component
		{
			/// <summary>
			/// Keyed by control; filled through SetStatusText, which the Localizer calls for the
			/// StatusText property.
			/// </summary>
			public Hashtable Values = new Hashtable();
			public bool Refreshed;
			public void SetStatusText(Control control, String value) { Values[control] = value; }
			public void RefreshRequired() { Refreshed = true; }
		}

		[Fact]
		public void ThePageIsLocalizedFromTheCodeBehindResources()
		{
			CompiledPage page = new CompiledPage();
			page.Process("");
			Assert.Equal("Hello", page.Label1.Text);
			Assert.Equal(new[] { "one", "Two" }, new[] { page.DropDownList1.Items[0].Text, page.DropDownList1.Items[1].Text });
			Assert.Equal("French", page.CulturePicker1.Items[1].Text);
			// Cell1 keeps its markup text, while the other controls take their texts from the
			// resources.
			Assert.Equal("markup", page.Cell1.Text);

			page = new CompiledPage();
			page.Process("__VIEWSTATE=&CulturePicker1=fr-FR");
			Assert.Equal("Bonjour", page.Label1.Text);
			Assert.Equal("Deux", page.DropDownList1.Items[1].Text);
			Assert.Equal("Français", page.CulturePicker1.Items[1].Text);
		}

		[Theory]
		[InlineData(LocalizationStyle.OnLoad, "Hello", "Hello")]
		[InlineData(LocalizationStyle.OnPreRender, "markup", "Hello")]
		[InlineData(LocalizationStyle.Manual, "markup", "markup")]
		public void TheStyleChoosesWhenThePageIsLocalized(LocalizationStyle style, string afterLoad, string rendered)
		{
			CompiledPage page = new CompiledPage();
			page.Style = style;
			string html = page.Process("");

			Assert.Equal(afterLoad, page.TextAfterLoad);
			Assert.Contains("<span id=\"Label1\">" + rendered + "</span>", html);
		}

		[Fact]
		public void APropertyTheControlLacksIsSetThroughItsExtender()
		{
			CompiledPage page = new CompiledPage();
			StatusTextProvider provider = new StatusTextProvider();
			Localizer localizer = new Localizer();
			localizer.Localization = LocalizationStyle.Manual;
			localizer.Page = page;
			localizer.SetExtenderInfo(provider, "StatusText");
			// The style is Manual, so this call is the only localization pass.
			localizer.Localize();

			Assert.Equal("status", provider.Values[page.Label1]);
			Assert.True(provider.Refreshed);
			Assert.Equal("Hello", page.Label1.Text);

			localizer.SetExtenderInfo(new Component(), "AlertText");
			// A plain Component has no SetAlertText method, so Localize throws
			// MissingMethodException.
			Assert.Throws<MissingMethodException>(() => localizer.Localize());
		}

		[Fact]
		public void TheTrialAcceptsInvariantFrenchAndJapaneseOnly()
		{
			Localizer localizer = new Localizer();
			localizer.Language = new CultureInfo("fr-FR");
			Assert.Equal("fr-FR", localizer.Language.Name);

			ArgumentOutOfRangeException e = Assert.Throws<ArgumentOutOfRangeException>(() => localizer.Language = new CultureInfo("de-DE"));
			Assert.StartsWith("This Trial version can only be used to produce Invariant, French and Japanese resources", e.Message);
			// A rejected culture leaves the previous Language in place.
			Assert.Equal("fr-FR", localizer.Language.Name);
		}
	}
}
