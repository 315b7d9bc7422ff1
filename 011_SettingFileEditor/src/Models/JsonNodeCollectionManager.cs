using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using SettingFileEditor.Views;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Deploy;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// The tree of the open setting file: one JsonSettingItem for its "settings" node, the schema
    /// of the file's revision, the check boxes that choose what is saved, and the JSON text the
    /// save starts from.
    /// </summary>
    public class JsonNodeCollectionManager
    {
        /// <summary>
        /// Settings that belong to one device (its TCP/IP address) and are left out of a file
        /// meant for many devices.
        /// </summary>
        private static readonly List<string> SpecificKeys = new List<string>
        {
            "$.settings.network.wired_network.tcp_ip.ip_address",
            "$.settings.network.wired_network.tcp_ip.subnet_mask",
            "$.settings.network.wired_network.tcp_ip.gateway",
            "$.settings.network.wlan_network.tcp_ip.ip_address",
            "$.settings.network.wlan_network.tcp_ip.subnet_mask",
            "$.settings.network.wlan_network.tcp_ip.gateway",
        };

        private const string DrmAdvancedSecurityFlagKey = "drm_advanced_security_flag";

        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        private readonly ReactiveProperty<bool> _anyChecked = new ReactiveProperty<bool>(false);

        public ObservableCollection<JsonSettingItem> Items { get; } = new ObservableCollection<JsonSettingItem>();

        public JObject SchemaJsonTree { get; private set; }

        public string LatestJsonText { get; private set; }

        public IObservable<bool> AnyCheckedObservable => _anyChecked;

        public void Load(string jsonText)
        {
            var json = JsonUtil.ParseToJObjectWoTimeZoneConversion(jsonText);
            LatestJsonText = jsonText;
            SchemaJsonTree = LoadSchema((int?)json.SelectToken("$.attributes.schema_revision"));
            var root = new JsonSettingItem(json.Property("settings"), SchemaJsonTree, 0);
            Items.Add(root);
            Watch(root, null);
            _anyChecked.Value = AnyChecked();
        }

        public void Clear()
        {
            _subscriptions.ForEach(s => s.Dispose());
            _subscriptions.Clear();
            Items.Clear();
            LatestJsonText = null;
            _anyChecked.Value = false;
        }

        private static JObject LoadSchema(int? revision)
        {
            var path = SettingUtils.GetSchemaPath(null, (SchemaDefinition.RevisionNumber)(revision ?? SettingUtils.GetSchemaRevisionMax()));
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        /// <summary>
        /// Unchecking a node unchecks everything below it; checking a node checks its parents.
        /// </summary>
        private void Watch(JsonSettingItem item, JsonSettingItem parent)
        {
            _subscriptions.Add(item.IsChecked.Skip(1).Subscribe(isChecked =>
            {
                if (isChecked)
                {
                    parent?.CheckedParent();
                }
                else
                {
                    item.UncheckedChildren();
                }
                _anyChecked.Value = AnyChecked();
            }));
            foreach (var child in item.Children)
            {
                Watch(child, item);
            }
        }

        private bool AnyChecked()
        {
            return Items.Any(item => item.IsChecked.Value);
        }

        public bool AnyUncheckedChild()
        {
            return Items.Any(item => item.IsUncheckedChild());
        }

        public void FilteringTreeNode(string filter)
        {
            Items.ForEach(item => item.FilteredChildren(filter));
        }

        public List<string> GetRemoveJsonPathList()
        {
            return Items.SelectMany(item => item.GetUncheckedJsonPath()).ToList();
        }

        public List<NodeValueInformation> GetMapplyKeyPathList()
        {
            return Items.SelectMany(item => item.GetMApplyKey(SchemaJsonTree)).ToList();
        }

        public List<NodeValueInformation> GetPropertyValuePathList()
        {
            return Items.SelectMany(item => item.GetNodeValue(SchemaJsonTree)).ToList();
        }

        /// <summary>
        /// Puts an array read from a dynamic-keyword CSV in place of the array at its path.
        /// </summary>
        public void MapplyCsvImport(JArray mapplyCsvArray, string arrayPrePath)
        {
            var json = JsonUtil.ParseToJObjectWoTimeZoneConversion(LatestJsonText);
            json.SelectToken(arrayPrePath)?.Replace(mapplyCsvArray.DeepClone());
            LatestJsonText = json.ToString();
            Items.ForEach(item => item.MapplyCsvImportChildren(mapplyCsvArray, arrayPrePath));
        }

        /// <summary>
        /// Unchecks the device's own settings. On opening a file this is done silently; asked for
        /// by the user (isUncheckDrmAdvancedSecurityFlg) it also takes the DRM advanced security
        /// flag, after the user has confirmed the list.
        /// </summary>
        public void UncheckSpecificKey(bool isUncheckDrmAdvancedSecurityFlg)
        {
            var keys = new List<string>(SpecificKeys);
            if (isUncheckDrmAdvancedSecurityFlg)
            {
                keys.AddRange(Flatten(Items).Where(item => item.MessageKey == DrmAdvancedSecurityFlagKey).Select(item => item.JsonPath));
                var found = keys.Where(key => Items.Any(item => item.Contains(new List<string> { key }))).ToList();
                if (!found.Any())
                {
                    return;
                }

                var dialog = new RemoveSpecificSettingsDialog(string.Join(Environment.NewLine, found)) { Owner = System.Windows.Application.Current.MainWindow };
                if (dialog.ShowDialog() != true)
                {
                    return;
                }
            }

            Items.ForEach(item => item.UncheckIncludedChildren(keys));
        }

        private static IEnumerable<JsonSettingItem> Flatten(IEnumerable<JsonSettingItem> items)
        {
            return items.SelectMany(item => new[] { item }.Concat(Flatten(item.Children)));
        }
    }
}
