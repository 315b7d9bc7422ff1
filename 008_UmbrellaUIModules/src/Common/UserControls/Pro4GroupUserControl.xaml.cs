/*
 * Code-behind for a group tile user control. It holds the group's name, count, image, menu
 * visibility and edit-menu text as dependency properties that carry only defaults and storage,
 * since nothing in this code reacts when they change. It also holds an edit command and a delete
 * command, each with its own parameter. The two click handlers run the matching command with its
 * parameter when a menu item is clicked.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace UmbrellaUIModules.Common.UserControls;

/// <summary>
/// Pro4GroupUserControl.xaml の相互作用ロジック
/// </summary>
public partial class Pro4GroupUserControl
{
    /// <summary>
    /// グループ名
    /// </summary>
    public static readonly DependencyProperty GroupNameProperty =
        DependencyProperty.Register(
            "GroupName", 
            typeof(string), 
            typeof(Pro4GroupUserControl), 
            new FrameworkPropertyMetadata(string.Empty));

    /// <summary>
    /// グループ名
    /// </summary>
    public string GroupName
    {
        get { return (string)GetValue(GroupNameProperty); }
        set { SetValue(GroupNameProperty, value); }
    }

    /// <summary>
    /// Group count, kept as a string so the displayed text is passed through without formatting;
    /// defaults to empty.
    /// </summary>
    public static readonly DependencyProperty GroupCountProperty =
        DependencyProperty.Register(
            "GroupCount",
            typeof(string), 
            typeof(Pro4GroupUserControl), 
            new FrameworkPropertyMetadata(string.Empty));


    public string GroupCount
    {
        get { return (string)GetValue(GroupCountProperty); }
        set { SetValue(GroupCountProperty, value); }
    }


    /// <summary>
    /// Group image; defaults to null.
    /// </summary>
    public static readonly DependencyProperty ImageSourceProperty =
        DependencyProperty.Register(
            nameof(ImageSource),
            typeof(ImageSource), 
            typeof(Pro4GroupUserControl), 
            new FrameworkPropertyMetadata(null));


    public ImageSource ImageSource
    {
        get { return (ImageSource)GetValue(ImageSourceProperty); }
        set { SetValue(ImageSourceProperty, value); }
    }


    /// <summary>
    /// Defaults to Collapsed, so the menu starts hidden unless set otherwise.
    /// </summary>
    public static readonly DependencyProperty MenuVisibilityProperty =
        DependencyProperty.Register(
            nameof(MenuVisibility),
            typeof(Visibility), 
            typeof(Pro4GroupUserControl), 
            new FrameworkPropertyMetadata(Visibility.Collapsed));


    public Visibility MenuVisibility
    {
        get { return (Visibility)GetValue(MenuVisibilityProperty); }
        set { SetValue(MenuVisibilityProperty, value); }
    }

    /// <summary>
    /// EditMenutItemテキスト
    /// </summary>
    public static readonly DependencyProperty EditableMenuItemTextProperty =
        DependencyProperty.Register(
            nameof(EditableMenuItemText),
            typeof(string), 
            typeof(Pro4GroupUserControl), 
            new FrameworkPropertyMetadata(string.Empty));

    /// <summary>
    /// EditMenutItemテキスト
    /// </summary>
    public string EditableMenuItemText
    {
        get { return (string)GetValue(EditableMenuItemTextProperty); }
        set { SetValue(EditableMenuItemTextProperty, value); }
    }


    /// <summary>Region DP : EditableMenuItemClickCommandProperty  
    /// Data bind property for Editable Menu items command.   
    /// </summary>
    public static readonly DependencyProperty EditMenuCommandProperty =
        DependencyProperty.Register(
            nameof(EditMenuCommand), 
            typeof(ICommand), 
            typeof(Pro4GroupUserControl),
            new FrameworkPropertyMetadata(null));


    /// <summary>
    /// Data bind property for Editable Menu items command.  
    /// </summary>
    public ICommand EditMenuCommand
    {
        get
        {
            return (ICommand)GetValue(EditMenuCommandProperty);
        }
        set
        {
            SetValue(EditMenuCommandProperty, value);
        }
    }


    /// <summary>Region DP : EditMenuCommandParameterProperty  
    /// Data bind property for Editable Menu items command parameter.   
    /// </summary>
    public static readonly DependencyProperty EditMenuCommandParameterProperty =
        DependencyProperty.Register(
            nameof(EditMenuCommandParameter),
            typeof(object), 
            typeof(Pro4GroupUserControl), 
            new FrameworkPropertyMetadata(null));


    /// <summary>
    /// Data bind property for Editable Menu items command parameter.  
    /// </summary>
    public object EditMenuCommandParameter
    {
        get
        {
            return GetValue(EditMenuCommandParameterProperty);
        }
        set
        {
            SetValue(EditMenuCommandParameterProperty, value);
        }
    }



    /// <summary>Region DP : DeleteMenuCommandProperty  
    /// Data bind property for Delete Menu items command.   
    /// </summary>
    public static readonly DependencyProperty DeleteMenuCommandProperty =
        DependencyProperty.Register(
            nameof(DeleteMenuCommand), 
            typeof(ICommand), 
            typeof(Pro4GroupUserControl),
            new FrameworkPropertyMetadata(null));


    /// <summary>
    /// Data bind property for Delete Menu items command.  
    /// </summary>
    public ICommand DeleteMenuCommand
    {
        get
        {
            return (ICommand)GetValue(DeleteMenuCommandProperty);
        }
        set
        {
            SetValue(DeleteMenuCommandProperty, value);
        }
    }



    /// <summary>Region DP : DeleteMenuCommandParameterProperty  
    /// Data bind property for Delete Menu items command parameter.   
    /// </summary>
    public static readonly DependencyProperty DeleteMenuCommandParameterProperty =
        DependencyProperty.Register(
            nameof(DeleteMenuCommandParameter),
             typeof(object),
            typeof(Pro4GroupUserControl), 
            new FrameworkPropertyMetadata(null));


    /// <summary>
    /// Data bind property for Delete Menu items command parameter.  
    /// </summary>
    public object DeleteMenuCommandParameter
    {
        get
        {
            return GetValue(DeleteMenuCommandParameterProperty);
        }
        set
        {
            SetValue(DeleteMenuCommandParameterProperty,value);
        }
    }

    public Pro4GroupUserControl()
    {
        // Builds the element tree from the associated XAML. It must run before any named element
        // of the control is touched.
        this.InitializeComponent();
    }

    /// <summary>
    /// Reads the command and its parameter at click time, so a command or parameter rebound after
    /// load is used on the next click. The null-conditional call makes a click with no command a
    /// no-op.
    /// </summary>
    private void EditMenuItem_Click(object sender, RoutedEventArgs e)
    {
        EditMenuCommand?.Execute(EditMenuCommandParameter);
    }
    /// <summary>
    /// Same pattern as the edit handler, using the delete command and its own parameter.
    /// </summary>
    private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
    {
        DeleteMenuCommand?.Execute(DeleteMenuCommandParameter);
    }
}
