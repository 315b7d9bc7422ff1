/*
 * Picks the DataTemplate for each tree value from resources reachable from the container, keyed by
 * the value's declared property type. Only JsonSettingItem items get a template; any other item,
 * or a null container or item, yields null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SettingFileEditor.Models;

namespace SettingFileEditor.Views.TemplateSelector
{
    public class TreeValueTemplateSelector : DataTemplateSelector
    {
        /// <overloads>
        /// <summary>
        /// テンプレートを動的に差し替えて選択
        /// </summary>
        ///
        /// <summary>
        /// テンプレートを動的に差し替えて選択
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        /// </overloads>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            //渡されたcontainerは、データテンプレートを適用しようとしているItemsControlの
            //ツリーにあるVisualオブジェクト。 
            FrameworkElement element = ((FrameworkElement)container);
            if (!(element is null) && !(item is null))
            {
                //渡されたitem(Bindingされたデータ)の型によってDataTemplateを切り替える。
                ///プロパティの型情報の取得はElemetの一覧取得時に実施済み。
                if (item is JsonSettingItem jsonSettingItem)
                {
                    // 値がnullの場合は入力禁止状態で表示する
                    if (jsonSettingItem.PropertyValue.Value.Value is null)
                    {
                        // The null value is checked before the type, so a null value gets the null
                        // template whatever its declared type; for example, a TypeInt item holding
                        // null does.
                        return element.FindResource("ItemTemplateNull") as DataTemplate;
                    }

                    // TypeBool and TypeEnum share "ItemTemplateEnum", while TypeNull and any
                    // unlisted type fall back to "ItemTemplateNull". FindResource searches upward
                    // from the container and throws if a key is missing.
                    switch (jsonSettingItem.PropertyValue.Type)
                    {
                        case ChildProperty.PropertyType.TypeString:
                            return element.FindResource("ItemTemplateString") as DataTemplate;
                        case ChildProperty.PropertyType.TypeInt:
                            return element.FindResource("ItemTemplateInt") as DataTemplate;
                        case ChildProperty.PropertyType.TypeBool:
                            return element.FindResource("ItemTemplateEnum") as DataTemplate;
                        case ChildProperty.PropertyType.TypeEnum:
                            return element.FindResource("ItemTemplateEnum") as DataTemplate;
                        case ChildProperty.PropertyType.TypeArray:
                            return element.FindResource("ItemTemplateArray") as DataTemplate;
                        case ChildProperty.PropertyType.TypeNull:
                            return element.FindResource("ItemTemplateNull") as DataTemplate;
                        default:
                            return element.FindResource("ItemTemplateNull") as DataTemplate;
                    }
                }
            }
            // Returning null selects no template, so WPF displays the item without one from this
            // selector.
            return null;
        }
    }
}
