/*
 * Declares a parameterless callback delegate and an interface of getters for colors, an icon, a
 * logo, a product URI and an integer.
 */
using System;
using System.Drawing;

namespace BrariRen.Licensing
{
    internal delegate void LicenseCallback();

    internal interface ILicenseInfo
    {
        Color GetDlgBackCol();
        System.Drawing.Icon GetIcon();
        System.Drawing.Bitmap GetLogo();
        Color GetLogoBackCol();
        Uri GetProductUri();
        int GetProductData();
    }
}
