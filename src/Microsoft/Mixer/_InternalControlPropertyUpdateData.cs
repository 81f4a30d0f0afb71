using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Microsoft.Mixer
{
    /// <summary>
    /// This data object is used to tranfser the update data to the internal SDK to send to the service
    /// </summary>
    internal struct _InternalControlPropertyUpdateData
    {
        /// <summary>
        /// Keyed by the name passed to the constructor, so one instance always holds exactly one
        /// entry.
        /// </summary>
        internal Dictionary<string, _InternalControlPropertyMetaData> properties; // Redefining the dictionary so that the keys are control IDs

        /// <summary>
        /// Returns a new instance of _InternalControlPropertyUpdateData
        /// </summary>
        public _InternalControlPropertyUpdateData([NotNull] string name, _KnownControlPropertyPrimitiveTypes type, object value)
        {
            properties = new Dictionary<string, _InternalControlPropertyMetaData>();

            // Create the JSON object here
            _InternalControlPropertyMetaData propertyData = new _InternalControlPropertyMetaData();
            propertyData.type = type;

            // A cast failure is logged and swallowed, so the entry is still added with only its
            // type set and the value fields left at their defaults.
            try
            {
                // Figure out the right cast
                if (type == _KnownControlPropertyPrimitiveTypes.Boolean)
                {
                    // Unboxing needs the exact boxed type, so an int passed as Boolean or a float
                    // passed as Number throws here rather than converting.
                    propertyData.boolValue = (bool) value;
                }
                else if (type == _KnownControlPropertyPrimitiveTypes.Number)
                {
                    propertyData.numberValue = (double) value;
                }
                else
                {
                    // Any other type is sent as text; a null value throws here and is caught
                    // below.
                    propertyData.stringValue = value.ToString();
                }
            }
            catch (Exception e)
            {
                InteractivityManager.SingletonInstance._LogError("Failed to cast the value to a known type. Exception: " + e.Message);
            }

            // Runs even after a failed cast, so the service receives the property with default
            // values.
            properties.Add(name, propertyData);
        }
    }
}
