/*
 * Declares the contract for a source of properties over a set of objects: collecting properties
 * and values, reaching those objects by index, and filtering through flags. Each provider can
 * point to a read-only parent provider.
 */
using System;
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement
{
    public interface IPropertyProvider
    {
        bool arePropertiesEquivalent();
        bool collectProperties();
        bool collectValues();

        /// <summary>
        /// objectAt and indexOf map between positions and objects in the provider's set.
        /// </summary>
        Object objectAt(Int32 index);
        Int32 indexOf(Object obj);

        IObjectProperties objectPropertiesAt(Int32 index);

        bool isValidForCompare(IPropertyDescriptor propDesc);

        System.String Name { get; set; }
        System.String DisplayName { get; set; }
        System.String Description { get; set; }

        /// <summary>
        /// These two only have getters, unlike ClassType, which can also be set.
        /// </summary>
        System.String ClassTypeName { get; }
        System.String ClassTypeDisplayName { get; }

        System.Type ClassType { get; set; }
        Autodesk.Aec.PropertyManagement.PropertyCollectionBehaviorType Behavior { get; set; }

        System.Boolean AllowNullObjects { get; set; }
        System.Boolean ComparablePropertiesOnly { get; set; }
        System.Boolean DifferencesOnly { get; set; }
        System.Boolean ExactClassTypeEquivalence { get; set; }

        Int32 ObjectCount { get; }
        System.Collections.ArrayList PropertyDescriptors { get; }

        IPropertyProvider ParentProvider { get; }
    }
}
