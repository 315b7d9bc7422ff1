/*
 * Forwards a double-click on a DataGridRow to the MouseDoubleClickEvent command. The row's
 * DataContext, which is the data item shown in that row, is passed as the command parameter.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UmbrellaUIModules.Common.Behavior;
public class DataGridRowBehavior : Behavior<DataGridRow>
{
    public static readonly DependencyProperty MouseDoubleClickEventProperty
        = DependencyProperty.Register(nameof(MouseDoubleClickEvent), typeof(ICommand), typeof(DataGridRowBehavior));

    public ICommand MouseDoubleClickEvent
    {
        get => (ICommand)GetValue(MouseDoubleClickEventProperty);
        set => SetValue(MouseDoubleClickEventProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        // Subscribing here and unsubscribing in OnDetaching ties the handler to the behavior's
        // lifetime on the row.
        AssociatedObject.MouseDoubleClick += DataGridRow_MouseDoubleClick;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.MouseDoubleClick -= DataGridRow_MouseDoubleClick;
    }

    private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is DataGridRow row)
        {
            // The row's DataContext lets the command act on the clicked item without any knowledge
            // of the grid.
            this.MouseDoubleClickEvent.Execute(row.DataContext);
        }
    }
}
