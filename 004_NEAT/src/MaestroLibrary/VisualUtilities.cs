using System.Windows;
using System.Windows.Media;
namespace MaestroLibrary {
    /// <summary>
    /// Utilities for managing visual hierarchy.
    /// </summary>
    internal class VisualUtilities {
        /// <summary>
        /// Finds a child of a given item in the visual tree.
        /// </summary>
        /// <param name="parent">A direct parent of the queried item.</param>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="childName">x:Name or Name of child. </param>
        /// <returns>The first child item that matches the submitted type parameter.
        /// If not matching item can be found, null is being returned.</returns>
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject {
            // Confirm parent and childName are valid.
            if (parent == null) return null;

            // Stays null when nothing matches, including when the parent has no visual children.
            T foundChild = null;
            // Do the type cast and see if it match.  If it doesn't match then keep going deeper down the 
            // tree
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            // Depth-first search: each child's whole subtree is searched before its next sibling,
            // so the first match in that order wins.
            for (int i = 0; i < childrenCount; i++) {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // A child that is not of type T, or a T whose name does not match, is descended
                // into.
                if (childType == null) {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                } else if (!string.IsNullOrEmpty(childName)) {
                    // Only FrameworkElement children can match by name, so with a name given, a T
                    // that is not a FrameworkElement is never returned.
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName) {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    } 
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                } else {
                    // child element found.
                    foundChild = (T)child;
                    // With no name given, the first child of type T is returned.
                    break;
                }
            }

            return foundChild;
        }
    }
}
