// Stands in for the Stylet library: own code written from NorroRa's callers, not from Stylet.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Stylet
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged with an empty name: every property may have changed.</summary>
        public void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }

        protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            if (!(body is MemberExpression member))
            {
                throw new ArgumentException("The expression must name a property, e.g. () => Name.", nameof(property));
            }
            NotifyOfPropertyChange(member.Member.Name);
        }

        /// <summary>Stores value in field and raises PropertyChanged if it differs; returns whether it did.</summary>
        protected bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            NotifyOfPropertyChange(propertyName);
            return true;
        }
    }
}
