/*
 * Declares the contract for one property: reading its value from a given object, plus its naming,
 * type, unit, editor and comparison settings.
 */
using System;
using System.Collections;

namespace Autodesk.Aec.PropertyManagement
{
    public interface IPropertyDescriptor
    {
        System.Object getValue(System.Object obj);
        System.String Name { get; set; }
        System.String DisplayName { get; set; }
        System.String Description { get; set; }
        System.String ReturnType { get; set; }
        System.Collections.ArrayList ExplicitReturnTypes { get; set; }
        BuiltinType UnitType { get; set; }
        System.String EditorType { get; set; }
        CompareType CompareType { get; set; }
        /// <summary>
        /// Read-only, unlike every other member here.
        /// </summary>
        bool UsedInCompare { get; }
    }
}
