/*
 * Keeps the selected item of a ListBox in view: after each selection change it queues a layout
 * pass and a ScrollIntoView call on the dispatcher, so a selection set from code or a binding also
 * scrolls the list.
 */
using System;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Bralenix.Views.Behavior
{
    public class AutoScrollBehavior : Behavior<ListBox>
    {
        /// <summary>初期化時のハンドラを設定</summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        /// <summary>
        /// When the selection is cleared (SelectedItem is null) nothing is queued, and the scroll
        /// position stays where it was.
        /// </summary>
        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListBox listBox)
            {
                //選択項目があるか
                if (listBox.SelectedItem != null)
                {
                    //選択項目にスクロールする
                    listBox.Dispatcher.BeginInvoke( //非UI処理を設定
                        new Action(() =>
                        {
                            // UpdateLayout runs first so the item's container and size are current
                            // before ScrollIntoView works out how far to scroll; SelectedItem is
                            // read again here, when the queued action runs.
                            listBox.UpdateLayout(); //レイアウトの再描画
                            listBox.ScrollIntoView(listBox.SelectedItem); //選択項目へスクロール
                        }));
                }
            }
        }

        /// <summary>破棄時のハンドラを設定</summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
        }
    }
}
