/*
 * Animates a TabControl's selection. A Border named SelectedItemBorder in the template slides to
 * the selected tab and takes its width, and a Grid named gd fades in from 40% opacity. The bar is
 * positioned once on Loaded and again on each selection change. _selectedItem remembers the last
 * tab the bar moved to, so repeated or bubbled SelectionChanged events are ignored. The animations
 * depend on those element names and on the bar's RenderTransform layout in the template.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System.Windows.Media.Animation;
using UmbrellaUIModules.Common.Helper;

namespace UmbrellaUIModules.Common.Behavior
{
    /// <summary>
    /// TabControlの選択されたアイテムを伸長する画面の挙動
    /// </summary>
    internal class GlobalMenuTabControlBehavior : Behavior<TabControl>
    {
        /// <summary>
        /// Set only by MoveSelectedItemBar(TabItem), both on load and on selection change.
        /// </summary>
        private TabItem _selectedItem;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= this.AssociatedObject_SelectionChanged;
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 呼び出しが重複する場合があるため
            if (sender is TabControl tabControl && tabControl != null)
            {
                // SelectionChanged is a routed event, so selection changes in lists inside a tab
                // bubble up here with this TabControl as sender. Its SelectedItem is then
                // unchanged, and the event is dropped.
                if (_selectedItem == tabControl.SelectedItem)
                {
                    return;
                }
            }

            MoveSelectedItemBar(sender, e);
            DisplayDissolveTab(sender, e);

            // Marking the event handled stops ancestors from reacting to this tab switch.
            e.Handled = true;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // ローディング時に初期位置までスライドさせる
            if (AssociatedObject.SelectedItem is TabItem tabItem && tabItem != null)
            {
                // Without this call, the bar stays where the template puts it until the first
                // selection change.
                MoveSelectedItemBar(tabItem);
            }
        }

        #region アイテムスライド挙動

        /// <summary>
        /// 選択項目を移動させる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveSelectedItemBar(object sender, SelectionChangedEventArgs e)
        {
            // 選択項目を取得
            TabItem selectedItem = e.AddedItems.OfType<TabItem>().FirstOrDefault();

            // Tab項目が存在する場合
            if (selectedItem != null)
            {
                // AddedItems holds the newly selected item. Only a TabItem moves the bar, so data
                // items supplied through ItemsSource leave it where it is.
                MoveSelectedItemBar(selectedItem);
            }
        }

        /// <summary>
        /// 選択項目を移動させる
        /// </summary>
        /// <param name="selectedItem"></param>
        private void MoveSelectedItemBar(TabItem selectedItem)
        {
            // Recorded before the search, so the duplicate check still works when no Border named
            // SelectedItemBorder is found.
            _selectedItem = selectedItem;

            // 描画の元となるビジュアルの子要素を取得
            foreach (Border child in AssociatedObject.FindVisualChildren<Border>())
            {
                // スライドさせるアイテムのBorderを取得
                if (child.Name != "SelectedItemBorder") continue;

                // 選択項目の位置を取得
                Vector vector = VisualTreeHelper.GetOffset(selectedItem);

                // 移動アニメーション
                var storyboard = new Storyboard();
                // The bar's target X is the tab's offset from its visual parent, reached in 0.2 s
                // with cubic ease-out. For example, a tab at X 120 that is 80 wide makes the bar
                // slide to 120 and widen to 80.
                var translateAnimSequence = new EasingDoubleKeyFrame(vector.X, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2)), new CubicEase() { EasingMode = EasingMode.EaseOut });
                var translateAnim = new DoubleAnimationUsingKeyFrames();
                // The path below needs the Border's RenderTransform to be a TransformGroup whose
                // fourth child (index 3) is a TranslateTransform.
                Storyboard.SetTarget(translateAnim, child);

                // 移動の起点を指定
                Storyboard.SetTargetProperty(translateAnim, new PropertyPath(
              "(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

                translateAnim.KeyFrames.Add(translateAnimSequence);
                storyboard.Children.Add(translateAnim);

                // 幅を指定
                var widthAnimSequence = new EasingDoubleKeyFrame(selectedItem.ActualWidth, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2)), new CubicEase() { EasingMode = EasingMode.EaseOut });
                // Despite its name, heightAnim animates the Border's Width to the tab's
                // ActualWidth.
                var heightAnim = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTarget(heightAnim, child);
                Storyboard.SetTargetProperty(heightAnim, new PropertyPath(Border.WidthProperty));

                heightAnim.KeyFrames.Add(widthAnimSequence);
                storyboard.Children.Add(heightAnim);

                // Each call starts a new storyboard on the same properties, which replaces the
                // running one. During fast switching the bar therefore continues from its current
                // animated position.
                storyboard.Begin();
            }
        }

        private Storyboard SelecteItemBarAnimation { get; set; }

        #endregion

        #region 画面表示トランジション
        /// <summary>
        /// Shared by Trasition and DisplayDissolveTab; -1 is the index a TabControl reports when
        /// nothing is selected.
        /// </summary>
        int prev = -1;
        int curr = -1;

        /// <summary>
        /// 項目毎にAnimationの再生方向を調整する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Trasition(object sender, SelectionChangedEventArgs e)
        {
            curr = ((TabControl)sender).SelectedIndex;
            if (prev == curr) return;

            // 描画の元となるビジュアルの子要素を取得
            foreach (Grid grid in this.AssociatedObject.FindVisualChildren<Grid>())
            {
                if (grid.Name != "gd") continue;

                var fireAnimationDirection = (prev > curr ? -20 : 20);

                DoubleAnimation TransformAnimation = new DoubleAnimation
                {
                    From = fireAnimationDirection,
                    To = 0,
                    Duration = TimeSpan.FromSeconds(0.2),
                    EasingFunction = new PowerEase { EasingMode = EasingMode.EaseOut }
                };
                TranslateTransform trans = new TranslateTransform();
                trans.BeginAnimation(TranslateTransform.XProperty, TransformAnimation);
                grid.RenderTransform = trans;

                DoubleAnimation OpacityAnimation = new DoubleAnimation()
                {
                    From = 0.4,
                    To = 1.0,
                    Duration = TimeSpan.FromSeconds(0.2)
                };
                grid.BeginAnimation(Grid.OpacityProperty, OpacityAnimation);

                prev = curr;
            }
        }
        #endregion

        #region オブジェクトの不透明度アニメーション挙動
        /// <summary>
        /// アイテムの表示切替アニメーション
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DisplayDissolveTab(object sender, SelectionChangedEventArgs e)
        {
            // curr is refreshed on every call, while prev is not changed here.
            curr = ((TabControl)sender).SelectedIndex;
            if (prev == curr) return;

            // 描画の元となるビジュアルの子要素を取得
            var grid = AssociatedObject.FindVisualChildren<Grid>().FirstOrDefault(r => r.Name == "gd");
            // Only the first Grid named gd is faded; when none exists, nothing is animated.
            if (grid == null) return;

            var OpacityAnimation = new DoubleAnimation()
            {
                From = 0.4,
                To = 1.0,
                Duration = TimeSpan.FromSeconds(0.2)
            };

            // Opacity runs from 0.4 to 1.0 over 0.2 s, the same duration as the bar's slide, so
            // the fade and the slide end together.
            grid.BeginAnimation(Grid.OpacityProperty, OpacityAnimation);
        }

        #endregion

    }
}
