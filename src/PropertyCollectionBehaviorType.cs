namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// How a custom provider joins the built-in ones: added under the compared object, or used in
    /// place of the built-in provider for a value of its type.
    /// </summary>
    public enum PropertyCollectionBehaviorType
    {
        Append,
        Override
    }
}
