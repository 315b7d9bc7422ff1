/*
 * Backs one clickable action button. Each instance holds its display text, an image path, a
 * visibility and enabled state, and one command that is wired once in whichever constructor is
 * used. The first constructor passes its task type back to the callback on each execution. The
 * second forwards execution straight to a parameterless action and records a tab-specific button
 * type instead of a task type.
 */
using Bralenix.Services;
using Reactive.Bindings;
using System;
using System.Windows;
using Livet;

namespace Bralenix.ViewModels
{
    public class ActionButtonViewModel : ViewModel
    {
        public ActionButtonViewModel(Action<CreateTaskType> action, CreateTaskType taskType, string message, Visibility visibility = Visibility.Visible, ActionType actiontype = ActionType.Action, string imagePath = "")
        {
            this.CreateTaskType = taskType;
            this.Message = message;
            IsVisible.Value = visibility;
            this.ActionType = actiontype;
            ImagePath = imagePath;

            Command.Subscribe(_ =>
            {
                // A null callback is tolerated, so the button can fire with no effect.
                action?.Invoke(taskType);
            });
        }

        public ActionButtonViewModel(Action action, ActionTypeTaskTab actionButtonType, string message, Visibility isVisible, string Source)
        {
            this.Message = message;
            IsVisible.Value = isVisible;
            ActionButtonType = actionButtonType;
            ImagePath = Source;

            Command.Subscribe(action);
        }

        public ReactiveCommand Command { get; } = new ReactiveCommand();
        public string Message { get; }
        /// <summary>
        /// SubMessage starts empty and is the only text that can still be set after construction.
        /// </summary>
        public string SubMessage { get; set; } = string.Empty;

        public string ImagePath { get; }
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(System.Windows.Visibility.Visible);
        public ReactiveProperty<bool> Enable { get; } = new ReactiveProperty<bool>(true);

        public ActionType ActionType { get; }

        public CreateTaskType CreateTaskType { get; }
        public ActionTypeTaskTab ActionButtonType { get; }
    }
}
