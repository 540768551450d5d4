using System;
using System.Windows.Forms;

namespace SeldeTec.SuperList
{
    #region Attributes

    /// <summary>
    /// Column attribute text.
    /// </summary>
    public class ColumnTextProperty : Attribute
    {
        /// <summary>
        /// Column text.
        /// </summary>
        public string Name;

        /// <summary>
        /// Gets the property text value.
        /// </summary>
        /// <param name="typeInfo">Type info.</param>
        /// <param name="fieldName">Field name.</param>
        /// <returns>Text value.</returns>
        public static string GetPropertyTextValue(Type typeInfo, string fieldName)
        {
            // Returns an empty string when no property matches fieldName or the match has no
            // ColumnTextProperty, so callers cannot tell a missing caption from an empty one.
            string outputValue = "";

            // fetch all fields for the object
            System.Reflection.PropertyInfo[] fields = typeInfo.GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // Every property is scanned with no early exit; the name comparison is ordinal and
            // case-sensitive, and non-public instance properties count too.
            foreach (System.Reflection.PropertyInfo field in fields)
            {
                // we found our field
                if (field.Name == fieldName)
                {
                    // work through all custom attributes
                    object[] customAtts = field.GetCustomAttributes(true);
                    // If several ColumnTextProperty attributes apply, including inherited ones,
                    // the last one enumerated wins.
                    foreach (Attribute fieldAttribute in customAtts)
                    {
                        // The is test also matches subclasses of ColumnTextProperty.
                        if (fieldAttribute is ColumnTextProperty)
                            outputValue = ((ColumnTextProperty)fieldAttribute).Name;
                    }
                }
            }
            return outputValue;

        }

        /// <summary>
        /// Gets the property text value.
        /// </summary>
        /// <param name="theObject">The object.</param>
        /// <param name="fieldName">The field name.</param>
        /// <returns>Text value.</returns>
        public static string GetPropertyTextValue(object theObject, string fieldName)
        {
            // Same lookup as the Type overload, but driven by the runtime type, so properties
            // declared only on a derived class are found.
            string outputValue = "";

            // fetch all fields for the object
            System.Reflection.PropertyInfo[] fields = theObject.GetType().GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // A null theObject throws NullReferenceException before this loop is reached.
            foreach (System.Reflection.PropertyInfo field in fields)
            {
                // we found our field
                if (field.Name == fieldName)
                {
                    // work through all custom attributes
                    object[] customAtts = field.GetCustomAttributes(true);
                    foreach (Attribute fieldAttribute in customAtts)
                    {
                        // A Name left unset yields null here rather than the empty default.
                        if (fieldAttribute is ColumnTextProperty)
                            outputValue = ((ColumnTextProperty)fieldAttribute).Name;
                    }
                }
            }
            return outputValue;
        }
    }




    #endregion


    #region Delegates

    /// <summary>
    /// Allows you to specify an object row item and return a 
    /// media font.
    /// </summary>
    /// <param name="rowItem">Row item.</param>
    /// <returns>Object</returns>
    public delegate object ColumnItemFontAccessor(object rowItem);

    #endregion
}
