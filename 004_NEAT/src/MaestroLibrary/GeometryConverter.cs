using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Media.Converters;
namespace MaestroLibrary {
  //http://msdn.microsoft.com/en-us/library/system.windows.data.ivalueconverter.convertback.aspx
  //homemade geometry to geometry converter.
  // The reason for this is that TransformtoVisual can only be set once, the Geometry to Geometry converter
  // can only have 64 at a time. And therefore, if you need to view your geometry twice in the same space, 
  // you need to do this stupid clone
  public class GeometryConverter {
    /// <summary>
    /// Returns null when value is null or is not a Geometry; otherwise returns a new instance built
    /// by reflection rather than by Freezable cloning.
    /// </summary>
    public static Geometry CloneGeometry(Object value) {
      if (value == null)
        return null;

      Geometry baseGeometry = value as Geometry;

      if (baseGeometry == null)
        return null;

      Geometry clonedGeometry = Clone(baseGeometry) as Geometry;
      return clonedGeometry;
    }
    /// <summary>
    /// Copies public properties onto a new instance made with the type's first public constructor,
    /// which is invoked with no arguments, so a type whose first constructor needs parameters will
    /// throw here.
    /// </summary>
    private static object Clone(object obj) {
      PropertyInfo[] props = obj.GetType().GetProperties();
      //default constructors should be the only one.
      // this is the case with all the things right now, because we don't use transformations or anything funny
      object retValue = obj.GetType().GetConstructors()[0].Invoke(null);
      foreach (PropertyInfo pi in props) {
        
        object gval = pi.GetValue(obj, null);
        if (gval != null) {
          // if its a geometry or color collection, we need to go through each one in the collection and call Clone on it,
          // because its not an iClonable;
          if (IsPresentationFrameworkCollection(gval.GetType())) {
              // Collection properties are filled item by item on the instance the new object
              // already owns, since the collection reference itself is not assigned.
              object IEnumFrom = pi.GetValue(obj, null);
              int count = (int)IEnumFrom.GetType().GetProperty("Count").GetValue(IEnumFrom, null);
              for (int i = 0; i < count; i++) {
                  // The indexer is reached through the "Item" property with the index passed as
                  // its argument.
                  object item = IEnumFrom.GetType().GetProperty("Item").GetValue(IEnumFrom, new object[] { i });
                  object toAdd = Clone(item);
                  object IEnumTo = pi.GetValue(retValue, null);
                  IEnumFrom.GetType().InvokeMember("Add",
                      BindingFlags.InvokeMethod,
                      null,
                      IEnumTo,
                      new object[] { toAdd });
              }
          }
          else if (gval is UIElement) {
              // A UIElement value is replaced by a fresh default instance of the property's
              // declared type; the source element's own property values are not carried over.
              object newObj = pi.PropertyType.GetConstructors()[0].Invoke(null);
              Clone(newObj);
              pi.SetValue(retValue, newObj, null);
          }
          else if (pi.CanWrite)
            pi.SetValue(retValue, gval, null); //value type. Just pass it back.
        }
      }
      return retValue;
    }
    /// <summary>
    /// Walks the base-type chain by name, stopping at object, so any subclass of a
    /// PresentationFrameworkCollection type counts.
    /// </summary>
    private static bool IsPresentationFrameworkCollection(Type type) {
      if (type == typeof(object))
        return false;
      else if (type.Name.StartsWith("PresentationFrameworkCollection"))
        return true;
      else
        return IsPresentationFrameworkCollection(type.BaseType);

    }
  }
}
