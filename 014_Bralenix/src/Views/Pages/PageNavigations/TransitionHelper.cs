/*
 * Plays a page's exit storyboard and moves forward or back only after the animation completes, so
 * the page change follows the animation. If the page's style has no storyboard for the given type,
 * nothing happens, not even the navigation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Bralenix.Views.Pages.PageNavigations
{
    /// <summary>
    /// ページ遷移用の拡張メソッドクラス
    /// </summary>
    internal static class TransitionHelper
    {
        /// <summary>
        /// 次のページにアニメーション遷移
        /// </summary>
        public static void BeginTransitAnimationNextPage(this Page page, PageStyleAnimationHelper.TransitionType type, Page nextPage, IPageNavigationService navigation)
        {
            var animation = PageStyleAnimationHelper.GetAnimation(page, type);
            // With no storyboard the method returns before navigating, so the page stays where it
            // is.
            if (animation == null) return;

            animation.Completed += (s, e) => {
                navigation.NavigateTo(nextPage);
            };
            animation.Begin(page);
        }

        /// <summary>
        /// もとのページに戻る
        /// </summary>
        public static void BeginTransitAnimationGoBack(this Page page, PageStyleAnimationHelper.TransitionType type,
            IPageNavigationService navigation)
        {
            var animation = PageStyleAnimationHelper.GetAnimation(page, type);
            if (animation == null) return;
            animation.Completed += (s, e) => {
                navigation.GoBack();
            };
            animation.Begin(page);
        }
    }
}
