using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;

namespace BrariRen.Web.Localization 
{
    /// <summary>
    /// A class to represent a selectable item in the CulturePicker control.
    /// </summary>
    public sealed class CultureListItem : IParserAccessor 
    {
        string text;
        /// <summary>
        /// The invariant culture is the default that ShouldSerializeCulture treats as unchanged.
        /// </summary>
        CultureInfo culture = CultureInfo.InvariantCulture;
        bool selected = false;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public CultureListItem () 
        {
        }

        /// <summary>
        /// Initializes a new instance with a specified text.
        /// </summary>
        public CultureListItem(string text) 
        {
            this.text = text;
        }

        /// <summary>
        /// Initializes a new instance with a specified text and culture.
        /// </summary>
        public CultureListItem(string text, CultureInfo cultureInfo) 
        {
            this.text = text;
            this.culture = cultureInfo;
        }


        /// <summary>
        /// Gets or sets the CultureInfo object represented by this item.
        /// </summary>
        public CultureInfo Culture 
        {
            get { return culture; }
            set { culture = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this item is selected.
        /// </summary>
        [ DefaultValue (false) ]
        public bool Selected 
        {
            get { return selected; }
            set { selected = value; }
        }

        /// <summary>
        /// Gets or sets the display text for this item.
        /// </summary>
        [ DefaultValue ("") ]
        [ PersistenceMode (PersistenceMode.InnerDefaultProperty) ]
        public string Text 
        {
            get { return text; }
            set { text = value; }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeCulture() 
        {
            // Designers call this by naming convention to decide whether to persist Culture, so
            // the invariant default is never written to markup.
            return ! culture.Equals (CultureInfo.InvariantCulture);
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        public void AddParsedSubObject(object obj) 
        {
            // Inner markup text reaches Text through this, which pairs with the
            // InnerDefaultProperty on Text. Any child other than a literal is dropped.
            if (obj is System.Web.UI.LiteralControl )
                text = ((System.Web.UI.LiteralControl)obj).Text;
        }


        /// <summary>
        /// Displays the Text property if it is set; else it displays the name of this type.
        /// </summary>
        public override string ToString() 
        {
            // Null or empty text falls back to the type name, so the item shows as
            // "CultureListItem".
            if ( null != text && text != string.Empty )
                return text;
            else
                return GetType().Name;
        }
    }
}
