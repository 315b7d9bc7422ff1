/*
 * Wraps one profile as a list item with a display name, an id and a tri-state selection flag. The
 * constructor that takes a task type wires CheckCommand to recompute that flag from a device list.
 * The other constructor sets IsEnable instead and leaves CheckCommand without a subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    public class ProfileItemViewModel : ViewModel
    {
        public ReactiveProperty<bool?> IsSelect { get; }
        public ReactiveProperty<string> Name { get; }
        public ReactiveCommand<List<DeviceDataVm>> CheckCommand { get; } = new ReactiveCommand<List<DeviceDataVm>>();
        public string Id { get; }
        public ReactiveProperty<bool> IsEnable { get; }
        /// <summary>
        /// IsEnable stays null when this constructor is used.
        /// </summary>
        public ProfileItemViewModel(string profileName, string id, CreateTaskType type, bool? isSelected)
        {
            IsSelect = new ReactiveProperty<bool?>(isSelected);
            Id = id;
            Name = new ReactiveProperty<string>(profileName);
            CheckCommand.Subscribe(deviceList =>
            {
                // Counts the devices that hold this profile id in the list chosen by the task
                // type. For 3 devices with 1 match the count is 1, so IsSelect becomes null; a
                // count of 0 or 3 gives false.
                var checkStatus = deviceList.Count(n => IsSelected(n, type, id));
                IsSelect.Value = checkStatus > 0 && checkStatus < deviceList.Count ? null : (bool?)false;
            });
        }

        public ProfileItemViewModel(string profileName, string id, bool? isSelected, bool isEnable = true)
        {
            IsSelect = new ReactiveProperty<bool?>(isSelected);
            Id = id;
            Name = new ReactiveProperty<string>(profileName);
            IsEnable = new ReactiveProperty<bool>(isEnable);
        }

        /// <summary>
        /// A SendDeviceStatus task checks the notification profile ids, and every other task type
        /// checks the device log profile ids.
        /// </summary>
        private bool IsSelected(DeviceDataVm vm, CreateTaskType type, string profileId)
        {
            return type == CreateTaskType.SendDeviceStatus ? vm.NotificationProfiles.Contains(profileId) : vm.DeviceLogProfiles.Contains(profileId);
        }

        /// <summary>
        /// Returns the current name, so a bound list that falls back to ToString shows the profile
        /// name.
        /// </summary>
        public override string ToString()
        {
            return Name.Value;
        }
    }
}
