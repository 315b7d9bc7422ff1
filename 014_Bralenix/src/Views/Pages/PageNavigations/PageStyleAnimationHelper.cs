/*
 * Finds a transition storyboard inside the control template that the page's style sets, keyed by
 * the name of a TransitionType value, and starts a copy of it on the page. A page whose style has
 * no such template or resource gets no animation.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Bralenix.Views.Pages.PageNavigations
{
    /// <summary>
    /// ページ再生用のヘルパ
    /// </summary>
    internal static class PageStyleAnimationHelper
    {
        public enum TransitionType
        {
            OnLoadAnimationFromRight,       // Page遷移時（左から右に表示）
            OnLoadAnimationFromLeft,        // Page遷移時（右から左に表示）
            OnLoadAnimationFromBottom,      // Page遷移時（上から下に表示）
            OnTransitionAnimationToRight,   // Page遷移時（左から右に非表示）
            OnTransitionAnimationToLeft,    // Page遷移時（右から左に非表示）
            OnTransitionAnimationToBottom   // Page遷移時（上から下に非表示）
        }

        /// <summary>
        /// アニメーションの取得
        /// </summary>
        public static Storyboard GetAnimation(this Page page, TransitionType type)
        {
            // Scans the style's setters for one that targets the Template property, then takes the
            // first template whose resources hold a Storyboard under the enum name, such as
            // "OnLoadAnimationFromRight".
            var animation = page.Style.Setters.Cast<SetterBase>()
                .Select(s => s as Setter)
                .Where(s => s != null && s.Property.Name == "Template")
                .Select(s => s.Value as ControlTemplate)
                .Where(t => t != null && t.Resources.Contains(type.ToString()))
                .Select(t => t.Resources[type.ToString()] as Storyboard)
                .FirstOrDefault(storyboard => storyboard != null);

            // Cloning gives each caller its own modifiable storyboard, so Completed handlers can
            // be attached without touching the shared template resource.
            return animation?.Clone();
        }

        /// <summary>
        /// アニメーションの開始
        /// </summary>
        public static void BeginTransitAnimation(this Page page, TransitionType type)
        {
            var animation = page.GetAnimation(type);
            animation?.Begin(page);
        }
    }
}
