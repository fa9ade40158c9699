/*
 * Orders items of type T by one property read through a PropertyDescriptor, ascending or
 * descending. Compare reads both values, turns them into strings through the descriptor's
 * converter unless that converter is a CultureEnumConverter, then hands them to CompareValues,
 * which applies Comparer<object>.Default and sets the sign from Direction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Broadcast.AddIn
{
    public class RealTimeComparer<T> : IComparer<T> {

        private PropertyDescriptor _propertyDescriptor;
        public PropertyDescriptor PropertyDescriptor {

            get { return _propertyDescriptor; }

            set { _propertyDescriptor = value; }
        }

        private ListSortDirection _direction;

        public ListSortDirection Direction {
            get { return _direction; }
            set { _direction = value; }
        }

        public RealTimeComparer() { }

        public int Compare(T x, T y) {
            // With no descriptor every pair counts as equal, so a sort keeps no particular order.
            if (_propertyDescriptor == null)
                return 0;
            object xValue = 
                (_propertyDescriptor !=null ) ? 
                  _propertyDescriptor.GetValue(x) : x;
            object yValue = 
                  (_propertyDescriptor !=null ) ? 
                    _propertyDescriptor.GetValue(y) : y;
            // After conversion values compare as text, so 10 sorts before 9.
            if ((_propertyDescriptor != null) 
                && (_propertyDescriptor.Converter != null) 
                && _propertyDescriptor.Converter.GetType() != typeof(Broadcast.AddIn.CultureEnumConverter)) {
                xValue = _propertyDescriptor.Converter.ConvertTo(xValue, typeof(String));
                yValue = _propertyDescriptor.Converter.ConvertTo(yValue, typeof(String));
            }
            return CompareValues(xValue, yValue, Direction);
        }

        private int CompareValues(object xValue, object yValue, 
                                  ListSortDirection direction) {
            int comparisonResult = System.Collections.Generic.Comparer<object>
                                      .Default.Compare(xValue, yValue);
            // Descending negates the result, so 1 becomes -1.
            return (direction == ListSortDirection.Descending) ? -1 * comparisonResult : comparisonResult;

        }
    }
}
