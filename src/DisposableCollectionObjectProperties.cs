namespace Autodesk.Aec.PropertyManagement;

/// <summary>
/// Owns its target collection. Dispose clears the collected values and then disposes the target.
/// </summary>
public class DisposableCollectionObjectProperties : CollectionObjectProperties, IDisposable
{
  public DisposableCollectionObjectProperties()
  {
  }

  public DisposableCollectionObjectProperties(object obj)
  : base(obj)
  {
  }

  public DisposableCollectionObjectProperties(object obj, IObjectProperties parent)
  : base(obj, parent)
  {
  }

  public void Dispose()
  {
    // Get rid of the PropertyValue object FIRST!
    PropertyValues.Clear();

    // Then get rid of the collection of AutoCAD objects
    PropertyUtilities.disposeOfObject(TargetObject);
    // After this, a repeated Dispose passes null instead of the same target again.
    TargetObject = null;
  }
}
