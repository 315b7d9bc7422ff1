/*
 * Makes a control a drop target for two kinds of drag. Device lists are handed to a command
 * together with a static group, and group items are reordered within the bound static or smart
 * group collection. DragOver decides whether a drop is allowed and, for group reordering, shows a
 * top or bottom insertion border found by name inside the control. DragLeave and a finished group
 * drop hide both borders. Device data arrives under the Serializable format, while groups are
 * looked up by their view-model type.
 */
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;
using Microsoft.Xaml.Behaviors;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Bralenix.Views.Behavior
{
    public class DropItemToGroupBehavior : Behavior<Control>
    {
        public static readonly DependencyProperty StaticGroupListProperty =
            DependencyProperty.Register(nameof(StaticGroupList), typeof(ReactiveProperty<ObservableCollection<StaticGroupVm>>), typeof(DropItemToGroupBehavior));
        public static readonly DependencyProperty SmartGroupListProperty =
            DependencyProperty.Register(nameof(SmartGroupList), typeof(ReactiveProperty<ObservableCollection<SmartGroupVm>>), typeof(DropItemToGroupBehavior));
        
        public static readonly DependencyProperty DestinationGroupProperty =
            DependencyProperty.Register(nameof(DestinationGroup), typeof(object), typeof(DropItemToGroupBehavior));
        /// <summary>
        /// The index of SourceGroup, compared with the index of the group under the pointer, picks
        /// which insertion border appears.
        /// </summary>
        public static readonly DependencyProperty SourceGroupProperty =
            DependencyProperty.Register(nameof(SourceGroup), typeof(GroupVm), typeof(DropItemToGroupBehavior));
        public static readonly DependencyProperty AddDeviceToGroupCommandProperty =
            DependencyProperty.Register(nameof(AddDeviceToGroupCommand), typeof(ICommand), typeof(DropItemToGroupBehavior));

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Drop += AssociatedObject_Drop;
            AssociatedObject.DragLeave += AssociatedObjectOnDragLeave;
            AssociatedObject.DragOver += AssociatedObjectOnDragOver;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Drop -= AssociatedObject_Drop;
            AssociatedObject.DragLeave -= AssociatedObjectOnDragLeave;
            AssociatedObject.DragOver -= AssociatedObjectOnDragOver;
        }

        /// <summary>
        /// When a drop is acceptable the method returns without touching e.Effects, and every other
        /// path falls through to the end, which sets the effect to None.
        /// </summary>
        private void AssociatedObjectOnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(SmartGroupVm)))
            {
                if (AssociatedObject.DataContext is SmartGroupVm target
                    && e.Data.GetData(typeof(SmartGroupVm)) is SmartGroupVm)
                {
                    // Example: a source at index 1 and a target at index 3 give 3 > 1, which is
                    // true, so the bottom border shows, and dragging upward shows the top one
                    // instead.
                    ShowInsertPoint(SmartGroupList.Value.IndexOf(target) > SmartGroupList.Value.IndexOf(SourceGroup as SmartGroupVm));
                    return;
                }
            }
            else if (e.Data.GetDataPresent(typeof(StaticGroupVm)))
            {
                if (AssociatedObject.DataContext is StaticGroupVm target
                    && e.Data.GetData(typeof(StaticGroupVm)) is not null)
                {
                    // With no SourceGroup the drop stays allowed, but no border appears.
                    if (SourceGroup is not null && target is not null)
                        ShowInsertPoint(StaticGroupList.Value.IndexOf(target) > StaticGroupList.Value.IndexOf(SourceGroup as StaticGroupVm));
                    return;
                }
            }
            else if (e.Data.GetDataPresent(DataFormats.Serializable) &&
                     AssociatedObject.DataContext is StaticGroupVm)
            {
                // A single configured device is accepted, and an unconfigured one falls through
                // and is refused.
                if (e.Data.GetData(DataFormats.Serializable) is DeviceDataVm sourceDevice
                    && !sourceDevice.IsUnConfigured.Value)
                {
                    return;
                }

                if (e.Data.GetData(DataFormats.Serializable) is IEnumerable<DeviceDataVm> sourceDevices)
                {
                    // A collection is accepted only when none of its devices is unconfigured, and
                    // All returns true on an empty collection, so an empty list is accepted too.
                    if (sourceDevices.All(x => !x.IsUnConfigured.Value))
                        return;
                }
            }

            // Marking the event handled stops routed handlers further along from running for it
            // unless they registered for handled events.
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        public ReactiveProperty<ObservableCollection<StaticGroupVm>> StaticGroupList {
            get { return (ReactiveProperty<ObservableCollection<StaticGroupVm>>)GetValue(StaticGroupListProperty); }
            set { SetValue(StaticGroupListProperty, value); }
        }

        public ReactiveProperty<ObservableCollection<SmartGroupVm>> SmartGroupList
        {
            get { return (ReactiveProperty<ObservableCollection<SmartGroupVm>>)GetValue(SmartGroupListProperty); }
            set { SetValue(SmartGroupListProperty, value); }
        }

        public GroupVm DestinationGroup
        {
            get { return (GroupVm)GetValue(DestinationGroupProperty); }
            set { SetValue(DestinationGroupProperty, value); }
        }

        public GroupVm SourceGroup
        {
            get { return (GroupVm)GetValue(SourceGroupProperty); }
            set { SetValue(SourceGroupProperty, value); }
        }

        public ICommand AddDeviceToGroupCommand
        {
            get { return (ICommand)GetValue(AddDeviceToGroupCommandProperty); }
            set { SetValue(AddDeviceToGroupCommandProperty, value); }
        }

        private void AssociatedObjectOnDragLeave(object sender, DragEventArgs e)
        {
            HideInsertPoint();
        }

        /// <summary>
        /// Device drops go to the bound DestinationGroup when there is one, and otherwise a
        /// collection drop goes to the sub-group tree item under the pointer. Group drops reorder
        /// the matching collection. The early returns for a missing SourceGroup or a non-sub-group
        /// target leave the event unhandled.
        /// </summary>
        private void AssociatedObject_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Serializable))
            {
                if (e.Data.GetData(DataFormats.Serializable) is DeviceDataVm dataVm)
                {
                    // A single device dropped while no DestinationGroup is set has no effect.
                    if (DestinationGroup is not null)
                        UpdateGroup(new List<DeviceDataVm> { dataVm });
                }
                else if (e.Data.GetData(DataFormats.Serializable) is IEnumerable<DeviceDataVm> dataVms)
                {
                    if (DestinationGroup is not null)
                        UpdateGroup(dataVms.ToList());
                    else
                    {
                        if (sender is ItemsControl itemsControl)
                        {
                            // The drop point is taken relative to the control that raised the
                            // event, which is the coordinate space InputHitTest uses inside
                            // GetElementFromPoint.
                            var p = e.GetPosition(itemsControl);
                            var selectedTreeViewItem
                                = GetElementFromPoint<TreeViewItem>(itemsControl, p);

                            if (selectedTreeViewItem is not null)
                            {
                                if (selectedTreeViewItem.DataContext is not StaticGroupSubVm target)
                                    return;

                                // The StaticGroupSubVm is passed where a StaticGroupBaseVm is
                                // expected, so the command receives the sub-group as its target.
                                UpdateSubGroup(target, dataVms.ToList());
                            }
                        }
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(StaticGroupVm)))
            {
                if (e.Data.GetData(typeof(StaticGroupVm)) is StaticGroupVm dataVm)
                {
                    if (SourceGroup is null)
                        return;

                    // DestinationGroup is cast to this group's own type, so a destination of the
                    // other kind becomes null and SortGroup leaves the list unchanged.
                    SortGroup(StaticGroupList, dataVm, DestinationGroup as StaticGroupVm);
                    // The border shown during DragOver is cleared once the order has changed.
                    HideInsertPoint();
                }
            }
            else if (e.Data.GetDataPresent(typeof(SmartGroupVm)))
            {
                if (e.Data.GetData(typeof(SmartGroupVm)) is SmartGroupVm dataVm)
                {
                    if (SourceGroup is null)
                        return;

                    SortGroup(SmartGroupList, dataVm, DestinationGroup as SmartGroupVm);
                    HideInsertPoint();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Hit-tests the point and then walks up the visual tree from the hit element looking for a
        /// T, giving up on reaching the items control or after a bounded number of steps.
        /// </summary>
        private T GetElementFromPoint<T>(ItemsControl itemsControl, Point point)
            where T : class
        {
            // Get the element at the selected point
            UIElement element = itemsControl.InputHitTest(point) as UIElement;

            // Continue Looking up the visual tree until we find an element of the given type
            int count = 0;

            while (element is not null)
            {
                // Stop when we find the items Control - No item found
                if (element == itemsControl)
                {
                    // Reaching the items control means the hit lay outside any T inside it.
                    return null;
                }

                // Get the item if we found it
                if (element is T t)
                {
                    return t;
                }

                // Stop searching if we search more than 7 parent elements
                if (count > 7)
                    break;

                // Keep going up the tree
                element = VisualTreeHelper.GetParent(element) as UIElement;
                // With count starting at 0, the break fires after the element at count 8 has been
                // tested, so at most the hit element and eight ancestors are examined.
                count += 1;
            }

            // Nothing found.
            return null;
        }

        /// <summary>
        /// Moves sourceGroup into destinationGroup's slot. Example: in [A, B, C, D], dragging D
        /// onto B calls Move(3, 1) and gives [A, D, B, C], while dragging A onto C calls Move(0, 2)
        /// and gives [B, C, A, D]. If either group is missing from the list, the list is left
        /// unchanged.
        /// </summary>
        public void SortGroup<T>(ReactiveProperty<ObservableCollection<T>> groupList, T sourceGroup, T destinationGroup)
        {
            // Ignore Self
            if (sourceGroup.Equals(destinationGroup) || destinationGroup is null)
                return;

            // Get the Destination (target) position in the list.
            int index1 = groupList.Value.IndexOf(destinationGroup);

            // Get the Source (new) position in the list.
            int index2 = groupList.Value.IndexOf(sourceGroup);

            if (index1 != -1 && index2 != -1)
            {
                // Move the Source into the Destination position
                groupList.Value.Move(index2, index1);
                // ForceNotify raises a change on the ReactiveProperty itself, so bindings to the
                // property reread the collection even though its reference is unchanged.
                groupList.ForceNotify();
            }
        }

        /// <summary>
        /// The command parameter is a tuple of the target group and the device list, and a
        /// DestinationGroup that is not a StaticGroupBaseVm is sent as null.
        /// </summary>
        private void UpdateGroup(List<DeviceDataVm> devices)
        {
            AddDeviceToGroupCommand?.Execute((DestinationGroup as StaticGroupBaseVm, devices));
        }
        
        private void UpdateSubGroup(StaticGroupBaseVm vm, List<DeviceDataVm> devices)
        {
            AddDeviceToGroupCommand?.Execute((vm, devices));
        }

        #region function for Group drop

        private void ShowInsertPoint(bool isTopToBottom)
        {
            SetInsertPointVisibility(Visibility.Visible, isTopToBottom);
        }

        /// <summary>
        /// Both borders are collapsed because this method does not know which one DragOver showed.
        /// </summary>
        private void HideInsertPoint()
        {
            SetInsertPointVisibility(Visibility.Collapsed, true);
            SetInsertPointVisibility(Visibility.Collapsed, false);
        }

        private void SetInsertPointVisibility(Visibility visibility, bool isTopToBottom)
        {
            // isTopToBottom is true when the dragged group moves down the list, so the marker goes
            // below the target.
            var insertPointName = isTopToBottom ? "BottomInsertPoint" : "TopInsertPoint";
            Border border = GetInsertBorder(insertPointName);

            if (border is not null)
                border.Visibility = visibility;
        }

        /// <summary>
        /// Looks the border up by name in the logical tree first, then falls back to scanning all
        /// visual descendants, which also reaches elements created from a template; it returns null
        /// when neither search finds the border.
        /// </summary>
        private Border GetInsertBorder(string borderName)
        {
            if (LogicalTreeHelper.FindLogicalNode(AssociatedObject, borderName) is Border border)
                return border;

            return EnumerateChildrenObjects(AssociatedObject)
                .OfType<Border>().FirstOrDefault(b => b.Name == borderName);
            
        }

        /// <summary>
        /// Builds a depth-first list, each parent before its children, of every visual descendant,
        /// and the whole subtree is built even when the wanted border comes early.
        /// </summary>
        private IEnumerable<DependencyObject> EnumerateChildrenObjects(DependencyObject control)
        {
            List<DependencyObject> list = new();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(control); i++)
            {
                DependencyObject control1 = VisualTreeHelper.GetChild(control, i);

                if (control1 is not null)
                {
                    list.Add(control1);
                    list.AddRange(EnumerateChildrenObjects(control1));
                }
            }

            return list;
        }

        #endregion
    }
}
