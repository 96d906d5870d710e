namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// How a property takes part in comparing two objects.
    /// </summary>
    public enum CompareType
    {
        /// <summary>Compared, with its value shown.</summary>
        Include,
        /// <summary>Compared, with only a compare-state text shown in place of the value.</summary>
        Include_NoProperties,
        /// <summary>Kept out of comparison.</summary>
        Exclude,
        /// <summary>Kept out of comparison; used by the framework itself.</summary>
        InternalUseOnly
    }
}
