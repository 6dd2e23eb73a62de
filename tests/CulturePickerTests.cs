/*
 * Checks how CulturePicker renders and how it reacts to a posted value. Most tests run a
 * CompiledPage request in the invariant culture, then read the HTML or the thread cultures the
 * page recorded after Load. Render writes a bare picker to a string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using Xunit;

namespace BrariRen.Web.Localization.Tests
{
	public class CulturePickerTests
	{
		/// <summary>
		/// A site that puts a control in design mode.
		/// </summary>
		class DesignSite : ISite
		{
			public IComponent Component { get { return null; } }
			public IContainer Container { get { return null; } }
			/// <summary>
			/// Control.DesignMode reads this value through the control's Site, so assigning this
			/// site puts the picker into design mode.
			/// </summary>
			public bool DesignMode { get { return true; } }
			public string Name { get; set; }
			public object GetService(Type serviceType) { return null; }
		}

		static string Render(CulturePicker picker)
		{
			StringWriter writer = new StringWriter();
			picker.RenderControl(new HtmlTextWriter(writer));
			return writer.ToString();
		}

		[Fact]
		public void RendersASelectWithAnOptionPerItemAndThePostBackScript()
		{
			// An empty query is a first request rather than a postback, so no option is selected.
			string html = new CompiledPage().Process("");

			// The onchange postback call appears because CompiledPage sets AutoPostBack, and its
			// quotes are rendered as &#39; entities.
			Assert.Contains("<select onchange=\"__doPostBack(&#39;CulturePicker1&#39;,&#39;&#39;)\" language=\"javascript\" name=\"CulturePicker1\"", html);
			Assert.Contains("<option value=\"\">invariant</option>", html);
			// The text reads "French" rather than the "french" given in CompiledPage because the
			// Localizer replaced it from the resources.
			Assert.Contains("<option value=\"fr-FR\">French</option>", html);
			Assert.Contains("<option value=\"ja\">japanese</option>", html);
		}

		[Fact]
		public void TwoSelectedItemsCannotBeRendered()
		{
			CulturePicker picker = new CulturePicker();
			picker.Items.Add(new CultureListItem("a", new CultureInfo("fr-FR")));
			picker.Items.Add(new CultureListItem("b", new CultureInfo("ja-JP")));
			// Setting both flags succeeds; the exception only comes when the picker renders.
			picker.Items[0].Selected = picker.Items[1].Selected = true;

			HttpException e = Assert.Throws<HttpException>(() => Render(picker));
			Assert.Equal("A CulturePicker cannot have multiple items selected.", e.Message);
		}

		[Fact]
		public void AtDesignTimeAnEmptyPickerShowsItsID()
		{
			CulturePicker picker = new CulturePicker();
			picker.ID = "Picker1";
			picker.Site = new DesignSite();

			// With no items in design mode, the picker renders a single option that holds its ID.
			Assert.Matches("^<select name=\"Picker1\" id=\"Picker1\">\\s*<option>\\s*Picker1\\s*</option>\\s*</select>$", Render(picker));
		}

		[Fact]
		public void APostedSpecificCultureIsSelectedAndSetsBothCultures()
		{
			CompiledPage page = new CompiledPage();
			// The presence of __VIEWSTATE makes this a postback, and CulturePicker1=fr-FR is the
			// value posted from the select.
			string html = page.Process("__VIEWSTATE=&CulturePicker1=fr-FR");

			Assert.Equal("fr-FR", page.UICultureAfterLoad.Name);
			Assert.Equal("fr-FR", page.CultureAfterLoad.Name);
			Assert.True(page.CulturePicker1.Items[1].Selected);
			Assert.Contains("<option selected=\"selected\" value=\"fr-FR\">", html);
		}

		[Fact]
		public void APostedNeutralCultureSetsTheUICultureOnly()
		{
			CompiledPage page = new CompiledPage();
			page.Process("__VIEWSTATE=&CulturePicker1=ja");

			Assert.Equal("ja", page.UICultureAfterLoad.Name);
			// The neutral culture ja sets only the UI culture, so CurrentCulture stays at the
			// invariant culture that Process set.
			Assert.Equal(CultureInfo.InvariantCulture, page.CultureAfterLoad);
			Assert.True(page.CulturePicker1.Items[2].Selected);
		}

		[Theory]
		[InlineData("")]
		[InlineData("bogus")]
		public void AnEmptyOrUnknownPostedValueKeepsTheInvariantCulture(string posted)
		{
			CompiledPage page = new CompiledPage();
			string html = page.Process("__VIEWSTATE=&CulturePicker1=" + posted);

			Assert.Equal(CultureInfo.InvariantCulture, page.UICultureAfterLoad);
			// Even the empty value, which equals the invariant item's value, leaves no option
			// marked selected.
			Assert.DoesNotContain("selected", html);
		}
	}
}
