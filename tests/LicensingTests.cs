/*
 * Checks the licence that components receive. Outside a web request, LicenseManager grants the
 * trial licence, and Localizer and CulturePicker keep it in a private field that LicenseOf reads
 * by reflection. Inside a request that field stays null. Constructing CulturePicker with true
 * opens the licence dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using BrariRen.Licensing;
using Xunit;

namespace BrariRen.Web.Localization.Tests
{
	public class LicensingTests
	{
		static object LicenseOf(object instance, string field)
		{
			// GetField returns null when no non-public instance field has that name, and the
			// GetValue call then throws.
			return instance.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
		}

		[Fact]
		public void OutsideARequestTheProviderGrantsTheTrialLicence()
		{
			ELNEROLicense license = (ELNEROLicense)LicenseManager.Validate(typeof(CulturePicker), new CulturePicker());
			Assert.Equal(ELNEROLicenseType.Trial, license.LicenseType);

			Assert.Equal(ELNEROLicenseType.Trial, ((ELNEROLicense)LicenseOf(new Localizer(), "m_license")).LicenseType);
			Assert.Equal(ELNEROLicenseType.Trial, ((ELNEROLicense)LicenseOf(new CulturePicker(), "license")).LicenseType);
		}

		[Fact]
		public void InsideARequestThereIsNoCheck()
		{
			// Setting a current HttpContext makes the components run as if inside a request.
			HttpContext.Current = new HttpContext(new HttpRequest("Default.aspx", "http://localhost/Default.aspx", ""), new HttpResponse(new StringWriter()));
			try
			{
				Assert.Null(LicenseOf(new Localizer(), "m_license"));
				Assert.Null(LicenseOf(new CulturePicker(), "license"));
			}
			finally
			{
				// The context is reset in finally so that later tests run without a request.
				HttpContext.Current = null;
			}
		}

		[Fact]
		public void TheLicenceDialogShowsTheProductAndClosesWithOK()
		{
			CulturePicker picker = null;
			Color logoBack = Color.Empty;
			Image logo = null;
			// The constructor blocks in ShowDialog until the dialog closes, so the OK click has to
			// come from FormCloser's timer.
			bool seen = FormCloser.WhileOpen(() => picker = new CulturePicker(true), form =>
			{
				PictureBox box = FormCloser.Find<PictureBox>(form, p => true);
				logo = box.Image;
				logoBack = box.BackColor;
				FormCloser.Find<Button>(form, b => b.DialogResult == DialogResult.OK).PerformClick();
			});

			Assert.True(seen);
			Assert.NotNull(logo);
			Assert.Equal(Color.FromArgb(222, 231, 237), logoBack);
			Assert.NotNull(picker);
		}
	}
}
