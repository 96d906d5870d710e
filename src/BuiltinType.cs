namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// The unit in which a property's value is shown.
    /// </summary>
    public enum BuiltinType
    {
        Unitless,
        Length,
        Area,
        Volume,
        Angle
    }
}
