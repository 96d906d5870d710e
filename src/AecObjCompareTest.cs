/*
 * Adds AutoCAD commands that compare two selected drawing objects property by property. Other
 * commands write one XML descriptor file per exported type of an assembly, or dump a tab-separated
 * property table, and one times two ways of finding an entity's runtime type. On load, each
 * property-provider assembly that PropertyUtilities lists is loaded from the folder this assembly
 * sits in. For a comparison, the class descriptor of the first object's type supplies the property
 * names. Each property is read from both objects by reflection, and a StyleId value recurses into
 * a comparison of the two styles in a nested transaction. The report commands walk every type of
 * an assembly, skip types that isExportable rejects, and serialize an enumeration or class
 * descriptor per type.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using ACAA = Autodesk.AutoCAD.Interop.Common;
using Autodesk.Aec.PropertyManagement;
using Exception = System.Exception;
using TransactionManager = Autodesk.AutoCAD.DatabaseServices.TransactionManager;

/// <summary>
/// AutoCAD calls Initialize when it loads this assembly and Terminate when it shuts down; the
/// command methods below are found through their CommandMethod attributes.
/// </summary>
public class AecObjCompareTest : Autodesk.AutoCAD.Runtime.IExtensionApplication {
    public void Initialize() {
        // Each provider name is resolved against the directory of the executing assembly, so
        // providers must sit beside it; LoadFrom throws for a missing file, and that exception
        // leaves Initialize.
        StringCollection propertyProviders = PropertyUtilities.getPropertyProviders();
        foreach (string propertyProvider in propertyProviders) {
            string fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), propertyProvider);
            Assembly.LoadFrom(fullPath);
        }

    }

    public void Terminate() {
    }

    [CommandMethod("AecPropertyManagement", "Compare", CommandFlags.Modal)]
    public void Compare() {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        PromptSelectionOptions pso = new PromptSelectionOptions();
        // SingleOnly ends the prompt after one pick, and only the first id of each result is used,
        // so each prompt yields exactly one object.
        pso.SingleOnly = true;

        pso.MessageForAdding = "First object: ";
        PromptSelectionResult res = ed.GetSelection(pso);
        if (res.Status != PromptStatus.OK) {
            return;
        }
        ObjectId[] objectIds = res.Value.GetObjectIds();
        ObjectId firstObjectId = objectIds[0];

        pso.MessageForAdding = "Second object: ";
        res = ed.GetSelection(pso);
        if (res.Status != PromptStatus.OK) {
            return;
        }
        objectIds = res.Value.GetObjectIds();
        ObjectId secondObjectId = objectIds[0];
        // Both ids come from the active document, and CompareObjectsById opens them through that
        // document's transaction manager.
        CompareObjectsById(firstObjectId, secondObjectId);

    }

    /// <summary>
    /// Opens both objects for read in one transaction and writes one line per compared property to
    /// the command line. Any exception from opening or comparing is printed and the transaction
    /// aborted; nothing here opens an object for write.
    /// </summary>
    public void CompareObjectsById(ObjectId id1, ObjectId id2) {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        Database db = Application.DocumentManager.MdiActiveDocument.Database;
        TransactionManager tm = db.TransactionManager;
        // This method runs again for each StyleId pair, so that transaction starts nested inside
        // the caller's and ends before the caller's loop moves on.
        Transaction trans = tm.StartTransaction();
        try {
            DBObject obj1 = tm.GetObject(id1, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            DBObject obj2 = tm.GetObject(id2, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);

            CompareObjects(obj1, obj2);
            trans.Commit();
        } catch (System.Exception ex) {
            ed.WriteMessage(ex.Message);
            trans.Abort();
        } finally {
            trans.Dispose();
        }
    }

    /// <summary>
    /// The first object's type becomes the label in every message line; CompareProperties then
    /// checks that both runtime types match.
    /// </summary>
    public void CompareObjects(object obj1, object obj2) {
        Type type = obj1.GetType();
        CompareProperties(obj1, obj2, type);
    }

    public void CompareProperties(object obj1, object obj2, Type type) {
        // Objects of different runtime types produce no output at all, because neither descriptor
        // list is walked.
        if (obj1.GetType() != obj2.GetType()) {
            return;
        }
        // The localizable list is walked before the default list, so its lines appear first in the
        // output.
        ClassDescriptor classDescriptor = PropertyUtilities.loadClassDescriptor(obj1.GetType());
        CompareProperties(obj1, obj2, classDescriptor.LocalizableProperties, type);
        CompareProperties(obj1, obj2, classDescriptor.DefaultProperties, type);
    }

    /// <summary>
    /// Each list entry names a property and carries a compare flag, and only entries marked Include
    /// are read. The label uses the type passed in, not each object's own runtime type.
    /// </summary>
    public void CompareProperties(object obj1, object obj2, ArrayList list, Type type) {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        foreach (object o in list) {
            CompareType compareType;
            string name;
            // Descriptor entries give their Name and proxy entries their Method; both are read
            // below as property names.
            if (o is IPropertyDescriptor) {
                IPropertyDescriptor propertyDescriptor = o as IPropertyDescriptor;
                compareType = propertyDescriptor.CompareType;
                name = propertyDescriptor.Name;
            } else if (o is PropertyProxy) {
                PropertyProxy propertyProxy = o as PropertyProxy;
                compareType = propertyProxy.ProxyCompareType;
                name = propertyProxy.Method;
            } else {
                ed.WriteMessage("What did you pass me?");
                continue;
            }
            // Any flag other than Include skips the entry, and no line is written for it.
            if (compareType != CompareType.Include) {
                continue;
            }
            // Both values are reset for each entry, so a failed read cannot carry over a value
            // from the previous property.
            object prop1Value = null;
            object prop2Value = null;
            try {
                // A getter that throws leaves both values null, so the property is reported as an
                // exception below.
                prop1Value = obj1.GetType().InvokeMember(name, BindingFlags.GetProperty, null, obj1, null);
                // If this read throws, prop2Value is still null, and the catch clears prop1Value
                // too, so the property is reported as an exception rather than as different.
                prop2Value = obj2.GetType().InvokeMember(name, BindingFlags.GetProperty, null, obj2, null);
                // Only values of system types and a StyleId are compared. Any other value skips the
                // rest of the loop, so no same or different line is written for it. If the first
                // value is null, GetType throws here, the catch swallows it, and the property is
                // still reported below.
                if (name != "StyleId" && !PropertyUtilities.isSystemType(prop1Value.GetType()))
                {
                    continue;
                }
                // A StyleId is compared by opening both styles and comparing their properties,
                // which writes lines labelled with the style's type; the two ids themselves are
                // then compared below.
                if (name == "StyleId") {
                    CompareObjectsById((ObjectId)prop1Value, (ObjectId)prop2Value);
                }
            }
            catch {
                if (prop2Value == null) {
                    prop1Value = null;
                }
            }
            // Both values null means neither getter produced a value, most often because a getter
            // threw, so this case is reported as an exception rather than as equal.
            if (prop1Value == null && prop2Value == null) {
                ed.WriteMessage("{0}: {1}: exception.\n", type.Name, name);
            } else if (object.Equals(prop1Value, prop2Value)) {
                ed.WriteMessage("{0}: {1}: same.\n", type.Name, name);
            } else {
                ed.WriteMessage("{0}: {1}: different.\n", type.Name, name);
            }
        }
    }
    /// <summary>
    /// Binds one file path to XML serialization of descriptors: Read deserializes a
    /// ClassDescriptor, and Write picks an enumeration or class descriptor by what ClassValidator
    /// reports for the type.
    /// </summary>
    private class Streamer {
        private string m_filename;

        /// <summary>
        /// Because the parameterless constructor is private, code outside Streamer has to supply a
        /// path through the other constructor.
        /// </summary>
        private Streamer() {
        }

        public Streamer(string filename) {
            m_filename = filename;
        }

        public ClassDescriptor Read() {
            // OpenOrCreate makes an empty file when none exists, and XmlSerializer cannot
            // deserialize an empty stream, so Read needs an existing descriptor file.
            FileStream fs = new FileStream(m_filename, FileMode.OpenOrCreate);
            XmlSerializer deserializer = new XmlSerializer(typeof(ClassDescriptor));
            ClassDescriptor classDescriptor = (ClassDescriptor)deserializer.Deserialize(fs);
            fs.Close();
            return classDescriptor;
        }

        public void Write(System.Type type) {
            using FileStream fs = new FileStream(m_filename, FileMode.Create);
            // Enumerations list their members through buildItems and other types their properties
            // through buildProperties; each is serialized under its own descriptor type.
            if (ClassValidator.isEnumeration(type)) {
                EnumerationDescriptor enumDescriptor = new EnumerationDescriptor(type);
                enumDescriptor.buildItems();
                XmlSerializer serializer = new XmlSerializer(typeof(EnumerationDescriptor));
                serializer.Serialize(fs, enumDescriptor);
            } else {
                ClassDescriptor classDescriptor = new ClassDescriptor(type);
                classDescriptor.buildProperties();
                XmlSerializer serializer = new XmlSerializer(typeof(ClassDescriptor));
                serializer.Serialize(fs, classDescriptor);
            }
            fs.Close();
        }
    }
    /// <summary>
    /// Holds only public fields and a public parameterless constructor, which is the shape
    /// XmlSerializer needs to read and write it.
    /// </summary>
    public class CompareMethod {
        public string methodName;
        public bool isProperty;
        public bool isStatic;
        public bool usedForCompare;
        public CompareMethod() {
        }
    }

    /// <summary>
    /// Orders reflection members by Name with string.CompareTo, which is culture-sensitive; any
    /// argument that is not a MemberInfo throws InvalidCastException.
    /// </summary>
    internal class MyMemberInfoComparer : System.Collections.IComparer {

        public int Compare(Object x, Object y) {
            return ((System.Reflection.MemberInfo)x).Name.CompareTo(((System.Reflection.MemberInfo)y).Name);
        }
    }

    /// <summary>
    /// Orders types by namespace-qualified name, so System.Int32 sorts before System.String.
    /// </summary>
    internal class MyTypeComparer : System.Collections.IComparer {

        public int Compare(Object x, Object y) {
            return ((Type)x).FullName.CompareTo(((Type)y).FullName);
        }
    }

    /// <summary>
    /// Documents each type of the assembly in turn. GetTypes throws ReflectionTypeLoadException if
    /// any type cannot load, and the calling command's catch prints it and aborts.
    /// </summary>
    private void Reporter(Assembly assembly) {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        ed.WriteMessage("Documenting assembly {0}...\n", assembly.CodeBase);
        Type[] types = assembly.GetTypes();
        foreach (Type type in types) {
            Reporter(assembly, type);  
        }

    }

    /// <summary>
    /// Writes one descriptor XML file per exportable type into a Properties folder beside this
    /// assembly. isExportable fills sb with its diagnostic text, which is echoed whatever the
    /// result.
    /// </summary>
    private void Reporter(Assembly assembly, Type baseType) {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        string sb = string.Empty;
        bool isExportable = ClassDescriptor.isExportable(baseType, ref sb);
        ed.WriteMessage(sb);
        if (!isExportable) {
            return;
        }
        MethodInfo[] methodInfo = null;
        PropertyInfo[] propertyInfo = null;
        // For Interop types, members declared on the first interface are kept unless a member of
        // the same name is declared on the second, if there is one. The arrays have a slot for
        // every member of the first interface; the slots left over stay null.
        if (baseType.FullName.IndexOf("Interop") != -1) {
            Type[] interfaces = baseType.GetInterfaces();
            // A type with no interfaces returns here, and no file is written for it.
            if (interfaces.Length == 0) {
                return;
            }
            MethodInfo[] interfaceMethods = interfaces[0].GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo[] interfaceProperties = interfaces[0].GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
            
            MethodInfo[] acdbMethods = interfaces.Length > 1 ? interfaces[1].GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance) : new MethodInfo[0];
            PropertyInfo[] acdbProperties = interfaces.Length > 1 ? interfaces[1].GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance) : new PropertyInfo[0];

            int index = 0;
            int size = interfaceMethods.Length;
            methodInfo = new MethodInfo[size];
            // Example: if the first interface declares A, B and C and the second declares B,
            // methodInfo ends as A, C, null. Kept members fill the front of the array in their
            // original order. The property pass below resets index and fills its array the same
            // way.
            for (int i=0; i<interfaceMethods.Length; i++) {
                bool found = false;
                for (int j=0; j<acdbMethods.Length; j++) {
                    if (interfaceMethods[i].Name == acdbMethods[j].Name) {
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    methodInfo.SetValue(interfaceMethods[i], index++);
                }
            }
           
            index = 0;
            size = interfaceProperties.Length;
            propertyInfo = new PropertyInfo[size];
            for (int i = 0; i < interfaceProperties.Length; i++) {
                bool found = false;
                for (int j = 0; j < acdbProperties.Length; j++) {
                    if (interfaceProperties[i].Name == acdbProperties[j].Name) {
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    propertyInfo.SetValue(interfaceProperties[i], index++);
                }
            }
        }
        try {
            // FileStream does not create folders, so a missing Properties folder raises
            // DirectoryNotFoundException, which falls to the last catch and is only printed.
            string overrideFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Properties");
            // The file is named Namespace.Name.xml; for example, type Foo in namespace Bar.Baz is
            // written to Bar.Baz.Foo.xml.
            string filename = string.Format(@"{0}.{1}.xml", baseType.Namespace, baseType.Name);
            string fullpath = System.IO.Path.Combine(overrideFolder, filename);
            Streamer streamer = new Streamer(fullpath);
            streamer.Write(baseType);
        } catch (System.IO.FileNotFoundException e) {
            throw e;
        }
        catch (XmlException e)
        {
            throw e;
        }
        catch (Exception e) {
            ed.WriteMessage("{0}\n", e.Message);
        }

    }

    [CommandMethod("AecPropertyManagement", "Report", CommandFlags.Modal)]
    public void Report() {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        // These options set no MessageForAdding, so the prompt text is written to the command line
        // directly.
        ed.WriteMessage("First object: ");
        PromptSelectionOptions pso = new PromptSelectionOptions();
        pso.SingleOnly = true;
        PromptSelectionResult res = ed.GetSelection(pso);
        if (res.Status != PromptStatus.OK) {
            return;
        }
        ObjectId[] objectIds = res.Value.GetObjectIds();
        ObjectId firstObjectId = objectIds[0];

        Database db = Application.DocumentManager.MdiActiveDocument.Database;
        TransactionManager tm = db.TransactionManager;
        // The transaction holds the object open only while its type is read; Reporter itself reads
        // nothing from the drawing.
        Transaction trans = tm.StartTransaction();
        try {
            DBObject obj1 = tm.GetObject(firstObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            Assembly assembly = Assembly.GetAssembly(obj1.GetType());
            Reporter(assembly);
            trans.Commit();
        } catch (Exception ex) {
            ed.WriteMessage(ex.Message);
            trans.Abort();
        } finally {
            trans.Dispose();
        }
    }

    [CommandMethod("AecPropertyManagement", "ReportByAssembly", CommandFlags.Modal)]
    public void ReportByAssembly() {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        PromptStringOptions pso = new PromptStringOptions("Enter full path and assembly name: ");
        // With AllowSpaces off, a space ends the input, so the typed path cannot contain spaces.
        pso.AllowSpaces = false;
        PromptResult pr = ed.GetString(pso);
        if (pr.Status != PromptStatus.OK) {
            ed.WriteMessage("Invalid input");
            return;
        }
        Database db = Application.DocumentManager.MdiActiveDocument.Database;
        TransactionManager tm = db.TransactionManager;
        Transaction trans = tm.StartTransaction();
        try {
            string assemblyFile = pr.StringResult;
            // LoadFile loads exactly the given file. Any failure while loading or reporting is
            // echoed and aborted.
            Assembly assembly = Assembly.LoadFile(assemblyFile);
            Reporter(assembly);
            trans.Commit();
        } catch (Exception ex) {
            ed.WriteMessage(ex.Message);
            trans.Abort();
        } finally {
            trans.Dispose();
        }
    }

    [CommandMethod("AecPropertyManagement", "ReverseReport", CommandFlags.Modal)]
    public void ReverseReport() {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        ed.WriteMessage("First object: ");
        PromptSelectionOptions pso = new PromptSelectionOptions();
        pso.SingleOnly = true;
        PromptSelectionResult res = ed.GetSelection(pso);
        if (res.Status != PromptStatus.OK) {
            return;
        }
        ObjectId[] objectIds = res.Value.GetObjectIds();
        ObjectId firstObjectId = objectIds[0];

        Database db = Application.DocumentManager.MdiActiveDocument.Database;
        TransactionManager tm = db.TransactionManager;
        Transaction trans = tm.StartTransaction();
        try {
            DBObject obj1 = tm.GetObject(firstObjectId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead);
            Assembly assembly = Assembly.GetAssembly(obj1.GetType());
            ReverseReporter(assembly);
            trans.Commit();
        } catch (Exception ex) {
            ed.WriteMessage(ex.Message);
            trans.Abort();
        } finally {
            trans.Dispose();
        }
    }

    /// <summary>
    /// Appends the value's text and a tab, so a row is a chain of WriteItem calls closed by a
    /// WriteLine for its last column, which gets no trailing tab.
    /// </summary>
    internal void WriteItem(StreamWriter sw, object obj) {
        sw.Write(obj.ToString());
        sw.Write("\t");
    }

    private void ReverseReporter(Assembly assembly) {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        ed.WriteMessage("Reverse Documenting assembly {0}...\n", assembly.CodeBase);
        Type[] types = assembly.GetTypes();
        // ClassValidator receives the whole type list before any per-type file is written.
        ClassValidator.writeClassValidator(types);
        foreach (Type type in types) {
            ReverseReporter(assembly, type);
        }
    }

    /// <summary>
    /// Nothing in this method is caught, so the first failing type, such as one whose folder is
    /// missing, ends the walk, and the command prints the error and aborts.
    /// </summary>
    private void ReverseReporter(Assembly assembly, Type baseType) {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        string sb = string.Empty;
        bool isExportable = ClassDescriptor.isExportable(baseType, ref sb);
        ed.WriteMessage(sb);
        if (!isExportable) {
            return;
        }
        MethodInfo[] methodInfo = null;
        PropertyInfo[] propertyInfo = null;
        if (baseType.FullName.IndexOf("Interop") != -1) {
            Type[] interfaces = baseType.GetInterfaces();
            if (interfaces.Length == 0) {
                return;
            }
            MethodInfo[] interfaceMethods = interfaces[0].GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
            PropertyInfo[] interfaceProperties = interfaces[0].GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

            MethodInfo[] acdbMethods = interfaces.Length > 1 ? interfaces[1].GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance) : new MethodInfo[0];
            PropertyInfo[] acdbProperties = interfaces.Length > 1 ? interfaces[1].GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance) : new PropertyInfo[0];

            int index = 0;
            int size = interfaceMethods.Length;
            methodInfo = new MethodInfo[size];
            for (int i = 0; i < interfaceMethods.Length; i++) {
                bool found = false;
                for (int j = 0; j < acdbMethods.Length; j++) {
                    if (interfaceMethods[i].Name == acdbMethods[j].Name) {
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    methodInfo.SetValue(interfaceMethods[i], index++);
                }
            }

            index = 0;
            size = interfaceProperties.Length;
            propertyInfo = new PropertyInfo[size];
            for (int i = 0; i < interfaceProperties.Length; i++) {
                bool found = false;
                for (int j = 0; j < acdbProperties.Length; j++) {
                    if (interfaceProperties[i].Name == acdbProperties[j].Name) {
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    propertyInfo.SetValue(interfaceProperties[i], index++);
                }
            }
        }
        string overrideFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Reverse_Properties");
        // For type Foo in namespace Bar, the file is Reverse_Properties\Bar.Foo.reverse.xml,
        // beside the files that Reporter writes to Properties.
        string xmlFilename = string.Format(@"{0}.{1}.reverse.xml", baseType.Namespace, baseType.Name);
        string xmlFullPath = System.IO.Path.Combine(overrideFolder, xmlFilename);
        using FileStream fs = new FileStream(xmlFullPath, FileMode.Create);

        if (ClassValidator.isEnumeration(baseType)) {
            EnumerationDescriptor enumDescriptor = new EnumerationDescriptor(baseType);
            enumDescriptor.buildItems();
            XmlSerializer serializer = new XmlSerializer(typeof(EnumerationDescriptor));
            serializer.Serialize(fs, enumDescriptor);
        } else {
            ClassDescriptor classDescriptor = new ClassDescriptor(baseType);
            // Building from the base class is the only difference from Streamer.Write's class
            // branch.
            classDescriptor.buildPropertiesStartingWithBaseClass();
            XmlSerializer serializer = new XmlSerializer(typeof(ClassDescriptor));
            serializer.Serialize(fs, classDescriptor);           
        }
        fs.Close();
    }

    [CommandMethod("AecPropertyManagement", "GeneratePropertyXLS", CommandFlags.Modal)]
    public void GeneratePropertyXLS() {
        ArrayList assemblyFilenames = new ArrayList();
        string sourceFolder = @"M:\Desktop\Bin\Debug\";
        string baseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // acdbmgd.dll is taken from this assembly's folder, and the other assemblies come from a
        // fixed source folder.
        assemblyFilenames.Add(Path.Combine(baseFolder, "acdbmgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecBaseMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecArchMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecStructureMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecArchDACHMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecbBldSrvMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecbElecBaseMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecbHvacBaseMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecbPipeBaseMgd.dll"));
        assemblyFilenames.Add(Path.Combine(sourceFolder, "AecbPlumbingBaseMgd.dll"));
        
        // While this is false, default-property rows are left out of the table.
        bool includeMethods = false;

        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        Database db = Application.DocumentManager.MdiActiveDocument.Database;
        TransactionManager tm = db.TransactionManager;
        Transaction trans = tm.StartTransaction();
        try {
            // The output path is fixed, and StreamWriter creates or truncates the file on each
            // run.
            using (StreamWriter sw = new StreamWriter(@"C:\GeneratePropertyXLS.txt")) {
                WriteItem(sw, "Type");
                WriteItem(sw, "FullClass");
                WriteItem(sw, "LocalText");
                WriteItem(sw, "ResourceDll");
                WriteItem(sw, "ResourceId");

                WriteItem(sw, "Property");
                WriteItem(sw, "Description");
                WriteItem(sw, "DisplayName");
                WriteItem(sw, "ResourceDll");
                WriteItem(sw, "ResourceId");

                WriteItem(sw, "CompareType");
                WriteItem(sw, "EditorType");
                WriteItem(sw, "ReturnType");
                WriteItem(sw, "UnitType");
                WriteItem(sw, "UsedInCompare");
                sw.WriteLine("Category");
                foreach (string assemblyFilename in assemblyFilenames) {

                    // A missing file throws, and the catch aborts without reaching later
                    // assemblies; rows already written stay in the file because disposing the
                    // writer flushes them.
                    Assembly assembly = Assembly.LoadFile(assemblyFilename);
                    Type[] types = assembly.GetTypes();
                    foreach (Type type in types) {
                        string sb = string.Empty;
                        bool isExportable = ClassDescriptor.isExportable(type, ref sb);
                        ed.WriteMessage(sb);
                        if (!isExportable) {
                            continue;
                        }
                        if (ClassValidator.isEnumeration(type)) {
                            // The descriptor is loaded rather than built, and a null result adds
                            // no rows for the type.
                            EnumerationDescriptor enumDescriptor = PropertyUtilities.loadEnumerationDescriptor(type);
                            if (enumDescriptor != null) {
                                // The two trailing tabs, plus the tab added by WriteItem, leave
                                // ResourceDll and ResourceId empty. For example, "Enum", the full
                                // name and the local name fill the first three columns, two
                                // columns are blank, and the item name lands in the Property
                                // column.
                                string baseText = string.Format("Enum\t{0}\t{1}\t\t", enumDescriptor.FullName, enumDescriptor.LocalName);
                                // Each enum row fills nine columns; the last one repeats LocalName
                                // and sits under the second ResourceDll heading.
                                foreach (EnumerationItemDescriptor item in enumDescriptor.Enumerations) {
                                    WriteItem(sw, baseText);
                                    WriteItem(sw, item.Name);
                                    WriteItem(sw, item.LocalDescription);
                                    WriteItem(sw, item.LocalName);
                                    sw.WriteLine(item.LocalName);
                                }
                            }
                        } else {
                            ClassDescriptor classDescriptor = PropertyUtilities.loadClassDescriptor(type);
                            if (classDescriptor != null) {
                                // The class prefix fills the first five columns itself, so
                                // WriteItem's tab after it starts the Property column.
                                string baseText = string.Format("Class\t{0}\t{1}\t{2}\t{3}",
                                    classDescriptor.FullClassName,
                                    classDescriptor.LocalName.LocalText,
                                    classDescriptor.LocalName.ResourceDllName,
                                    classDescriptor.LocalName.ResourceId);
                                // Class rows fill fifteen columns, ending with UsedInCompare under
                                // its own heading, so the Category column stays empty.
                                foreach (PropertyDescriptor propertyDescriptor in classDescriptor.LocalizableProperties) {
                                    WriteItem(sw, baseText);
                                    WriteItem(sw, propertyDescriptor.Name);
                                    WriteItem(sw, propertyDescriptor.Description);
                                    WriteItem(sw, propertyDescriptor.DisplayName);
                                    WriteItem(sw, propertyDescriptor.LocalName.ResourceDllName);
                                    WriteItem(sw, propertyDescriptor.LocalName.ResourceId);
                                    WriteItem(sw, propertyDescriptor.CompareType);
                                    WriteItem(sw, propertyDescriptor.EditorType);
                                    WriteItem(sw, propertyDescriptor.ReturnType);
                                    WriteItem(sw, propertyDescriptor.UnitType);
                                    sw.WriteLine(propertyDescriptor.UsedInCompare);

                                }

                                if (includeMethods) {
                                    // Proxy rows would put the method name, compare flag and
                                    // declaring type under the Property, Description and
                                    // DisplayName headings.
                                    foreach (PropertyProxy propertyProxy in classDescriptor.DefaultProperties) {
                                        WriteItem(sw, baseText);
                                        WriteItem(sw, propertyProxy.Method);
                                        WriteItem(sw, propertyProxy.ProxyCompareType);
                                        sw.WriteLine(propertyProxy.DeclaringType);

                                    }
                                }

                            }

                        }

                    }
                }
            }
            trans.Commit();
        } catch (ReflectionTypeLoadException e) {
            ed.WriteMessage(e.Message);
            trans.Abort();
        } catch (Exception ex) {
            ed.WriteMessage(ex.Message);
            trans.Abort();
        } finally {
            trans.Dispose();
        }
    }

    [CommandMethod("AecPropertyManagement", "PerformanceTuneDrawingCompare", CommandFlags.Modal)]
    public void PerformanceTuneDrawingCompare() {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        Database db = Application.DocumentManager.MdiActiveDocument.Database;
        ObjectId modelSpaceId = SymbolUtilityServices.GetBlockModelSpaceId(db);
        TransactionManager tm = db.TransactionManager;
        Transaction trans = tm.StartTransaction();
        TimeSpan newTime = new TimeSpan();
        TimeSpan oldTime = new TimeSpan();
        try {
            BlockTableRecord modelSpace = tm.GetObject(modelSpaceId, OpenMode.ForRead) as BlockTableRecord;
            Type testType = null;
            // DateTime.Now has a coarse tick, so a loop over a small drawing can measure as zero
            // milliseconds.
            DateTime start = DateTime.Now;
            foreach (ObjectId objectId in modelSpace) {
                // ObjectClass.Create makes a new object of the entity's runtime class without
                // opening the stored entity, and the using block disposes it as soon as its type
                // is read.
                using (RXObject obj = objectId.ObjectClass.Create()) {
                    testType = obj.GetType();
                }
            }
            newTime = DateTime.Now - start;
            // Do Old
            start = DateTime.Now;
            foreach (ObjectId objectId in modelSpace) {
                // Each of these transactions nests inside trans, so this timing covers the start
                // and commit of a transaction per object as well as the open.
                TransactionManager tm2 = objectId.Database.TransactionManager;
                Transaction t2 = tm2.StartTransaction();
                DBObject dbObj = null;
                try {
                    dbObj = tm2.GetObject(objectId, OpenMode.ForRead);
                    testType = dbObj.GetType();
                    t2.Commit();
                } catch {
                    t2.Abort();
                } finally {
                    dbObj.Dispose();
                    t2.Dispose();
                }
            }
            oldTime = DateTime.Now - start;

            trans.Commit();
        } catch (System.Exception ex) {
            ed.WriteMessage(ex.Message);
            trans.Abort();
        } finally {
            trans.Dispose();
        }
        // The timings are printed after the outer transaction ends, so after a failure any loop
        // that did not finish reports its initial zero.
        ed.WriteMessage(string.Format("\nMilliseconds: Old {0} \tNew {1}", 
            oldTime.TotalMilliseconds.ToString(),
            newTime.TotalMilliseconds.ToString()));
    }
}
