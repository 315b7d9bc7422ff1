/*
 * Holds the password typed into an input window and whether it is acceptable. There are two
 * backing properties, and Password returns one of them chosen by IsAllowMultiByte; only the ASCII
 * one carries a regular-expression validator. IsInput follows Password and is true when the value
 * is non-empty and valid, or empty while empty input is allowed.
 */
using Reactive.Bindings;
using System;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// 入力されたパスワードの値などを保持するクラス
	/// </summary>
	public class InputPasswordWindowViewModel : IDisposable
	{
		/// <summary>
		/// パスワードの値(IsAllowMultiByteがTrueの場合)
		/// </summary>
		private ReactiveProperty<string> Password4Any { get; } = new ReactiveProperty<string>();

		/// <summary>
		/// パスワードの値(IsAllowMultiByteがFalseの場合)
		/// </summary>
		[RegularExpression(@"^[\x00-\x7F]+$")]
		private ReactiveProperty<string> Password4Ascii { get; } = new ReactiveProperty<string>();

		/// <summary>
		/// 入力されたパスワードが正規表現に正常にマッチしたかどうか
		/// </summary>
		public ReactiveProperty<bool> IsInput { get; }

		private readonly bool IsAllowEmpty;
		private readonly bool IsAllowMultiByte;

		/// <summary>
		/// パスワードの値
		/// </summary>
		public ReactiveProperty<string> Password
		{
			get
			{
				// IsAllowMultiByte is fixed in the constructor, so this returns the same instance
				// for the object's lifetime.
				return this.IsAllowMultiByte ? this.Password4Any : this.Password4Ascii;
			}
		}

		/// <summary>
		/// 入力されたパスワードが表示されているかどうか
		/// </summary>
		public ReactiveProperty<bool> IsPasswordVisible { get; }

		/// <summary>
		/// パスワード入力ウィンドウのViewModelのコンストラクタ
		/// </summary>
		/// <param name="password">デフォルトのパスワードの値</param>
		/// <param name="isPasswordVisible">パスワードが表示されるか</param>
		/// <param name="isAllowEmpty">入力値が空文字だったときで、✓ボタンを押したときに実行を続けるかどうか</param>
		/// <param name="isAllowMultiByte">パスワードに全角文字が許されるかどうか</param>
		public InputPasswordWindowViewModel(string password, bool isPasswordVisible, bool isAllowEmpty, bool isAllowMultiByte)
		{
			// Both flags must be assigned before Password is used, because the getter reads
			// IsAllowMultiByte to choose the backing property.
			this.IsAllowEmpty = isAllowEmpty;
			this.IsAllowMultiByte = isAllowMultiByte;

			this.Password.Value = password ?? string.Empty;

			this.IsPasswordVisible = new ReactiveProperty<bool>(isPasswordVisible);

			// Attaches the RegularExpression attribute on Password4Ascii as its validator.
			// Password4Any has no validator, so in multi-byte mode any non-empty value counts as
			// valid.
			this.Password4Ascii.SetValidateAttribute(() => this.Password4Ascii);
			// A null or empty value gives IsAllowEmpty; any other value gives the negation of
			// Password.HasErrors. In ASCII mode, a character outside 0x00–0x7F fails the pattern
			// and so turns IsInput false.
			this.IsInput = this.Password.Select(s => string.IsNullOrEmpty(s) ? this.IsAllowEmpty : !this.Password.HasErrors).ToReactiveProperty();
		}

		#region IDisposable Support
		private bool disposedValue = false; // 重複する呼び出しを検出するには

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// IsInput is derived from Password and is disposed here together with both
					// backing properties.
					this.Password4Ascii.Dispose();
					this.Password4Any.Dispose();
					this.IsInput.Dispose();
					this.IsPasswordVisible.Dispose();
				}

				this.disposedValue = true;
			}
		}

		// このコードは、破棄可能なパターンを正しく実装できるように追加されました。
		public void Dispose()
		{
			// このコードを変更しないでください。上の Dispose(bool disposing) にクリーンアップ コードを記述します。
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
