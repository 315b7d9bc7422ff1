using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Bralenix.Properties;
using System.Windows;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    public class SplashDialogViewModel : ViewModel
    {
        public ReactiveProperty<string> ProductVersion { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Copyright { get; } = new ReactiveProperty<string>();

        private IObservable<bool> CloseObservable { get; }
        // ViewModel に対して Dispose() が読み出されたタイミングで、自動で Close() メソッドを呼ぶ仕組みの一部
        public IDisposable CloseSubject { get; set; }

        public SplashDialogViewModel(Subject<bool> closeSubject, Action closeAction)
        {
            // Forms "<product name> Version <version>" from two registry-based lookups.
            this.ProductVersion.Value = AppInfo.GetProductName(AppInfo.Pro4RegistryPath) + " Version " + AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath);
            this.Copyright.Value = AppInfo.GetCopyRight(AppInfo.Pro4RegistryPath);
            CloseObservable = closeSubject;
            // ViewModel が Dispose されたときの挙動を設定している
            CloseSubject = CloseObservable?.Subscribe(x =>
            {
                // The emitted value is ignored, so true and false both close.
                closeAction();
            });
        }

        public void DisposeIObservable()
        {
            CloseSubject?.Dispose(); // ViewModel が Dispose されたときの挙動を実装している部分の解除
            Dispose(); // ViewModel の dispose を呼ぶ
        }
    }
}
