/*
 * Declares one side of a comparison: the property descriptors found for a target object and the
 * values read from it, with settings that decide whether a null target is allowed and whether only
 * comparable properties are kept.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// The property descriptors of one object and the values collected from it.
    /// </summary>
    public interface IObjectProperties
    {
        System.String Name { get; set; }
        System.String DisplayName { get; set; }
        System.Boolean AllowNullObjects { get; set; }
        System.Boolean ComparablePropertiesOnly { get; set; }

        System.String ClassTypeName { get; }
        System.String ClassTypeDisplayName { get; set; }
        System.String ClassTypeDescription { get; set; }
        System.Type ClassType { get; set; }

        Object TargetObject { get; set; }
        IObjectProperties Parent { get; }
        System.Collections.ArrayList PropertyDescriptors { get; set; }
        HybridDictionary PropertyValues { get; }

        /// <summary>
        /// Descriptors are gathered first; values are then read per descriptor into PropertyValues,
        /// whose keys are the descriptors themselves.
        /// </summary>
        void collectPropertyDescriptors();
        bool collectProperties();
        bool collectValues();

        Object getValue(IPropertyDescriptor propDesc);
        Object getRawValue(IPropertyDescriptor propDesc);
        System.String getFormattedValue(IPropertyDescriptor propDesc);
        bool isObjectNull();
    }
}
