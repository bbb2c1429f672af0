/*
 * Sets a localized value on a page or control that is found by name through reflection.
 * LocalizedComponent finds the named field on the form, or uses the form itself when the name is
 * blank, then looks up the property by name. SetControlProperty assigns the value directly or
 * through a TypeConverter. For collection properties, SetCollectionProperty parses the value as a
 * list of Item elements and adds them one by one. A missing field, a null field value or an
 * unknown property makes the call do nothing.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Tiger.Common
{
    /// <summary>
    /// Text and Value are read from XML attributes, so one entry looks like &lt;Item Text="Yes"
    /// Value="1" /&gt;.
    /// </summary>
    [XmlRoot(ElementName = "Item")]
    public struct Item
    {
        [XmlAttribute(AttributeName = "Text")]
        public string Text;

        [XmlAttribute(AttributeName = "Value")]
        public string Value;

        public Item(string text, string value)
        {
            Text = text;
            Value = value;
        }
    }

    public class LocalizedUtil
    {
        public static void LocalizedComponent(object form, string controlName,
            string property, string value)
        {
            PropertyDescriptorCollection pds = null;
            object control = null;
            Type formType = form.GetType();

            if (controlName.Trim().Length != 0)
            {
                // DeclaredOnly limits the search to fields declared on the form's own runtime
                // type, so controls held in fields of a base class are not found.
                BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static
                    | BindingFlags.Public | BindingFlags.NonPublic;

                FieldInfo controlFieldInfo = formType.GetField(controlName, flags);

                if (controlFieldInfo == null)
                    return;

                Type controlType = controlFieldInfo.FieldType;

                control = controlFieldInfo.GetValue(form);

                if (control == null)
                    return;

                // Properties are looked up on the field's declared type, not on the runtime type
                // of the object it holds.
                pds = TypeDescriptor.GetProperties(controlType);
            }
            else
            {
                pds = TypeDescriptor.GetProperties(formType);
                control = form;
            }

            if (pds[property] != null)
            {
                PropertyDescriptor pd = pds[property];
                SetControlProperty(control, pd, value);
            }
        }

        private static void SetControlProperty(object control, PropertyDescriptor pd, object value)
        {
            // value must not be null, because its runtime type picks the branch. Without an exact
            // type match, a converter is used if it accepts that type, for example a bool property
            // given "true"; otherwise the value is silently dropped.
            Type collectionInterface = pd.PropertyType.GetInterface("ICollection");

            if (collectionInterface != null)
                SetCollectionProperty(control, pd, value);
            else if (pd.PropertyType == value.GetType())
                pd.SetValue(control, value);
            else
            {
                TypeConverter converter = TypeDescriptor.GetConverter(pd.PropertyType);
                if (converter.CanConvertFrom(value.GetType()))
                    pd.SetValue(control, converter.ConvertFrom(value));
            }
        }

        private static void SetCollectionProperty(object control, PropertyDescriptor pd, object value)
        {
            Type[] types = new Type[] { typeof(string) };
            Type[] listItemType = new Type[] { typeof(ListItem) };
            MethodInfo method = pd.PropertyType.GetMethod("Add", types);
            MethodInfo methodListItem = pd.PropertyType.GetMethod("Add", listItemType);

            // The collection type must offer Add(string) or Add(ListItem), or the call throws.
            // Add(ListItem) is preferred when both exist, and on the Add(string) path only Text is
            // kept.
            if (methodListItem == null && method == null)
                throw new ArgumentException("Element_InvalidCollection : " + control.ToString() + " " + pd.Name);

            PropertyInfo propInfo = control.GetType().GetProperty(pd.Name);
            MethodInfo propMethod = propInfo.GetGetMethod();
            ICollection col = propMethod.Invoke(control, null) as ICollection;

            // Existing items are cleared first, so the parsed list replaces the collection's
            // contents instead of extending them. A collection type with no parameterless Clear
            // keeps its old items.
            if (col.Count > 0)
            {
                Type[] cparas = new Type[0];
                MethodInfo methodClear = pd.PropertyType.GetMethod("Clear", cparas);

                if (methodClear != null)
                    methodClear.Invoke(col, null);
            }

            // GetXmlString wraps the fragment in an ArrayOfItem root so XmlSerializer can read it
            // as Item[]. Two Item elements give two entries, added in document order.
            StringReader input = new StringReader(GetXmlString(value.ToString()));
            XmlSerializer xmlSr = new XmlSerializer(typeof(Item[]));

            Item[] items = xmlSr.Deserialize(input) as Item[];

            for (int i = 0; i < items.Length; i++)
            {
                if (methodListItem == null)
                {
                    object[] param = new object[] { items[i].Text };
                    method.Invoke(col, param);
                }
                else
                {
                    object[] param = new object[] { new ListItem(items[i].Text, items[i].Value) };
                    methodListItem.Invoke(col, param);
                }
            }
        }

        #region String Helper
        private static string GetXmlString(string s)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-16\"?>");

            sb.Append("<ArrayOfItem xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            sb.Append(s);
            sb.Append("</ArrayOfItem>");
            return sb.ToString();
        }

        #endregion
    }
}
