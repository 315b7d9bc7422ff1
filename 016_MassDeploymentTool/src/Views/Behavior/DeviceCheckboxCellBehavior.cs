/*
 * Sets a row checkbox's state on preview left-click from whether its bound row is selected:
 * unchecked if selected, checked otherwise. The click is then marked handled so the checkbox's own
 * toggle never runs.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace MassDeploymentTool.Views.Behavior
{
    class DeviceCheckboxCellBehavior : Behavior<CheckBox>
    {
        /// <summary>
        /// 親の行
        /// </summary>
        public DataGridRow Parent
        {
            get
            {
                return (DataGridRow)GetValue(ParentProperty);
            }
            set
            {
                SetValue(ParentProperty, value);
            }
        }
        /// <summary>
        /// Registered so XAML can bind the owning row; it must be set before any click or OnClicked
        /// dereferences null.
        /// </summary>
        public static readonly DependencyProperty ParentProperty = DependencyProperty.Register(
            "Parent",
            typeof(DataGridRow),
            typeof(DeviceCheckboxCellBehavior));

        /// <summary>
        /// ビヘイビアが紐付けられたときに呼び出されます。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonDown += OnClicked;
        }

        /// <summary>
        /// ビヘイビアが取り外されたときに呼び出されます。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseLeftButtonDown -= OnClicked;
        }
        
        /// <summary>
        /// クリックイベントが発生したら行の状態に合わせてチェックボックスの状態を変更する
        /// </summary>
        private void OnClicked(object sender, RoutedEventArgs e)
        {
            //行にフォーカスがあるなら初回クリック時点でチェックだからfalse、そうでないならチェック外されてるからtrue
            if (Parent.IsSelected)
            {
                AssociatedObject.IsChecked = false;
            }
            else
            {
                AssociatedObject.IsChecked = true;
            }

            // Handling the preview suppresses the checkbox's own click, so only the state set
            // above takes effect.
            e.Handled = true;
        }
    }
}
