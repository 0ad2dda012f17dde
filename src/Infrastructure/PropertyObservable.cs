/*
 * Base for view models that raise PropertyChanged, either by property name or by a lambda such as
 * () => Name. For a lambda, PropertySupport reads the member name out of the expression tree.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace PwdiProjectPresentation
{
    public class PropertyObservable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(PropertySupport.ExtractPropertyName(property));
        }
    }

    public static class PropertySupport
    {
        /// <summary>
        /// The name of the property that the expression reads: () => Name gives "Name".
        /// </summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> property)
        {
            // Only a body that is a member access works; any other body, such as a method call or
            // a constant, fails this cast with InvalidCastException.
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
