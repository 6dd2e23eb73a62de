using System;
using System.ComponentModel;

namespace BrariRen.Licensing
{
	/// <summary>
	/// Provides the licence of the Localizer and the CulturePicker; this build is the trial edition.
	/// </summary>
	public class ELNEROWebLicenseProvider : LicenseProvider
	{
		internal bool m_showDialogs = false;

		/// <summary>
		/// Gets or sets a value indicating whether the licence dialog is shown before the licence is granted.
		/// </summary>
		public bool ShowDialogs
		{
			get { return m_showDialogs; }
			set { m_showDialogs = value; }
		}

		/// <summary>
		/// Grants the trial licence, first showing the licence dialog of the instance when dialogs are on.
		/// </summary>
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			// The licence is always of type Trial, built with String.Empty as its first argument,
			// whatever context and type are asked for; no key is read or checked here.
			ELNEROLicense license = new ELNEROLicense(String.Empty, ELNEROLicenseType.Trial);
			ILicenseInfo info = instance as ILicenseInfo;
			// The dialog draws on the instance's ILicenseInfo, so any other instance gets the
			// licence with no dialog. allowExceptions is ignored and nothing here throws.
			if (m_showDialogs && info != null)
			{
				using (ELNEROLicenseDialog dialog = new ELNEROLicenseDialog(info, license))
				{
					dialog.ShowDialog();
				}
			}
			return license;
		}
	}
}
