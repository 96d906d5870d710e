namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// The kind of editor that a user interface offers for a property's value.
    /// </summary>
    public enum UserInterfaceEditorType
    {
        Unspecified,
        Boolean,
        ComboList,
        Integer,
        UnsignedInteger,
        String
    }
}
