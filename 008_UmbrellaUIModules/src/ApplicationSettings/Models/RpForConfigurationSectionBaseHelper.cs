/*
 * Extension methods that turn one property of a ConfigurationSectionBase model into a
 * ReactiveProperty or ReactiveCollection. Each starts with the model's current value and writes
 * later changes back into the model. Non-enum values go through
 * ConfigurationPropertySetHelper.CheckAndSet, while enum values are assigned straight by
 * reflection. The error-checked variant also stores CheckAndSet's result code and error flag on
 * the returned property. It then copies length and value limits from validation attributes on the
 * model property into the returned property's private-set members through
 * SetValueToPrivateProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

namespace UmbrellaUIModules.ApplicationSettings.Models
{
    public static class RpForConfigurationSectionBaseHelper
    {
        /// <summary>
        /// The lambda must be a plain member access such as m =&gt; m.Port, naming a property whose
        /// type is exactly T. Any other shape, a null lambda or a type mismatch throws
        /// ArgumentException before anything is built. The subscription is not returned, so it
        /// lives as long as the property.
        /// </summary>
        public static ReactiveProperty<T> CreateReactiveProperty<TX, T>(this TX model,
            Expression<Func<TX, T>> lambda)
            where TX : ConfigurationSectionBase
        {
            var body = lambda?.Body as MemberExpression;
            if (body?.Member is not PropertyInfo modelProperty || modelProperty.PropertyType != typeof(T))
            {
                throw new ArgumentException();
            }

            var newProperty = new ReactiveProperty<T>((T)modelProperty.GetValue(model));
            newProperty.Subscribe(n =>
            {
                // Null values are never written back to the model; for non-nullable value types
                // this branch is never taken.
                if (n == null)
                {
                    return;
                }

                // Enum values skip CheckAndSet and are set directly, so they are not run through
                // that check.
                if (modelProperty.PropertyType.IsEnum)
                {
                    modelProperty.SetValue(model, n);
                    return;
                }

                ConfigurationPropertySetHelper.CheckAndSet(model, lambda, n);
            });
            return newProperty;
        }

        /// <summary>
        /// The property must currently hold a non-null IList&lt;T&gt;; otherwise ArgumentException
        /// is thrown. Unlike the other methods, the property type is not compared with
        /// List&lt;T&gt;.
        /// </summary>
        public static (ReactiveCollection<T>, IDisposable) CreateReactiveCollection<TX, T>(this TX model,
            Expression<Func<TX, List<T>>> lambda)
            where TX : ConfigurationSectionBase
        {
            var original = ((lambda?.Body as MemberExpression)?.Member as PropertyInfo)?.GetValue(model) as IList<T>;
            if (original == null)
            {
                throw new ArgumentException();
            }

            var newProperty = new ReactiveCollection<T>();
            // Elements are copied one by one, so the returned collection is a separate list and
            // the model is only updated through the subscription below.
            foreach (var element in original)
            {
                newProperty.Add(element);
            }

            // On every add, remove, move, replace or reset, the whole collection is copied with
            // ToList and handed to CheckAndSet as the property's new value; CheckAndSet's result
            // is ignored here.
            var disposable = newProperty.ToCollectionChanged().Subscribe(e =>
            {
                ConfigurationPropertySetHelper.CheckAndSet(model, lambda, newProperty.ToList());
            });
            // The caller owns the returned subscription and must dispose it to stop writing
            // changes into the model.
            return (newProperty, disposable);
        }

        /// <summary>
        /// Same lambda rules and ArgumentException as CreateReactiveProperty. A null
        /// defaultErrorMessage becomes an empty string. minLength only matters when the model
        /// property carries ValidationLengthAttribute.
        /// </summary>
        public static ReactivePropertyForConfiguration<T> CreateReactiveErrorCheckedProperty<TX, T>(this TX model,
            Expression<Func<TX, T>> lambda, string defaultErrorMessage = null, int? minLength = null)
            where TX : ConfigurationSectionBase
        {
            var body = lambda?.Body as MemberExpression;
            if (body?.Member is not PropertyInfo modelProperty || modelProperty.PropertyType != typeof(T))
            {
                throw new ArgumentException();
            }

            var newProperty = new ReactivePropertyForConfiguration<T>((T)modelProperty.GetValue(model))
                { ErrorMessage = defaultErrorMessage ?? string.Empty };
            newProperty.Subscribe(n =>
            {
                if (n == null)
                {
                    return;
                }

                if (modelProperty.PropertyType.IsEnum)
                {
                    modelProperty.SetValue(model, n);
                    return;
                }

                // A result code of 0 counts as success; any other code sets ConfigurationHasError.
                // For example, a result of 2 gives ConfigurationResultCode 2 and
                // ConfigurationHasError true. Enum and null values leave both unchanged.
                var result = ConfigurationPropertySetHelper.CheckAndSet(model, lambda, n);
                newProperty.ConfigurationResultCode = result;
                newProperty.ConfigurationHasError = result != 0;
            });


            // サイズエラー情報埋め込み
            if (modelProperty.GetCustomAttribute(typeof(ValidationLengthAttribute)) is ValidationLengthAttribute
                validationLength)
            {
                // Without ValidationLengthAttribute, neither limit is set and the minLength
                // argument is ignored.
                newProperty.SetValueToPrivateProperty(nameof(newProperty.MaxLength), validationLength.MaxLength);
                newProperty.SetValueToPrivateProperty(nameof(newProperty.MinLength), validationLength.MinLength);
                // When minLength is given, it replaces the attribute's minimum length but
                // leaves the maximum unchanged.
                if (minLength != null)
                {
                    newProperty.SetValueToPrivateProperty(nameof(newProperty.MinLength), minLength.Value);
                }
            }

            // Value limits come only from ValidationValueAttribute. When it is absent, MaxValue
            // and MinValue keep their initial values.
            if (modelProperty.GetCustomAttribute(typeof(ValidationValueAttribute)) is ValidationValueAttribute
                validationValue)
            {
                newProperty.SetValueToPrivateProperty(nameof(newProperty.MaxValue), validationValue.Max);
                newProperty.SetValueToPrivateProperty(nameof(newProperty.MinValue), validationValue.Min);
            }

            return newProperty;
        }

        /// <summary>
        /// Writes to the field named in the "&lt;Name&gt;k__BackingField" form, so a property with
        /// no public setter can still be given a value from outside its class.
        /// </summary>
        private static void SetValueToPrivateProperty(this object obj, string propertyName, object value)
        {
            var fieldName =
                "<" + propertyName + ">k__BackingField";
            var model = obj.GetType()
                .GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // If no field of that name exists, the write is silently skipped and the property
            // keeps its old value.
            model?.SetValue(obj, value);
        }
    }
}
