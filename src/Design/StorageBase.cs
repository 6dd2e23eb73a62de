/*
 * Moves string values between a design-time web form's controls and the resource data the designer
 * keeps for that page. ApplyLocalizedResources reads resources in and is the only caller of the
 * private apply chain. It loads the framework's resource serializer by reflection, clears the
 * StorageSupport list of localized keys, and walks the control tree. Values from the invariant
 * enumerator are applied first and values from the selected culture after them, with change
 * notifications raised for each one. SerializeControlTree works in the other direction: it builds
 * "Control.Property" or "Control:index.Property" keys and writes the values of keys StorageSupport
 * lists as localized. RefreshDesignerProperty redraws a control's design-time HTML after a value
 * changes.
 */
namespace BrariRen.Web.Localization.Design
{
    using System;
	using System.Collections;
	using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Globalization;
    using System.Reflection;
    using System.Web.UI;
    using System.Web.UI.Design;
    using System.Web.UI.WebControls;
    using System.Text;
	using System.Resources;
	using System.CodeDom;
    using BrariRen.Web.Localization;


    /// <summary>
    /// Its own Serialize and Deserialize return null; the class supplies the internal resource
    /// methods and relies on the inherited SerializeResource to write values.
    /// </summary>
    public class StorageBase : CodeDomSerializer
    {
        /// <summary>
        /// Each helper below returns one fixed name fragment, and GetEnumeratorName,
        /// GetDesignTimeElementTypeName and GetSerializerTypeName join these fragments into the
        /// names used for reflection lookups.
        /// </summary>
        internal static string GetCodeDomName()
        {
            return "CodeDom";
        }
        
        internal static string GetComponentModelName()
        {
            return "ComponentModel";
        }

        internal static string GetDefaultName()
        {
            return "Default";
        }

        internal static string GetDesignName()
        {
            return "Design";
        }
        
        internal static string GetDotSeparator()
        {
            return ".";
        }
        
        internal static string GetDrawingName()
        {
            return "Drawing";
        }
        
        internal static string GetEnumeratorSuffix()
        {
            return "Enumerator";
        }
        
        internal static string GetExtendedDescriptorName()
        {
            return "ExtendedPropertyDescriptor";
        }

        internal static string GetPrefix()
        {
            return "Get";
        }

        /// <summary>
        /// Gives "GetEnumerator", the method that ApplyLocalizedResources invokes on the resource
        /// serializer's Default instance.
        /// </summary>
        internal static string GetEnumeratorName()
        {
            return GetPrefix() + GetEnumeratorSuffix();
        }
        
        /// <summary>
        /// Yields "mshtml.IHTMLElement" plus an assembly-qualifying suffix, so that Type.GetType
        /// can find the type in its strong-named assembly and not just in the calling assembly.
        /// </summary>
        internal static string GetDesignTimeElementTypeName()
        {
            return GetMshtmlName() + GetDotSeparator() + "IHTMLElement" + GetMshtmlAssemblySuffix();
        }

        internal static string GetInnerTextPropertyName()
        {
            return "innerText";
        }

        internal static string GetInstanceDescriptorName()
        {
            return "InstanceDescriptor";
        }

        internal static string GetMshtmlName()
        {
            return "mshtml";
        }

        internal static string GetMshtmlAssemblySuffix()
        {
            return ", Microsoft.mshtml, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
        }

        internal static string GetResourceName()
        {
            return "Resource";
        }
        
        /// <summary>
        /// Joins the fragments into
        /// "System.ComponentModel.Design.Serialization.ResourceCodeDomSerializer". The last three
        /// fragments are added with no separator because together they form one class name.
        /// </summary>
        internal static string GetSerializerTypeName()
        {
            return GetSystemName() + GetDotSeparator() + GetComponentModelName() + GetDotSeparator() + GetDesignName() + GetDotSeparator() + GetSerializationName() + GetDotSeparator() + GetResourceName() + GetCodeDomName() + GetSerializerName();
        }

        internal static string GetSerializationName()
        {
            return "Serialization";
        }

        internal static string GetSerializerName()
        {
            return "Serializer";
        }

        /// <summary>
        /// Appended to GetSerializerTypeName so that Type.GetType searches the System.Design
        /// assembly; without it the lookup returns null.
        /// </summary>
        internal static string GetSystemDesignAssemblySuffix()
        {
            return ", system.design, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
        }
        
        internal static string GetSystemName()
        {
            return "System";
        }

        internal static string GetUIName()
        {
            return "UI";
        }
        
        internal static string GetWebName()
        {
            return "Web";
        }
        
        internal static string GetWebControlsName()
        {
            return "WebControls";
        }
        
 
        #region > Serialization Methods

        #region + resources

        /// <summary>
        /// Does nothing, and reports nothing, unless the manager, a designer host, a
        /// TemplateControl root component and storage are all present. Only a failed serializer
        /// type lookup is reported as an error.
        /// </summary>
        internal void ApplyLocalizedResources(
            IDesignerSerializationManager manager,
            StorageSupport storage,
            CultureInfo cultureInfo)
        {
            if (manager != null)
            {
                IDesignerHost host = (IDesignerHost)manager.GetService(typeof(IDesignerHost));
                if (host != null)
                {
                    TemplateControl page = host.RootComponent as TemplateControl;
                    if (page != null)
                    {
                        if (storage != null)
                        {
                            // Type.GetType returns null, not an exception, when the type or its
                            // assembly cannot be found, and that null leads to the error branch
                            // below.
                            Type serializerType = 
                                Type.GetType(GetSerializerTypeName() + GetSystemDesignAssemblySuffix());
                            if (serializerType != null)
                            {
                                // The serializer is reached through its static Default property,
                                // and GetEnumerator(manager, culture) is called by reflection on
                                // that shared instance.
                                PropertyInfo defaultProperty = serializerType.GetProperty(GetDefaultName());
                                object defaultInstance = defaultProperty.GetValue(null, null);

                                MethodInfo getEnumeratorMethod = serializerType.GetMethod(GetEnumeratorName());

                                // The same argument array is reused for the culture-specific call,
                                // with only the culture slot changing.
                                object[] param = new object[2];
                                param[0] = manager;
                                param[1] = CultureInfo.InvariantCulture;

                                // The "as" cast leaves the enumerator null if the call returns
                                // anything else, and StoreCultureResourcesForComponent then skips
                                // it.
                                IDictionaryEnumerator enumerator = getEnumeratorMethod.Invoke(defaultInstance, param) as IDictionaryEnumerator;
                                IDictionaryEnumerator localizedEnumerator = null;

                                // A second enumerator is fetched only for a non-invariant culture.
                                // Invariant values therefore always go on first, and where both
                                // sources have a key the culture's value wins.
                                if (!cultureInfo.Equals(CultureInfo.InvariantCulture))
                                {
                                    param[0] = manager;
                                    param[1] = cultureInfo;
                                    localizedEnumerator = getEnumeratorMethod.Invoke(defaultInstance, param) as IDictionaryEnumerator;
                                }

                                // clear property localization details
                                storage.ClearPropertyLocalizedList();

                                // Clearing before the walk means the localized list afterwards
                                // holds only keys that were found in the resources. The walk
                                // starts at the page's child controls, so the page itself is never
                                // visited.
                                this.StoreCultureResources(host, storage, manager, enumerator, localizedEnumerator, page);
                            }
                            else
                            {
                                manager.ReportError("Failed to correctly deserialize resources.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first walk in which each control is updated and redrawn before its children. The
        /// recursion runs whether or not CanLocalize accepts the control, so localizable controls
        /// nested inside non-localizable containers are still reached.
        /// </summary>
        private void StoreCultureResources(IDesignerHost host, StorageSupport storage,
            IDesignerSerializationManager manager, IDictionaryEnumerator enumerator,
            IDictionaryEnumerator enumeratorLocalized, Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                if (storage.CanLocalize(control))
                {
                    this.StoreCultureResourcesForComponent(
                        storage, manager, enumerator, enumeratorLocalized, control);
                    IDesigner designer = host.GetDesigner(control);
                    if (designer is ControlDesigner)
                    {
                        ((ControlDesigner)designer).UpdateDesignTimeHtml();
                    }
                }
                this.StoreCultureResources(host, storage, manager, enumerator, enumeratorLocalized, control);
            }
        }

        /// <summary>
        /// The same two enumerators are shared across every control in the walk. Each is reset
        /// before use, because otherwise the second control would see an already exhausted
        /// enumerator. The invariant pass runs before the culture pass, so culture values overwrite
        /// invariant ones.
        /// </summary>
        private void StoreCultureResourcesForComponent(
            StorageSupport storage,
            IDesignerSerializationManager manager,
            IDictionaryEnumerator enumerator,
            IDictionaryEnumerator enumeratorLocalized,
            object control)
        {
            if (enumerator != null)
            {
                // reset enumerator and restore property values
                enumerator.Reset();
                this.StorePropertyValuesFromEnumerator(storage, manager, enumerator, control);
            }

            if (enumeratorLocalized != null)
            {
                // reset enumerator and restore property values
                enumeratorLocalized.Reset();
                this.StorePropertyValuesFromEnumerator(storage, manager, enumeratorLocalized, control);
            }
        }

        /// <summary>
        /// Scans every resource entry for one control and applies the entries whose key names it.
        /// The cost is therefore the number of controls times the number of entries.
        /// </summary>
        private void StorePropertyValuesFromEnumerator(StorageSupport storage, 
            IDesignerSerializationManager manager, IDictionaryEnumerator enumerator, 
            object control)
        {
            if (enumerator != null)
            {
                string controlName;

                // The current document's root component is not restored here.
                IDesignerHost host = 
                    (IDesignerHost)manager.GetService(typeof(IDesignerHost));
                // The page itself is skipped; its values are never set by this method.
                if (host != null && host.RootComponent == control)
                {
                    return;
                }
                // Keys are matched against the name the serialization manager gives the control,
                // not against its ID property.
                controlName = manager.GetName(control);

                PropertyDescriptorCollection properties = 
                    System.ComponentModel.TypeDescriptor.GetProperties(control);

                while (enumerator.MoveNext())
                {
                    string key =  enumerator.Key as string;
                    // Keys are split at the first dot: "Label1.Text" gives the prefix "Label1" and
                    // the property "Text". Keys without a dot are ignored.
                    int dotPos = key.IndexOf('.');
                    if (dotPos != -1)
                    {
                        string propertyPrefix = key.Substring(0, dotPos);

                        object destinationTarget;
                        object undoTarget;
                        string previousPropertyPrefix = "";
                        PropertyDescriptor propertyDescriptor, undoPropertyDescriptor;

                        if (propertyPrefix == controlName) // This property is applicable to the object being serialized.
                        {
                            destinationTarget = control;
                            undoTarget = control;
                            // For a direct match, the full key (for example "Label1.Text") is what
                            // gets recorded as localized.
                            previousPropertyPrefix = key;

                            string propertyName = key.Substring(dotPos + 1);
                            propertyDescriptor = properties.Find(propertyName, true);
                            undoPropertyDescriptor = propertyDescriptor;
                        }
                        else
                        {
                            // Item keys have the form "List1:2.Text". The prefix is "List1:2", the
                            // colon splits it into the owner "List1" and the index "2", and the
                            // property is "Text". Other controls whose prefix does not match are
                            // skipped.
                            if (control is ListControl)
                            {
                                ListControl listControl = control as ListControl;

                                // Special case processing. This may be a property attached to an item
                                // in a collection. Those properties are all prefaced with XX:
                                int colonPos = key.IndexOf(':');
                                if (colonPos == -1) continue;
                                string listPropertyPrefix = propertyPrefix.Substring(0, colonPos);

                                // Is this applicable to this object?
                                if (listPropertyPrefix != controlName) continue;

                                // Yup, it is.
                                string indexPart = propertyPrefix.Substring(colonPos + 1);
                                try
                                {
                                    // A non-numeric index or an index past the end of Items
                                    // throws, and the catch below skips that entry.
                                    int index = int.Parse(indexPart);
                                    destinationTarget = listControl.Items[index];
                                    // The item receives the value, but notifications and the
                                    // designer refresh target the owning control's Items property,
                                    // because a list item is not a designer component.
                                    undoTarget = control;

                                    PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(destinationTarget);
                                    PropertyDescriptorCollection controlProperties =
                                        System.ComponentModel.TypeDescriptor.GetProperties(control);

                                    undoPropertyDescriptor = controlProperties.Find("Items", true);

                                    // Item keys are recorded as "List1.Items" and not per item,
                                    // which is why StoreCultureResourcesForControl always writes
                                    // values for list items.
                                    previousPropertyPrefix = listPropertyPrefix + ".Items";

                                    string propertyName = key.Substring(dotPos + 1);
                                    propertyDescriptor = itemProperties.Find(propertyName, true);
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            else if (control is CulturePicker)
                            {
                                // Same key scheme and handling as the ListControl branch, applied
                                // to the picker's Items collection.
                                CulturePicker cultureControl = control as CulturePicker;

                                // Special case processing. This may be a property attached to an item
                                // in a collection. Those properties are all prefaced with XX:
                                int colonPos = key.IndexOf(':');
                                if (colonPos == -1) continue;
                                string listPropertyPrefix = propertyPrefix.Substring(0, colonPos);

                                // Is this applicable to this object?
                                if (listPropertyPrefix != controlName) continue;

                                // Yup, it is.
                                string indexPart = propertyPrefix.Substring(colonPos + 1);
                                try
                                {
                                    int index = int.Parse(indexPart);
                                    destinationTarget = cultureControl.Items[index];
                                    undoTarget = control;

                                    PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(destinationTarget);
                                    PropertyDescriptorCollection controlProperties =
                                        System.ComponentModel.TypeDescriptor.GetProperties(control);

                                    undoPropertyDescriptor = controlProperties.Find("Items", true);

                                    previousPropertyPrefix = listPropertyPrefix + ".Items";

                                    string propertyName = key.Substring(dotPos + 1);
                                    propertyDescriptor = itemProperties.Find(propertyName, true);
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            else continue;
                        }

                        // Entries naming a property that the target does not have are ignored
                        // without an error.
                        if (propertyDescriptor != null && undoPropertyDescriptor != null)
                        {
                            object value = enumerator.Value;

                            try
                            {
                                // The old value is captured before the change so that
                                // OnComponentChanged can report both values, which undo relies on.
                                object previousValue = 
                                    propertyDescriptor.GetValue(destinationTarget);

                                // If we have a change service, report the change, before and after setting the property.
                                IComponentChangeService changeService = 
                                    host.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                                // Changing is announced for the item and, when it differs, for its
                                // owner too, before the value is written.
                                if (changeService != null)
                                {
                                    changeService.OnComponentChanging(destinationTarget, propertyDescriptor);
                                    if (undoTarget != destinationTarget)
                                    {
                                        changeService.OnComponentChanging(undoTarget, undoPropertyDescriptor);
                                    }
                                }

                                // Now, set the property.
                                propertyDescriptor.SetValue(destinationTarget, value);

                                if (changeService != null)
                                {
                                    changeService.OnComponentChanged(destinationTarget, propertyDescriptor, previousValue, value);
                                    // If our undo target doesn't equal our destination target, then we will need to do 
                                    // the notification for the undo object too.
                                    if (undoTarget != destinationTarget)
                                    {
                                        // The owner is reported with no member or values, which
                                        // marks the whole control as changed.
                                        changeService.OnComponentChanged(undoTarget, null, null, null);
                                    }
								}

                                // Finally, if this is a DesignTime-only property, update the DesignTimeHtml
                                RefreshDesignerProperty(host, undoTarget, undoPropertyDescriptor, value);

                                // return that we have set this property for localization
                                storage.SetPropertyLocalized(previousPropertyPrefix);
                            }
                            catch (Exception e)
                            {
                                // A failure on one entry is reported and the loop continues with
                                // the next entry.
                                manager.ReportError(e);
                            }                      
                        }
                    }
                }
            }
        }

        /// <summary>
        ///		This method is used to update some portion of a control's DesignTimeHtml.  It does not
        ///     take a designer and call UpdateDesignTimeHtml because the designer architecture is tough
        ///     to predict and this code path must work under all known circumstances.
        /// </summary>
        internal static void RefreshDesignerProperty(
            IDesignerHost host, object destinationTarget,
            PropertyDescriptor undoProp, object value)
        {
            // if this is one of the ExtendedPropertyProvider-copied properties, don't bother because we're not updating design-time HTML
            if (undoProp != null && undoProp.GetType().Name == GetExtendedDescriptorName())
            {
                return;
            }

            // Non-components such as list items are skipped here; callers pass the owning control
            // instead.
            IComponent component = destinationTarget as IComponent;

            if (component != null)
            {
                ControlDesigner designer = host.GetDesigner(component) as ControlDesigner;
                if (designer != null)
                {
                    // Nothing is redrawn unless the designer has a Behavior, which supplies both
                    // the attribute setter and the design-time element.
                    if (designer.Behavior != null)
                    {
                        string innerHtml = value as string;

                        PersistenceModeAttribute persistenceModeAttribute =
                            undoProp.Attributes[typeof(PersistenceModeAttribute)] as PersistenceModeAttribute;

						if (persistenceModeAttribute != null)
						{
							// Properties persisted as attributes are written as a markup attribute
							// named after the property. Null or empty strings leave the existing
							// attribute untouched.
							if (persistenceModeAttribute.Mode == PersistenceMode.Attribute)
							{
								if (innerHtml != null && innerHtml != String.Empty)
								{
									designer.Behavior.SetAttribute(undoProp.Name, innerHtml, false);
								}
							}
							else if (persistenceModeAttribute.Mode == PersistenceMode.InnerDefaultProperty || persistenceModeAttribute.Mode == PersistenceMode.InnerProperty)
							{
								// Force regeneration of designer content, since we changed the inner HTML
								object designTimeElement = designer.Behavior.DesignTimeElement;
								// For inner properties the designer is marked dirty, so
								// GetPersistInnerHtml regenerates the whole inner markup from the
								// current values. That full text, not the single new value,
								// replaces the element's innerText.
								if (designTimeElement != null)
								{
									designer.IsDirty = true;
									string designerContent = designer.GetPersistInnerHtml();
									// The element type is loaded by name at run time. If it cannot
									// be loaded, GetType returns null and the refresh is skipped.
									Type designTimeElementType = Type.GetType(GetDesignTimeElementTypeName());
									if (designTimeElementType != null)
									{
										PropertyInfo innerTextProperty = designTimeElementType.GetProperty(GetInnerTextPropertyName());
										if (innerTextProperty != null)
										{
											innerTextProperty.SetValue(designTimeElement, designerContent, null);
										}
									}
								}
							}
							else // EncodedInnerDefaultProperty
							{
								// In this mode the new string itself becomes the element's
								// innerText, and non-string values are ignored.
								if (innerHtml != null)
								{
									// Force regeneration of designer content, since we changed the inner HTML
									object designTimeElement = designer.Behavior.DesignTimeElement;
									if (designTimeElement != null)
									{
										Type designTimeElementType = Type.GetType(GetDesignTimeElementTypeName());
										if (designTimeElementType != null)
										{
											PropertyInfo innerTextProperty = designTimeElementType.GetProperty(GetInnerTextPropertyName());
											if (innerTextProperty != null)
											{
												innerTextProperty.SetValue(designTimeElement, innerHtml, null);
											}
										}
									}
								}
							}
						}
					}
                }
            }
        }

        /// <summary>
        /// Pads the list with empty ListItem objects until index is valid. For example, Count 1 and
        /// index 3 adds three items, giving Count 4. A null collection is ignored.
        /// </summary>
        private void AddItemIfNeeded(IList collection, int index)
        {
            if (collection != null)
            {
                if (collection.Count <= index)
                {
                    while (collection.Count <= index)
                    {
                        collection.Add(new ListItem());
                    }
                }
            }
        }

        /// <summary>
        /// Writes each localizable property as "name.Property". For ordinary controls only keys
        /// that storage marks as localized are written. For ListItem and CultureListItem every
        /// localizable property is written, because their per-item keys are never marked.
        /// </summary>
        private void StoreCultureResourcesForControl(IDesignerSerializationManager manager,
            StorageSupport storage, object c, string controlName)
        {
            if (storage.CanLocalize(c))
            {
                // Get all properties of the control by way of the TypeDescriptor
                PropertyDescriptorCollection properties = System.ComponentModel.TypeDescriptor.GetProperties(c); 
                System.Collections.IEnumerable localizableProperties = storage.LocalizablePropertiesForControl(c);

                // Iterate through each property, and only serialize those that are localizable
                foreach (string propertyName in localizableProperties)
                {
                    // The capacity of 30 is only a starting size; the builder grows for longer
                    // names.
                    StringBuilder buffer = new StringBuilder(controlName, 30);
                    buffer.AppendFormat(".{0}", propertyName);

                    if (storage.GetPropertyLocalized(buffer.ToString()) == true || c is ListItem || c is CultureListItem)
                    {
                        PropertyDescriptor dp = properties.Find(propertyName, true);
                        if (dp != null)
                        {
                            // The inherited SerializeResource stores the value under the key
                            // through the manager. If the property is not found, nothing is
                            // written.
                            this.SerializeResource(manager, buffer.ToString(), dp.GetValue(c));
                        }
                    }
                }
            }
        }

        public override object Deserialize(IDesignerSerializationManager manager, object codeObject)
        {
            return null;
        }

        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            return null;
        }

        /// <summary>
        /// Visits only the children of parent, not parent itself. List controls and pickers are not
        /// recursed into; instead each of their items is written under a name such as
        /// "DropDownList1:0". All other controls are descended into.
        /// </summary>
        internal void SerializeControlTree(IDesignerHost host, StorageSupport storage,
            IDesignerSerializationManager manager, Control parent)
        {
            string controlName = "";

            foreach (Control c in parent.Controls)
            {
                controlName = manager.GetName(c);
                this.StoreCultureResourcesForControl(manager, storage, c, controlName);

                if (c is ListControl)
                {
                    ListControl listControl = c as ListControl;
                    for (int i = 0; i < listControl.Items.Count; i++)
                    {
                        controlName = MakeStandardName(manager.GetName(c), i.ToString());
                        this.StoreCultureResourcesForControl(manager, storage, listControl.Items[i], controlName);
                    }
                }
                else if (c is CulturePicker)
                {
                    CulturePicker cultureControl = c as CulturePicker;
                    for (int i = 0; i < cultureControl.Items.Count; i++)
                    {
                        controlName = MakeStandardName(manager.GetName(c), i.ToString());
                        this.StoreCultureResourcesForControl(manager, storage, cultureControl.Items[i], controlName);
                    }
                }
                else
                {
                    SerializeControlTree(host, storage, manager, c);
                }
            }
        }

        /// <summary>
        /// For example, "List1" and "2" give "List1:2", the same prefix form that
        /// StorePropertyValuesFromEnumerator splits at the colon.
        /// </summary>
        internal static string MakeStandardName(string parentName, string itemIndex)
        {
            return string.Format("{0}:{1}", parentName, itemIndex);
        }

        #endregion + resources
			
        #endregion > Serialization methods
    }
}
