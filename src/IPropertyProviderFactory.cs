/*
 * Declares a factory that builds a property provider from two objects and a parent provider, and
 * reports its collection behavior and supported types.
 */
using System;
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using AecBase;

namespace Autodesk.Aec.PropertyManagement
{
    public interface IPropertyProviderFactory
    {
        /// <summary>
        /// parent links the new provider to another one.
        /// </summary>
        Autodesk.Aec.PropertyManagement.IPropertyProvider createProvider(
                                                        System.Object object1, 
                                                        System.Object object2,
                                                        IPropertyProvider parent);
        PropertyCollectionBehaviorType Behavior { get; }
        System.Collections.ArrayList SupportedTypes { get; }
    }
}
