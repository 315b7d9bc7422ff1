/*
 * Defines a templated WPF control that shows a group name, a group count and a hidden-state icon
 * for an Azure profile entry, along with a small menu of commands. Each setting is a dependency
 * property. Its change callback copies the new value onto a named part of the control template,
 * such as a TextBlock's text, a MenuItem's header or command, or an Image's source. Callbacks can
 * fire before the template exists, so OnApplyTemplate looks the parts up by name and then pushes
 * every current property value into them. This lets values reach the visuals whichever happens
 * first. Moving the mouse over the main grid fades the edit menu in, and leaving fades it out and
 * collapses it, using key-frame animations.
 */
namespace Bralenix.Views.UserControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;

	using static Umbrella.Common.Data.Azure.AzureProfileStatus;

	/// <summary>
	/// Pro4 Azureプロファイルカスタムコントロール
	/// </summary>
	public class Pro4AzureProfileCustomControl : Control
	{

		/// <summary>
		/// GroupNameの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
			"GroupName",
			typeof(string), typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				"",
				new PropertyChangedCallback(GroupNameChanged))
		);

		/// <summary>
		/// グループ名
		/// </summary>
		public string GroupName
		{
			// Reads the effective value from the property system, so a local value, a binding or a
			// style setter all appear here; the registered default is an empty string, not null.
			get { return (string)GetValue(GroupNameProperty); }
			// GroupNameChanged runs only when the effective value actually changes, so setting the
			// same name twice does not rewrite the text blocks.
			set { SetValue(GroupNameProperty, value); }
		}

		/// <summary>
		/// GroupNameの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void GroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The callback is static and shared by every instance, so the instance is recovered
			// from d; the as cast yields null for any other type, and the null-conditional checks
			// below then skip all work.
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			// GroupNameTextBlock stays null until OnApplyTemplate finds Part_GroupNameTextBlock,
			// so a GroupName set before that point is written by OnApplyTemplate instead of here.
			if (control?.GroupNameTextBlock is not null)
			{
				// Reads the property again rather than e.NewValue; inside the callback both
				// already hold the same new value.
				control.GroupNameTextBlock.Text = control.GroupName;
				control.GroupNameTextBlock.ToolTip = control.GroupName;
			}

			if (control?.GroupCountTextBlock is not null)
			{
				// The count text block's tooltip follows GroupName rather than GroupCount, the
				// same as OnApplyTemplate sets it, so GroupCountChanged leaves that tooltip alone.
				control.GroupCountTextBlock.ToolTip = control.GroupName;
			}
		}

		/// <summary>
		/// GroupCountの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty GroupCountProperty = DependencyProperty.Register(
			"GroupCount",
			typeof(string),
			typeof(Pro4AzureProfileCustomControl),
				new FrameworkPropertyMetadata(
				"",
				new PropertyChangedCallback(GroupCountChanged))
		);
		/// <summary>
		/// グループ構成数
		/// </summary>
		public string GroupCount
		{
			// Typed as string, so any formatting of the count is done by whoever sets it; the text
			// block shows the value exactly as given.
			get { return (string)GetValue(GroupCountProperty); }
			set { SetValue(GroupCountProperty, value); }
		}

		/// <summary>
		/// GroupCountの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void GroupCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.GroupCountTextBlock is not null)
			{
				// Only Text is updated here; this block's tooltip is driven by GroupName.
				control.GroupCountTextBlock.Text = control.GroupCount;
			}
		}
		/// <summary>
		/// IsHideImageSourceの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty IsHideImageSourceProperty = DependencyProperty.Register(
			"IsHideImageSource",
			typeof(ImageSource),
			typeof(Pro4AzureProfileCustomControl),
				new FrameworkPropertyMetadata(
					null,
					new PropertyChangedCallback(IsHideImageSourceChanged))
		);

		/// <summary>
		/// 非表示状態アイコン画像ソース
		/// </summary>
		public ImageSource IsHideImageSource
		{
			// Defaults to null, which gives the Image no source to draw.
			get { return (ImageSource)GetValue(IsHideImageSourceProperty); }
			set { SetValue(IsHideImageSourceProperty, value); }
		}

		/// <summary>
		/// IsHideImageSourceの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void IsHideImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			// IsHideImage is the Part_IsHideImage element found in OnApplyTemplate; until then the
			// source is applied there rather than here.
			if (control?.IsHideImage is not null)
			{
				control.IsHideImage.Source = control.IsHideImageSource;
			}
		}
		/// <summary>
		/// MenuVisibilityの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty MenuVisibilityProperty = DependencyProperty.Register(
			"MenuVisibility",
			typeof(Visibility),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				Visibility.Collapsed,
				new PropertyChangedCallback(MenuVisibilityChanged))
		);

		/// <summary>
		/// メニュー表示状態
		/// </summary>
		public Visibility MenuVisibility
		{
			// Defaults to Collapsed, so the menu grid stays hidden until a caller sets Visible.
			get { return (Visibility)GetValue(MenuVisibilityProperty); }
			set { SetValue(MenuVisibilityProperty, value); }
		}

		/// <summary>
		/// MenuVisibiityの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void MenuVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.MenuGrid is not null)
			{
				// This sets MenuGrid, which is a separate element from EditMenu; EditMenu's own
				// Visibility is driven by the hover animations instead.
				control.MenuGrid.Visibility = control.MenuVisibility;
			}
		}

		/// <summary>
		/// AzureConnMenuItemTextの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty AzureConnMenuItemTextProperty = DependencyProperty.Register(
			"AzureConnMenuItemText",
			typeof(string), typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				"",
				new PropertyChangedCallback(AzureConnMenuItemTextChanged))
		);

		/// <summary>
		/// AZure接続メニュー項目テキスト
		/// </summary>
		public string AzureConnMenuItemText
		{
			get { return (string)GetValue(AzureConnMenuItemTextProperty); }
			set { SetValue(AzureConnMenuItemTextProperty, value); }
		}

		/// <summary>
		/// AzureConnMenuItemTextの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void AzureConnMenuItemTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			// The null check is on AzureConnMenuItem, the part that is written here.
			if (control?.AzureConnMenuItem is not null)
			{
				// Header is typed object, so the string becomes the item's content; the empty
				// default yields an item with no text.
				control.AzureConnMenuItem.Header = control.AzureConnMenuItemText;
			}
		}


		/// <summary>
		/// AzureConnMenuCommandの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty AzureConnMenuCommandProperty = DependencyProperty.Register(
			"AzureConnMenuCommand",
			typeof(ICommand),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(AzureConnMenuCommandChanged))
		);

		/// <summary>
		/// AZure接続メニュー項目コマンド
		/// </summary>
		public ICommand AzureConnMenuCommand
		{
			// The default is null, which leaves the menu item without a command until one is
			// supplied.
			get { return (ICommand)GetValue(AzureConnMenuCommandProperty); }
			set { SetValue(AzureConnMenuCommandProperty, value); }
		}

		/// <summary>
		/// AzureConnMenuCommandの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void AzureConnMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.AzureConnMenuItem is not null)
			{
				// Once Command is assigned, the MenuItem can query CanExecute to enable or disable
				// itself; the parameter has its own callback, so changing one never resets the
				// other.
				control.AzureConnMenuItem.Command = control.AzureConnMenuCommand;
			}
		}
		/// <summary>
		/// AzureConnMenuCommandParameterの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty AzureConnMenuCommandParameterProperty = DependencyProperty.Register(
			"AzureConnMenuCommandParameter",
			typeof(object),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(AzureConnMenuCommandParameterChanged))
		);

		/// <summary>
		/// AZure接続メニュー項目コマンドパラメータ
		/// </summary>
		public object AzureConnMenuCommandParameter
		{
			// No cast is needed because the property is typed object; any value, including null,
			// is passed through unchanged.
			get { return GetValue(AzureConnMenuCommandParameterProperty); }
			set { SetValue(AzureConnMenuCommandParameterProperty, value); }
		}

		/// <summary>
		/// AzureConnMenuCommandParameterの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void AzureConnMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.AzureConnMenuItem is not null)
			{
				// This is the value MenuItem hands to its command's CanExecute and Execute when
				// the item is used.
				control.AzureConnMenuItem.CommandParameter = control.AzureConnMenuCommandParameter;
			}
		}




		/// <summary>
		/// ExportMenuItemTextの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty ExportMenuItemTextProperty = DependencyProperty.Register(
			"ExportMenuItemText",
			typeof(string), typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				"",
				new PropertyChangedCallback(ExportMenuItemTextChanged))
		);

		/// <summary>
		/// AZureエクスポート項目メニューテキスト
		/// </summary>
		public string ExportMenuItemText
		{
			get { return (string)GetValue(ExportMenuItemTextProperty); }
			set { SetValue(ExportMenuItemTextProperty, value); }
		}

		/// <summary>
		/// ExportMenuItemTextの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void ExportMenuItemTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Same pattern as the other callbacks: a non-control sender or a missing template part
			// turns the call into a no-op.
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			// The null check is on ExportMenuItem, the part that is written here.
			if (control?.ExportMenuItem is not null)
			{
				control.ExportMenuItem.Header = control.ExportMenuItemText;
			}
		}

		/// <summary>
		/// ExportMenuCommandの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty ExportMenuCommandProperty = DependencyProperty.Register(
			"ExportMenuCommand",
			typeof(ICommand),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(ExportMenuCommandChanged))
		);

		/// <summary>
		/// AZureエクスポート項目メニューコマンド
		/// </summary>
		public ICommand ExportMenuCommand
		{
			get { return (ICommand)GetValue(ExportMenuCommandProperty); }
			set { SetValue(ExportMenuCommandProperty, value); }
		}

		/// <summary>
		/// ExportMenuCommandの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void ExportMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.ExportMenuItem is not null)
			{
				// Replacing the command here takes effect immediately on the existing menu item;
				// no template reapply is needed.
				control.ExportMenuItem.Command = control.ExportMenuCommand;
			}
		}
		/// <summary>
		/// ExportMenuCommandParameterの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty ExportMenuCommandParameterProperty = DependencyProperty.Register(
			"ExportMenuCommandParameter",
			typeof(object),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(ExportMenuCommandParameterChanged))
		);

		/// <summary>
		/// AZureエクスポートメニュー項目コマンドパラメータ
		/// </summary>
		public object ExportMenuCommandParameter
		{
			get { return GetValue(ExportMenuCommandParameterProperty); }
			set { SetValue(ExportMenuCommandParameterProperty, value); }
		}

		/// <summary>
		/// ExportMenuCommandParameterの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void ExportMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.ExportMenuItem is not null)
			{
				// The parameter written here is what the export item passes when its command runs.
				control.ExportMenuItem.CommandParameter = control.ExportMenuCommandParameter;
			}
		}


			/// <summary>
			/// TreeViewToolTipの依存プロパティ
			/// </summary>
			public static readonly DependencyProperty TreeViewToolTipProperty = DependencyProperty.Register(
			"TreeViewToolTip",
			typeof(string),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				"",
				new PropertyChangedCallback(TreeViewToolTipChanged))
		);

		/// <summary>
		/// ツリー表示ボタンの表示テキスト
		/// </summary>
		public string TreeViewToolTip
		{
			// The value is applied only as the TreeViewShowMenuItem tooltip; no header is set for
			// that item anywhere in this class.
			get { return (string)GetValue(TreeViewToolTipProperty); }
			set { SetValue(TreeViewToolTipProperty, value); }
		}

		/// <summary>
		/// TreeViewToolTipの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void TreeViewToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.TreeViewShowMenuItem is not null)
			{
				// Before the template is applied, TreeViewShowMenuItem is null and OnApplyTemplate
				// sets the tooltip later.
				control.TreeViewShowMenuItem.ToolTip = control.TreeViewToolTip;
			}
		}


		/// <summary>
		/// TreeViewShowCommandの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty TreeViewShowCommandProperty = DependencyProperty.Register(
			"TreeViewShowCommand",
			typeof(ICommand),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(TreeViewShowCommandChanged))
		);

		/// <summary>
		/// ツリー表示メニューコマンド
		/// </summary>
		public ICommand TreeViewShowCommand
		{
			get { return (ICommand)GetValue(TreeViewShowCommandProperty); }
			set { SetValue(TreeViewShowCommandProperty, value); }
		}

		/// <summary>
		/// TreeViewShowCommandの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void TreeViewShowCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.TreeViewShowMenuItem is not null)
			{
				// Keeps the tree menu item's command in step with the bound property after the
				// template is loaded.
				control.TreeViewShowMenuItem.Command = control.TreeViewShowCommand;
			}
		}
		/// <summary>
		/// TreeViewShowCommandParameterの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty TreeViewShowCommandParameterProperty = DependencyProperty.Register(
			"TreeViewShowCommandParameter",
			typeof(object),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(TreeViewShowCommandParameterChanged))
		);

		/// <summary>
		/// ツリー表示メニューコマンドパラメータ
		/// </summary>
		public object TreeViewShowCommandParameter
		{
			get { return GetValue(TreeViewShowCommandParameterProperty); }
			set { SetValue(TreeViewShowCommandParameterProperty, value); }
		}

		/// <summary>
		/// TreeViewShowCommandParameterの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void TreeViewShowCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.TreeViewShowMenuItem is not null)
			{
				// Parameter for the tree menu item, copied across the same way as the other menu
				// parameters.
				control.TreeViewShowMenuItem.CommandParameter = control.TreeViewShowCommandParameter;
			}
		}
		/// <summary>
		/// EditableMenuItemTextの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty EditableMenuItemTextProperty = DependencyProperty.Register(
			"EditableMenuItemText",
			typeof(string), typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				"",
				new PropertyChangedCallback(EditableMenuItemTextChanged))
		);

		/// <summary>
		/// 編集項目メニューテキスト
		/// </summary>
		public string EditableMenuItemText
		{
			// The property name differs from the part it writes to; both the callback and
			// OnApplyTemplate put this text into EditMenuItem's Header.
			get { return (string)GetValue(EditableMenuItemTextProperty); }
			set { SetValue(EditableMenuItemTextProperty, value); }
		}

		/// <summary>
		/// EditableMenuItemTextの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void EditableMenuItemTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			// The null check is on EditMenuItem, the part that is written here.
			if (control?.EditMenuItem is not null)
			{
				control.EditMenuItem.Header = control.EditableMenuItemText;
			}
		}


		/// <summary>
		/// EditMenuCommandの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty EditMenuCommandProperty = DependencyProperty.Register(
			"EditMenuCommand",
			typeof(ICommand),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(EditMenuCommandChanged))
		);

		/// <summary>
		/// 編集項目メニューコマンド
		/// </summary>
		public ICommand EditMenuCommand
		{
			get { return (ICommand)GetValue(EditMenuCommandProperty); }
			set { SetValue(EditMenuCommandProperty, value); }
		}

		/// <summary>
		/// EditMenuCommandの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void EditMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.EditMenuItem is not null)
			{
				// The edit item's command is updated live once the template part exists.
				control.EditMenuItem.Command = control.EditMenuCommand;
			}
		}
		/// <summary>
		/// EditMenuCommandParameterの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty EditMenuCommandParameterProperty = DependencyProperty.Register(
			"EditMenuCommandParameter",
			typeof(object),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(EditMenuCommandParameterChanged))
		);

		/// <summary>
		/// 編集項目メニューコマンドパラメータ
		/// </summary>
		public object EditMenuCommandParameter
		{
			get { return GetValue(EditMenuCommandParameterProperty); }
			set { SetValue(EditMenuCommandParameterProperty, value); }
		}

		/// <summary>
		/// EditMenuCommandParameterの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void EditMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.EditMenuItem is not null)
			{
				// The edit item's parameter is pushed separately from its command, so the two can
				// be bound to different sources.
				control.EditMenuItem.CommandParameter = control.EditMenuCommandParameter;
			}
		}
		/// <summary>
		/// DeleteMenuCommandの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty DeleteMenuCommandProperty = DependencyProperty.Register(
			"DeleteMenuCommand",
			typeof(ICommand),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(DeleteMenuCommandChanged))
		);

		/// <summary>
		/// 削除項目メニューコマンド
		/// </summary>
		public ICommand DeleteMenuCommand
		{
			// There is no text property for the delete item, so its header comes only from the
			// template; only the command and parameter are pushed from here.
			get { return (ICommand)GetValue(DeleteMenuCommandProperty); }
			set { SetValue(DeleteMenuCommandProperty, value); }
		}

		/// <summary>
		/// DeleteMenuCommandの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void DeleteMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.DeleteMenuItem is not null)
			{
				// Writes the delete command into DeleteMenuItem when that template part has been
				// found.
				control.DeleteMenuItem.Command = control.DeleteMenuCommand;
			}
		}
		/// <summary>
		/// DeleteMenuCommandParameterの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty DeleteMenuCommandParameterProperty = DependencyProperty.Register(
			"DeleteMenuCommandParameter",
			typeof(object),
			typeof(Pro4AzureProfileCustomControl),
			new FrameworkPropertyMetadata(
				null,
				new PropertyChangedCallback(DeleteMenuCommandParameterChanged))
		);

		/// <summary>
		/// 削除項目メニューコマンドパラメータ
		/// </summary>
		public object DeleteMenuCommandParameter
		{
			get { return GetValue(DeleteMenuCommandParameterProperty); }
			set { SetValue(DeleteMenuCommandParameterProperty, value); }
		}

		/// <summary>
		/// DeleteMenuCommandParameterの依存プロパティ変更イベント
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void DeleteMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Pro4AzureProfileCustomControl control = d as Pro4AzureProfileCustomControl;
			if (control?.DeleteMenuItem is not null)
			{
				// Writes the delete parameter, mirroring the other command parameters.
				control.DeleteMenuItem.CommandParameter = control.DeleteMenuCommandParameter;
			}
		}

		/// <summary>
		/// IsAzureProfileEnabledの依存プロパティ
		/// </summary>
		public static readonly DependencyProperty IsAzureProfileEnabledProperty = DependencyProperty.Register(
			"IsAzureProfileEnabled",
			typeof(AzureStatus),
			typeof(Pro4AzureProfileCustomControl),
			new PropertyMetadata(default(AzureStatus))
		);

		/// <summary>
		/// プロファイルの有効/無効
		/// </summary>
		public AzureStatus IsAzureProfileEnabled
		{
			// Registered with plain PropertyMetadata and no change callback, so nothing in this
			// class reacts when it changes; its default is default(AzureStatus).
			get { return (AzureStatus)GetValue(IsAzureProfileEnabledProperty); }
			set { SetValue(IsAzureProfileEnabledProperty, value); }
		}

		/// <summary>
		/// MainGrid
		/// </summary>
		private Grid MainGrid;

		/// <summary>
		/// Azure接続メニュー項目
		/// </summary>
		private MenuItem AzureConnMenuItem;

		/// <summary>
		/// 編集メニュー項目
		/// </summary>
		private MenuItem EditMenuItem;

		/// <summary>
		/// エクスポートメニュー項目
		/// </summary>
		private MenuItem ExportMenuItem;

		/// <summary>
		/// 削除メニュー項目
		/// </summary>
		private MenuItem DeleteMenuItem;

		/// <summary>
		/// グループ名テキストブロック
		/// </summary>
		private TextBlock GroupNameTextBlock;

		/// <summary>
		/// グループ構成数テキストブロック
		/// </summary>
		private TextBlock GroupCountTextBlock;

		/// <summary>
		/// メニューグリッド
		/// </summary>
		private Grid MenuGrid;

		/// <summary>
		/// 編集メニュー
		/// </summary>
		private Menu EditMenu;

		/// <summary>
		/// ツリー表示メニュー項目
		/// </summary>
		private MenuItem TreeViewShowMenuItem;

		/// <summary>
		/// 非表示状態アイコンの画像ソース
		/// </summary>
		private Image IsHideImage;

		/// <summary>
		/// 編集項目メニュークリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ClickEditButton(object sender, RoutedEventArgs e)
		{
			// Calls Execute without a CanExecute check first; when EditMenuCommand is null, the
			// null-conditional skips the call entirely.
			EditMenuCommand?.Execute(EditMenuCommandParameter);
		}

		/// <summary>
		/// 削除項目メニュークリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ClickDeleteButton(object sender, RoutedEventArgs e)
		{
			// Runs the delete command with its parameter, or does nothing when no command is set.
			DeleteMenuCommand?.Execute(DeleteMenuCommandParameter);
		}


		/// <summary>
		/// Azure接続メニュー項目クリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ClickAzureConnButton(object sender, RoutedEventArgs e)
		{
			// Runs the Azure connection command with its parameter, or does nothing when no
			// command is set.
			AzureConnMenuCommand?.Execute(AzureConnMenuCommandParameter);
		}



		/// <summary>
		/// エクスポートメニュー項目クリック
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ClickExportButton(object sender, RoutedEventArgs e)
		{
			// Runs the export command with its parameter, or does nothing when no command is set.
			ExportMenuCommand?.Execute(ExportMenuCommandParameter);
		}


		/// <summary>
		/// デフォルトスタイルキー値に紐づけ
		/// </summary>
		static Pro4AzureProfileCustomControl()
		{
			// Makes WPF look up the default style, and with it the template that holds the named
			// parts, using this type as the key; without this the lookup would use the Control
			// base key and none of the named parts would be found.
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(Pro4AzureProfileCustomControl),
				new FrameworkPropertyMetadata(typeof(Pro4AzureProfileCustomControl))
			);
		}

		/// <summary>
		/// コントロールテンプレートの適用
		/// </summary>
		public override void OnApplyTemplate()
		{
			// Lets the base class finish applying the template before parts are looked up.
			base.OnApplyTemplate();

			// Handlers are detached from the previous template's grid first; a template can be
			// applied more than once, and without this the old grid would keep calling into this
			// control, or a reused grid would receive the handlers twice.
			if (MainGrid is not null)
			{
				MainGrid.MouseEnter -= MainGrid_MouseEnter;
				MainGrid.MouseLeave -= MainGrid_MouseLeave;
			}

			// Parts are found by name in the applied template; a part that is missing or of
			// another type becomes null through the as cast, and every later use checks for null.
			AzureConnMenuItem = GetTemplateChild("AzureConnMenuItem") as MenuItem;
			EditMenuItem = GetTemplateChild("EditMenuItem") as MenuItem;
			ExportMenuItem = GetTemplateChild("ExportMenuItem") as MenuItem;
			DeleteMenuItem = GetTemplateChild("DeleteMenuItem") as MenuItem;
			GroupNameTextBlock = GetTemplateChild("Part_GroupNameTextBlock") as TextBlock;
			GroupCountTextBlock = GetTemplateChild("Part_GroupCountTextBlock") as TextBlock;
			MenuGrid = GetTemplateChild("Part_MenuGrid") as Grid;

			EditMenuItem = GetTemplateChild("EditMenuItem") as MenuItem;

			MainGrid = GetTemplateChild("Part_MainGrid") as Grid;
			// The part is cast to CustomMenu and stored as a Menu; if Part_EditMenu is not a
			// CustomMenu, the field is null and the hover animations do nothing.
			EditMenu = GetTemplateChild("Part_EditMenu") as CustomMenu;
			TreeViewShowMenuItem = GetTemplateChild("TreeViewShowMenuItem") as MenuItem;
			IsHideImage = GetTemplateChild("Part_IsHideImage") as Image;


			// Handlers are attached only after MainGrid holds the new part, so hovering reacts to
			// the current template.
			if (MainGrid is not null)
			{
				MainGrid.MouseEnter += MainGrid_MouseEnter;
				MainGrid.MouseLeave += MainGrid_MouseLeave;
			}

			// Property callbacks that ran before the template was applied found null parts and did
			// nothing, so each current value is copied in here.
			if (GroupNameTextBlock is not null)
			{
				GroupNameTextBlock.Text = GroupName;
				GroupNameTextBlock.ToolTip = GroupName;
			}

			if (GroupCountTextBlock is not null)
			{
				GroupCountTextBlock.Text = GroupCount;
				GroupCountTextBlock.ToolTip = GroupName;
			}

			// Every menu item is initialised inside this block, not only MenuGrid. For example,
			// with no Part_MenuGrid, an EditMenuCommand bound before loading never reaches
			// EditMenuItem unless the command changes later and its callback runs.
			if (MenuGrid is not null)
			{
				MenuGrid.Visibility = MenuVisibility;
				if (EditMenuItem is not null)
				{
					EditMenuItem.Header = this.EditableMenuItemText;
					EditMenuItem.Command = EditMenuCommand;
					EditMenuItem.CommandParameter = EditMenuCommandParameter;
				}

				if (AzureConnMenuItem is not null)
				{
					AzureConnMenuItem.Header = this.AzureConnMenuItemText;
					AzureConnMenuItem.Command = AzureConnMenuCommand;
					AzureConnMenuItem.CommandParameter = AzureConnMenuCommandParameter;
				}

				if (ExportMenuItem is not null)
				{
					ExportMenuItem.Header = ExportMenuItemText;
					ExportMenuItem.Command = ExportMenuCommand;
					ExportMenuItem.CommandParameter = ExportMenuCommandParameter;
				}

				if (DeleteMenuItem is not null)
				{
					// The delete item gets only its command and parameter; its header is left as
					// the template defines it.
					DeleteMenuItem.Command = DeleteMenuCommand;
					DeleteMenuItem.CommandParameter = DeleteMenuCommandParameter;
				}

				if (TreeViewShowMenuItem is not null)
				{
					TreeViewShowMenuItem.Command = TreeViewShowCommand;
					TreeViewShowMenuItem.CommandParameter = TreeViewShowCommandParameter;
					// The tree item is the only menu item given a tooltip; the others get a header
					// instead.
					TreeViewShowMenuItem.ToolTip = TreeViewToolTip;
				}
			}

			if (IsHideImage is not null)
			{
				// Done outside the MenuGrid check, so the icon is set even when the template has
				// no menu grid.
				IsHideImage.Source = IsHideImageSource;
			}
		}




		/// <summary>
		/// MainGridMouseEnterイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainGrid_MouseEnter(object sender, MouseEventArgs e)
		{
			// On enter, the menu becomes Visible at once (key time 0) and its opacity rises to 1
			// over 100 ms, so it is already in layout while it fades in.
			BeginToDisplayMenuAnitmation(
				menuVisibilityTime: TimeSpan.FromMilliseconds(0),
				menuVisibility: Visibility.Visible,
				menuOpacityTime: TimeSpan.FromMilliseconds(100),
				opacity: 1.0
			);
		}

		/// <summary>
		/// MainGridMouseLeaveイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainGrid_MouseLeave(object sender, MouseEventArgs e)
		{
			// On leave, opacity falls to 0 over 100 ms and the Collapsed key frame fires at the
			// same 100 ms mark, so the fade finishes before the menu drops out of layout.
			BeginToDisplayMenuAnitmation(
				menuVisibilityTime: TimeSpan.FromMilliseconds(100),
				menuVisibility: Visibility.Collapsed,
				menuOpacityTime: TimeSpan.FromMilliseconds(100),
				opacity: 0.0
			);
		}

		/// <summary>
		/// メニュー表示アニメーション処理
		/// </summary>
		/// <param name="menuVisibilityTime"></param>
		/// <param name="menuVisibility"></param>
		/// <param name="menuOpacityTime"></param>
		/// <param name="opacity"></param>
		private void BeginToDisplayMenuAnitmation(
			TimeSpan menuVisibilityTime,
			Visibility menuVisibility,
			TimeSpan menuOpacityTime,
			double opacity
		)
		{
			// A discrete key frame switches Visibility at its key time with no interpolation; an
			// object animation is needed because Visibility is an enum, not a number.
			var frame = new DiscreteObjectKeyFrame(menuVisibility, KeyTime.FromTimeSpan(menuVisibilityTime));
			var animation = new ObjectAnimationUsingKeyFrames();
			animation.KeyFrames.Add(frame);
			// BeginAnimation with the default handoff replaces any animation already running on
			// this property, so a quick enter followed by a leave starts from the current state;
			// by default the animation keeps its final value, which overrides EditMenu's own
			// Visibility.
			EditMenu?.BeginAnimation(VisibilityProperty, animation);

			// With no easing function, this key frame interpolates linearly from the current
			// animated opacity; leaving halfway through a fade-in moves from about 0.5 to 0 over
			// the full 100 ms.
			var frame2 = new EasingDoubleKeyFrame(opacity, KeyTime.FromTimeSpan(menuOpacityTime));
			var animation2 = new DoubleAnimationUsingKeyFrames();
			animation2.KeyFrames.Add(frame2);
			EditMenu?.BeginAnimation(OpacityProperty, animation2);
		}

	}
}
