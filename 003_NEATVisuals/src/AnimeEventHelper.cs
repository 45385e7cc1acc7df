/*
 * Describes where an animated value comes from for a named property: an element of a list picked
 * by another object's integer property, a property of one stored DependencyObject, a fixed default
 * value, or a property of an object the caller passes in. getObject resolves that value each time
 * it is called, using ObjectExtensions.GetPropertyValue for property paths. VariablePropertyName
 * turns the path into a name with no dots or parentheses. When an object is stored, that object's
 * hash code is appended to the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NEATVisuals
{
    /// <summary>
    /// This class helps the animation and storyboard calculator
    /// try to determine how to get an object, whether its a data structure
    /// or a static object. Also helps find the name of the variables
    /// so that they can be set for the storyboard.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class AnimeEventHelper<T> : iAnimeEventHelper, IComparable
    {
        private DependencyObject dependencyObject;
        private String propertyName;

        /// <summary>
        /// Set only by the list constructor; when non-null it takes priority in getObject over
        /// every other source.
        /// </summary>
        private IList<T> arrayObject;
        private DependencyObject queryObject;
        private String queryProperty;

        private Int32 arrayIx;

        private string function;

        /// <summary>
        /// The value comes from array at the index read from queryIndexObject's queryProperty on
        /// each getObject call, so the chosen element follows that property as it changes.
        /// </summary>
        public AnimeEventHelper(string property, IList<T> array, DependencyObject queryIndexObject, string queryProperty)
            : this(property)
        {
            this.arrayObject = array;
            this.queryObject = queryIndexObject;
            this.queryProperty = queryProperty;
        }

        public AnimeEventHelper(string property, DependencyObject dObject)
        : this(property)
        {
            this.dependencyObject = dObject;
        }


        private T defaultValue;
        private bool hasDefaultValue;
        public AnimeEventHelper(string property, T defaultValue)
            : this(property)
        {
            this.defaultValue = defaultValue;
            this.hasDefaultValue = true;
        }

        public AnimeEventHelper(string property)
        {
            this.propertyName = property;
        }

        /// <summary>
        /// Resolution order: the list element first. With no DependencyObject stored, it then tries
        /// the fixed default, then a Canvas attached property of defaultObject, then
        /// defaultObject's own property. Otherwise it reads the stored object's property.
        /// </summary>
        public object getObject(DependencyObject defaultObject)
        {
            if (this.arrayObject != null)
            {
                return this.arrayObject[queryObject.GetPropertyValue<int>(this.queryProperty)];
            }
            else if (this.dependencyObject == null)
            {
                if (hasDefaultValue)
                    return this.defaultValue;
                else if (this.propertyName.Contains("Canvas"))
                {
                    // For "(Canvas.Left)" first is 7 and last is 12, so Substring(8, 4) passes
                    // "Left" to getCanvasProperty.
                    int first = propertyName.LastIndexOf('.');
                    int last = propertyName.LastIndexOf(')');
                    return AnimationEvent<Double>.getCanvasProperty(defaultObject, propertyName.Substring(first + 1, last - first - 1));
                }
                else
                {
                    return defaultObject.GetPropertyValue<T>(this.propertyName);
                }

            }
            return this.dependencyObject.GetPropertyValue<T>(this.propertyName);
        }

        public string VariablePropertyName
        {
            get
            {
                // Without a stored object the name depends on the path alone; with one, its hash
                // code is appended so two objects animating the same property get different names.
                if (this.dependencyObject == null)
                    return functionSafe( this.propertyName);
                return functionSafe(dependencyObject, this.propertyName);
            }
        }
        public string PropertyName
        {
            get
            {
                return this.propertyName;
            }
        }

        public DependencyObject DependentObject
        {
            get
            {
                return this.dependencyObject;
            }
        }

        private string functionSafe(string inFun)
        {
            // Parenthesised paths keep only the segment after the last dot, as in getObject's
            // Canvas case.
            if (inFun.Contains('('))
            {
                int first = inFun.LastIndexOf('.');
                int last = inFun.LastIndexOf(')');
                return inFun.Substring(first + 1, last - first - 1);
            }
            else if (inFun.Contains('.'))
            {
                // Dots are removed, so "RenderTransform.Angle" becomes "RenderTransformAngle".
                String[] split = inFun.Split('.');
                String retStr = "";
                foreach (var t in split)
                    retStr += t;
                return retStr;
            }
            return inFun;
        }

        private string functionSafe(DependencyObject dObject,string inFun)
        {
            return functionSafe(inFun) + dObject.GetHashCode();
        }

        /// <summary>
        /// Returns 0 only when property name, variable name and stored object all match; any other
        /// helper gives 1, and a non-helper gives -1.
        /// </summary>
        public int CompareTo(object otherHelper)
        {
            if (!(otherHelper is iAnimeEventHelper))
                return -1;
            iAnimeEventHelper other = otherHelper as iAnimeEventHelper;

            if (other.PropertyName != this.propertyName)
                return 1;
            if (other.VariablePropertyName != this.VariablePropertyName)
                return 1;
            if (other.DependentObject != this.dependencyObject)
                return 1;
            return 0;
        }
    }
}
