/*
 * Turns an object into a single stream of property names: for every public property whose value
 * implements INotifyPropertyChanged, each PropertyChanged event on that value emits the owning
 * property's name. Values are looked up once when the query runs, so an object assigned to a
 * property later is not tracked.
 */
using System;
using System.Reactive.Linq;
using System.Reactive;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace MassDeploymentTool.Models
{
    public static class ReactivePropertyHelper
    {
        public static IObservable<string> ReactivePropertyChangedObservable(this object value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return value.GetType().GetProperties().Where(p =>
            p.GetValue(value) is INotifyPropertyChanged
            ).Select(p =>
            {
                var property = (INotifyPropertyChanged)p.GetValue(value);
                return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => new PropertyChangedEventHandler(h),
                    h => property.PropertyChanged += h,
                    h => property.PropertyChanged -= h
                ).Select(_ => p.Name);
            }
            ).Merge();
        }
    }
}
