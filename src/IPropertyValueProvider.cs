/*
 * Declares one method that reads a property value from an object.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;


namespace Autodesk.Aec.PropertyManagement
{
    public interface IPropertyValueProvider
    {
        Object getPropertyValue(Object obj);
    }
}
