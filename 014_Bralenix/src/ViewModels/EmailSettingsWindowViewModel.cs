/*
 * Holds an email address for a settings dialog. AcceptCommand is enabled when the text is
 * non-blank and passes the optional validator; executing it marks acceptance. GetResult returns
 * (false, null) until then.
 */
using Reactive.Bindings;
using System;
using System.Reactive.Linq;

namespace Bralenix.ViewModels
{
	public class EmailSettingsWindowViewModel : Livet.ViewModel
	{
		#region プロパティ

		private bool IsAccept { get; set; }

		public ReactiveProperty<string> EmailAddress { get; }

		public ReactiveCommand AcceptCommand { get; }

		#endregion

		public EmailSettingsWindowViewModel( string email, Func<string,bool>? isValidDataAction = null )
		{
			EmailAddress = new ReactiveProperty<string>( email );
			AcceptCommand = EmailAddress
				.Select( e =>
				{
					if( string.IsNullOrWhiteSpace( e ) )
					{
						// 空の場合はダメ
						return false;
					}

					// Without a validator, any non-blank text enables the command.
					return isValidDataAction?.Invoke( e ) ?? true;
				} )
				.ToReactiveCommand();
			AcceptCommand
				.Subscribe( _ =>
				{
					IsAccept = true;
				} );
		}

		public ( bool IsAccept, string? Email ) GetResult()
		{
			if( IsAccept is false )
			{
				return ( false, null );
			}

			return ( true, EmailAddress.Value );
		}
	}
}
