/*
 * Binds ReactiveProperty objects to properties of a wrapped model by reflection, and merges the
 * change notices of an object's ReactiveProperty members into one stream of property names.
 * CreateReactiveProperty seeds the new property from the model and writes later values back.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;
using Reactive.Bindings;

namespace Bralenix.Models.RXHelper
{
    internal class ReactivePropertyHelper
    {
        public ReactivePropertyHelper(object model)
        {
            Model = model;
        }

        public ReactiveProperty<T> CreateReactiveProperty<T>(string modelPropertyName)
        {
            var modelPropertyInfo = Model.GetType().GetProperty(modelPropertyName);

            // ReactivePropertyの方がNullableを包んでいる場合、Nullableを抜いた方の型を取得する。

            var u = Nullable.GetUnderlyingType(typeof(T));
            // A Nullable request is checked against its underlying type, so ReactiveProperty<int?>
            // needs an Int32 model property; only short type names are compared.
            if (u != null)
            {
                // A missing property also throws, since its null name never equals the requested
                // one.
                if (modelPropertyInfo?.PropertyType.Name != u.Name)
                {
                    throw new ArgumentException();
                }
            }
            else if (modelPropertyInfo?.PropertyType.Name != typeof(T).Name)
            {
                throw new ArgumentException();
            }

            var reactiveProperty = new ReactiveProperty<T>((T)modelPropertyInfo.GetValue(Model), ReactivePropertyMode.Default);
            // Values flow one way, from the property to the model; direct changes to the model are
            // not read back.
            reactiveProperty.Subscribe(n => modelPropertyInfo.SetValue(Model, n));
            return reactiveProperty;
        }

        private object Model { get; }

        public static IObservable<string> ReactivePropertyChangedObservable(object obj)
        {
            // Only public ReactiveProperty<> properties are considered, and only string and bool
            // ones yield a stream; others map to null and are dropped.
            var ret = obj.GetType()
                         .GetProperties()                //  public なprpertyを取得
                         .Where(p => p.PropertyType.IsGenericType)//  取得したのは徐ネリクスなもの
                         .Where(p => p.PropertyType.GetGenericTypeDefinition() == typeof(ReactiveProperty<>)) // 取得したpropertyがReactivePropertyであるか確認する
                         .Select(p =>                    // 変換処理
                         {

                             var name  = p.Name;
                             var value = p.GetValue(obj);
                             switch (value)
                             {
                                 case ReactiveProperty<string> rpString:
                                     return ReactivePropertyChangedObservable(rpString, name);
                                 case ReactiveProperty<Boolean> rpBool:
                                     return ReactivePropertyChangedObservable(rpBool, name);
                             }

                             return (IObservable<String>)null;
                         })    
                         .Where(p => p != null)
                         ;            // ReactivePropertyChangedObservable(string)を取得する
            // The merged stream emits a property's name each time that property produces a value.
            return Observable.Merge(ret);
        }
        static IObservable<string> ReactivePropertyChangedObservable<T>(ReactiveProperty<T> property, string propertyName)
            => property.Select(p =>
            {
                return propertyName;
            }
           );

    }
}
