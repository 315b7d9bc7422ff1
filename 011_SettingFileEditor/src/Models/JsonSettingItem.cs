/*
 * Builds a tree of view-model nodes from a JSON settings document, one node per JProperty, and
 * gives each leaf value an editing type. The type comes from the schema node found by turning the
 * value's JSON path into a schema path. Each node holds reactive check, expand and filter state.
 * Filtering walks the tree and rebuilds each key's highlighted Run pieces, and checked-state walks
 * collect unchecked paths, node values and values written as #...# with their schema types. A
 * command exports an array node to CSV, as a plain file or a password zip: header rows come from
 * the schema and data rows are filled by matching each leaf path against the header.
 */
using Livet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using SettingFileEditor.Properties;
using SettingFileEditor.Services;
using SettingFileEditor.Services.FileDialogs;
using SettingFileEditor.Services.InputPassword;
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media;
using UmbrellaUIModules.Models;

namespace SettingFileEditor.Models
{
	/// <summary>
	/// One node of the settings tree; the constructor builds all child nodes recursively, so a
	/// whole subtree exists once its root is constructed.
	/// </summary>
	public class JsonSettingItem
	{
		/// <summary>
		/// The caller's depth plus one; children receive this node's Depth, so depth grows by one
		/// per level.
		/// </summary>
		public int Depth { get; }
		public string MessageKey { get; }
		/// <summary>
		/// "$." followed by the Newtonsoft path, e.g. property b inside a gives "$.a.b"; these
		/// strings are what the checked-state walks report and match against.
		/// </summary>
		public string JsonPath { get; }
		public ChildProperty PropertyValue { get; }
		/// <summary>
		/// The key text split into display pieces; FilteredChildren and PassFiltering clear and
		/// refill it.
		/// </summary>
		public ReactiveCollection<Run> FilteredRun { get; }
		public ObservableCollection<JsonSettingItem> Children { get; } = new ObservableCollection<JsonSettingItem>();
		public ReactiveProperty<bool> IsExpanded { get; } = new ReactiveProperty<bool>(true);
		public ReactiveProperty<bool> IsChecked { get; } = new ReactiveProperty<bool>(true);
		public ReactiveProperty<bool> IsFiltered { get; } = new ReactiveProperty<bool>(true);
		/// <summary>
		/// Mode None means setting the value raises a notification even when it is unchanged, so
		/// the code sets false only when it is currently true and sets true on every highlighted
		/// pass.
		/// </summary>
		public ReactiveProperty<bool> RunChanged { get; } = new ReactiveProperty<bool>(true, mode: ReactivePropertyMode.None);
		/// <summary>
		/// The parameter is expected to be a JsonSettingItem holding an array; any other object is
		/// ignored by the handler.
		/// </summary>
		public ReactiveCommand<object> OpenGetMapplyCsvCommand { get; } = new ReactiveCommand<object>();

		public JsonSettingItem(JToken token, JObject schemaJsonTree, int depth)
		{
			Depth = depth + 1;
			// Tokens that are not JProperty produce a node with key "Error" and no path, value,
			// children, run list or command subscription.
			if (!(token is JProperty obj))
			{
				MessageKey = "Error";
				return;
			}
			// Checked only after the JProperty test, so a non-property token with a null schema
			// does not throw.
			if (schemaJsonTree == null)
			{
				throw new ArgumentNullException(nameof(schemaJsonTree));
			}

			MessageKey = obj.Name;
			JsonPath = "$." + obj.Path;
			// A JProperty's only child is its value, so the switch picks by value kind: an object
			// adds one child node per property, a scalar becomes a schema-typed leaf, and an array
			// becomes an array value.
			foreach (var child in token.Children())
			{
				switch (child)
				{
					case JObject @object:
						foreach (var subchild in @object.Children())
						{
							if (subchild is JProperty)
							{
								Children.Add(new JsonSettingItem(subchild, schemaJsonTree, Depth));
							}
							else
							{
								System.Console.WriteLine(token);
							}
						}
						break;
					case JValue jValue:
						// With isJValue, a bracketed index becomes ".items": path "a.b[0].c"
						// becomes "$.properties.a.properties.b.items.properties.c".
						var schemaProperty = GetTargetSchemaToken(jValue, schemaJsonTree, true);
						// A value with no matching schema node becomes TypeOther with a null
						// value, no list and empty format text.
						PropertyValue = (schemaProperty != null) ? GetChildProperty(schemaProperty, jValue) : new ChildProperty(ChildProperty.PropertyType.TypeOther, null, null, "");
						break;
					case JArray jArray:
						PropertyValue = new ChildProperty(jArray);
						break;
					default:
						if (child != null)
						{
							Children.Add(new JsonSettingItem(child, schemaJsonTree, Depth));
						}
						else
						{
							System.Console.WriteLine(token);
						}
						break;
				}
			}
			
			var filteredRun = new ReactiveCollection<Run>
			{
				new Run(this.MessageKey)
			};
			FilteredRun = filteredRun;
			// The handler captures the schema tree, so the export uses the same schema the node
			// was built from.
			OpenGetMapplyCsvCommand.Subscribe(obj => OpenGetMapplyCsvExecute(obj, schemaJsonTree));
		}


		private void OpenGetMapplyCsvExecute(object child, JObject schemaJsonTree)
		{
			if (!(child is JsonSettingItem UIChild)) { return; }

			// Any exception from the dialogs, CSV building or writing is shown as a message and
			// not rethrown.
			try
			{
				string fileName = MapplyCsvDialogService.SaveFileDialog(string.Empty);
				// An empty or null name means the dialog was cancelled; nothing is written.
				if (string.IsNullOrEmpty(fileName)) { return; }

				ResultInfo<string> inputValue = null;
				// A zip target first asks for a password, and a failed prompt returns before any
				// file is created.
				if (fileName.EndsWith(ExtType.Zip.GetString(), StringComparison.InvariantCultureIgnoreCase))
				{
					var passwordWindowService = new InputPasswordWindowService(null);
					inputValue = passwordWindowService.Show(null, false, false);
					if (!inputValue.IsSuccess) { return; }
				}

				// Item count, or 1 when the array is empty or null; e.g. 3 items gives "3" in the
				// first row and "$.a.list[3]:" in the second.
				var maxArrayIndex = UIChild.PropertyValue.ArrayValue?.Count > 0 ? UIChild.PropertyValue.ArrayValue?.Count : 1;
				var csv = new List<string[]> { new[]{ Resources.EDITOR_MAPPLY_CSV_MAX_INFO.Replace("**", Convert.ToString(maxArrayIndex, CultureInfo.InvariantCulture)) },
					new[] { UIChild.JsonPath +"[" + maxArrayIndex + "]" + ":" } };
				var header = JsonToCsvHeader(UIChild.PropertyValue.ArrayValue, schemaJsonTree);
				header.ForEach(csv.Add);
				// The first header row holds the "@."-relative paths, and data cells are placed by
				// looking up those exact strings.
				var datas = JsonToCsvData(UIChild.PropertyValue.ArrayValue, schemaJsonTree, header.First().ToList());
				datas.ForEach(csv.Add);
				var csvValue = CsvUtil.StringsToCsvText(csv, ",");

				if (fileName.EndsWith(ExtType.Zip.GetString(), StringComparison.InvariantCultureIgnoreCase))
				{
					// The zip holds one entry named after the file with the csv extension. Its
					// bytes get a UTF-8 preamble, matching the BOM that UTF8Encoding(true) writes
					// in the plain-file branch.
					using (var fs = new FileStream(fileName, FileMode.Create))
					using (var zip = new Ionic.Zip.ZipOutputStream(fs) { Password = inputValue?.Value })
					{
						zip.PutNextEntry(Path.GetFileNameWithoutExtension(fileName) + "." + ExtType.Csv.GetString());
						var dataBuffer = Encoding.UTF8.GetBytes(csvValue);
						var writeBuffer = Encoding.UTF8.GetPreamble().Concat(dataBuffer).ToArray();
						zip.Write(writeBuffer, 0, writeBuffer.Length);
					}
				}
				else
				{
					File.WriteAllText(fileName, csvValue, new UTF8Encoding(true));
				}
			}
			catch (Exception ex)
			{
				WindowServiceCommon.ShowErrorMessage(ex.Message);
			}
		}

		/// <summary>
		/// Returns two rows: full "@." paths and short names. Without an items.properties schema
		/// the array holds scalars and gets one column named after the last path segment, e.g.
		/// "a.list" gives "@.list" and "list".
		/// </summary>
		private List<string[]> JsonToCsvHeader(JArray array, JObject schemaJsonTree)
		{
			var output = new List<string[]>();
			var token = GetTargetSchemaArrayToken(array, schemaJsonTree, ".items.properties", true);
			var headerMain = new List<string>();
			var header = new List<string>();

			if(token == null)
			{
				var paths = array.Path.Split('.');
				var last = paths.Last();
				headerMain.Add("@." + last);
				header.Add(last);
			}
			else
			{
				JsonToCsvHeaderChild(token, schemaJsonTree, headerMain, header);
			}
			output.Add(headerMain.ToArray());
			output.Add(header.ToArray());
			return output;
		}

		/// <summary>
		/// The token is a schema "properties" object; each child is one field and its value is that
		/// field's schema. childDepth is 1 at the top call, so prefixes start empty and only nested
		/// calls use preHeader and preHeaderBrief.
		/// </summary>
		private void JsonToCsvHeaderChild(JToken token, JObject schemaJsonTree, List<string> headerMain, List<string> header, int childDepth = 0, string preHeader = "", string preHeaderBrief = "")
		{
			childDepth++;
			string childHeader = childDepth > 1 ? preHeader : string.Empty;
			var headerBrief = childDepth > 1 ? preHeaderBrief : string.Empty;

			foreach (var child in token.Children())
			{
				foreach (var subChild in child.Children())
				{
					// The path is already a schema path, so ".type" is appended directly; the
					// first entry of the type value is used, and a field without one is skipped.
					var type = GetTargetSchemaArrayToken(subChild, schemaJsonTree, ".type")?.FirstOrDefault();
					if (type == null) { continue; }

					switch (type?.ToString())
					{
						case "object":
							var objectChild = GetTargetSchemaArrayToken(subChild, schemaJsonTree, ".properties");
							var objectChildHeader = string.IsNullOrEmpty(childHeader) ? ((JProperty)child).Name : childHeader.TrimEnd('.') + "." + ((JProperty)child).Name;
							JsonToCsvHeaderChild(objectChild, schemaJsonTree, headerMain, header, childDepth, objectChildHeader, headerBrief);
							break;
						case "array":
							// A missing maxItems converts as null to 0, giving the array no
							// columns.
							var max = Convert.ToInt32(GetTargetSchemaArrayToken(subChild, schemaJsonTree, ".maxItems"), CultureInfo.InvariantCulture);
							var arrayChild = GetTargetSchemaArrayToken(subChild, schemaJsonTree, ".items.properties");
							var arrayHeader = string.IsNullOrEmpty(childHeader) ? ((JProperty)child).Name : childHeader.TrimEnd('.') + "." + ((JProperty)child).Name;
							// One column set per allowed index. For field "tags" with maxItems 2
							// and property "id", this yields "@.tags[0].id" and "@.tags[1].id",
							// with short names "[0]id" and "[1]id".
							for (int i = 0; i < max; i++)
							{
								JsonToCsvHeaderChild(arrayChild, schemaJsonTree, headerMain, header, childDepth, arrayHeader + "[" + i + "]", headerBrief + "[" + i + "]");
							}
							break;
						default:
							// childHeader may already end in "." from an earlier scalar field, so
							// it is trimmed before the dot is added again.
							childHeader = string.IsNullOrEmpty(childHeader) ? string.Empty : childHeader.TrimEnd('.') + ".";
							headerMain.Add("@." + childHeader + ((JProperty)child).Name);
							header.Add(preHeaderBrief + ((JProperty)child).Name);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Scalar arrays give one single-cell row per item. Object arrays give one row per item,
		/// sized to the header, with cells left null where no leaf matches.
		/// </summary>
		private List<string[]> JsonToCsvData(JArray array, JObject schemaJsonTree, List<string> header)
		{
			var output = new List<string[]>();
			var token = GetTargetSchemaArrayToken(array, schemaJsonTree, ".items.properties", true);
			if(token == null)
			{
				foreach (var child in array.Children())
				{
					output.Add(new[] { child.ToString() });
				}
			}
			else
			{
				foreach (var child in array.Children())
				{
					var data = new string[header.Count];
					// The item's own path is the prefix that leaves replace with "@", e.g.
					// "a.list[0].tags[1].id" becomes "@.tags[1].id".
					JsonToCsvDataChild(child, schemaJsonTree, header, child.Path, data);
					output.Add(data);
				}
			}
			return output;
		}

		private void JsonToCsvDataChild(JToken token, JObject schemaJsonTree, List<string> header, string tokenPath, string[] data)
		{
			foreach (var child in token.Children())
			{
				var subChild = child;
				var value = (subChild is JProperty property) ? property.Value : subChild;
				switch (value)
				{
					case JObject jObject:
						JsonToCsvDataChild(value, schemaJsonTree, header, tokenPath, data);
						break;
					case JArray jArray:
						{
							// The path "a.list[0].tags" becomes
							// "$.properties.a.properties.list.items.properties.tags.maxItems". The
							// loop stops at the smaller of maxItems and the real count, so extra
							// items have no columns.
							var max = Convert.ToInt32(GetTargetSchemaArrayToken(value, schemaJsonTree, ".maxItems", true, true), CultureInfo.InvariantCulture);
							for (int i = 0; i < max && i < jArray.Count; i++)
							{
								JsonToCsvDataChild(value[i], schemaJsonTree, header, tokenPath, data);
							}
						}
						break;
					default:
						// A leaf with no matching header gives -1 and is dropped.
						var j = header.FindIndex(a => a == subChild.Path.Replace(tokenPath, "@"));
						if (j >= 0 && j < data.Length)
						{
							data[j] = ((JProperty)subChild).Value.ToString();
						}
						break;
				}
			}
		}

		private static JToken GetTargetSchemaToken(JToken token, JObject schemaJsonTree, bool isJValue = false)
		{
			var property = token?.Path?.Replace(".", ".properties.");
			var output = schemaJsonTree?.SelectToken("$.properties." + (isJValue ? Regex.Replace(property, @"\[.*\]", ".items") : property));
			if (output == null)
			{ 
				Console.WriteLine(property);
			}
			return output;
		}

		/// <summary>
		/// isProperties inserts ".properties." between segments and starts at "$.properties.", for
		/// paths in the settings document; otherwise the path is used as it stands, for tokens
		/// already inside the schema. isJArray turns each bracketed index into ".items", and a
		/// lookup that finds nothing returns null.
		/// </summary>
		private static JToken GetTargetSchemaArrayToken(JToken token, JObject schemaJsonTree, string subName, bool isProperties = false, bool isJArray = false)
		{
			var property = isProperties ? token?.Path.Replace(".", ".properties.") : token?.Path;
			var output = schemaJsonTree?.SelectToken((isProperties ? "$.properties." : "$.") + (isJArray ? Regex.Replace(string.IsNullOrEmpty(property) ? string.Empty : property, @"\[.*?\]", ".items") : property) + subName);
			if (output == null)
			{
				Console.WriteLine(property);
			}
			return output;
		}

		/// <summary>
		/// Checks schema keys in fixed order: "enum" first, then "format", then "type", and
		/// TypeOther when none is present. An enum collects its allowed values as strings, and a
		/// format marks a string with display text.
		/// </summary>
		private static ChildProperty GetChildProperty(JToken schemaToken, JValue value)
		{
			var t = ChildProperty.PropertyType.TypeOther;
			var format = string.Empty;
			var list = new List<string>();

			if (schemaToken.Children().Select(c => (JProperty)c).Any(c => c.Name == "enum"))
			{
				t = ChildProperty.PropertyType.TypeEnum;
				var arr = (JArray)((JProperty)schemaToken.Children().First(c => ((JProperty)c).Name == "enum")).Value;
				list.AddRange(arr.Children().Select(c => (JValue)c).Select(v => v.Value.ToString()));
			}
			else if (schemaToken.Children().Select(c => (JProperty)c).Any(c => c.Name == "format"))
			{
				try
				{
					t = ChildProperty.PropertyType.TypeString;
					format = "** format :[" + ((JProperty)schemaToken.Children().First(c => ((JProperty)c).Name == "format")).Value.ToString() + "])";
				}
				catch
				{
					Console.WriteLine(schemaToken);
				}
			}
			else if (schemaToken.Children().Select(c => (JProperty)c).Any(c => c.Name == "type"))
			{
				// When type is an array, its first entry decides, e.g. ["string","null"] is
				// treated as "string".
				var v = ((JProperty)schemaToken.Children().First(c => ((JProperty)c).Name == "type")).Value;
				// 「"type": [],」の場合
				var vStr = v.Type == JTokenType.Array ? v.First.ToString().ToLower(CultureInfo.CurrentCulture) : v.ToString().ToLower(CultureInfo.CurrentCulture);

				switch (vStr)
				{
					// Other type names stay TypeOther unless the value itself is JSON null, which
					// gives TypeNull.
					default:
						if (value.Type == JTokenType.Null)
						{
							t = ChildProperty.PropertyType.TypeNull;
							break;
						}
						Console.WriteLine(vStr);
						break;
					case "string":
						t = ChildProperty.PropertyType.TypeString;
						break;
					case "boolean":
						t = ChildProperty.PropertyType.TypeBool;
						break;
					case "integer":
						t = ChildProperty.PropertyType.TypeInt;
						break;
					case "object":
						t = ChildProperty.PropertyType.TypeObject;
						break;
				}
			}
			else
			{
				t = ChildProperty.PropertyType.TypeOther;
			}

			return new ChildProperty(t, value, list, format);
		}

		/// <summary>
		/// Only direct children are unchecked; deeper nodes keep their state.
		/// </summary>
		public void UncheckedChildren()
		{
			Children.ToList().ForEach(child =>
			{
				child.IsChecked.Value = false;
			});
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, a null list matches nothing but the children
		/// are still walked.
		/// </summary>
		public bool Contains(List<string> list)
		{
			return list != null && list.Contains(JsonPath) || Children.Any(child => child.Contains(list));
		}

		/// <summary>
		/// An unchecked node stops here. Children are processed while still checked, so descendants
		/// are handled before a listed child is unchecked. This node itself is never unchecked.
		/// </summary>
		public void UncheckIncludedChildren(List<string> list)
		{
			if (!IsChecked.Value) { return; }

			Children.ToList().ForEach(child =>
			{
				child.UncheckIncludedChildren(list);
			});

			Children.Where(child => list.Contains(child.JsonPath)).ToList().ForEach(child =>
			{
				child.IsChecked.Value = false;
			});
		}

		/// <summary>
		/// An empty filter resets the whole subtree. A key match shows the whole subtree
		/// highlighted. Otherwise a node is visible only if some child is, so a non-matching leaf
		/// is hidden.
		/// </summary>
		public void FilteredChildren(string filter)
		{
			if (string.IsNullOrEmpty(filter))
			{
				PassFiltering(null);
				return;
			}
			else
			{
				// MessageKeyでフィルター
				if (MessageKey.Contains(filter))
				{
					PassFiltering(filter);
				}
				else
				{

					Children.ForEach(child =>
					{
						child.FilteredChildren(filter);
					});

					IsFiltered.Value = Children.Any(child => child.IsFiltered.Value);
					FilteredRun.Clear();
					FilteredRun.Add(new Run(MessageKey));
					if (RunChanged.Value) { RunChanged.Value = false; }
				}
			}
		}

		/// <summary>
		/// Highlights every descendant's key where it matches, and each descendant stays visible
		/// even when its own key does not match.
		/// </summary>
		public void PassFiltering(string filter)
		{
			IsFiltered.Value = true;
			FilteredRun.Clear();
			if (filter != null)
			{
				// この配下は全部表示 それ以外を黒にする
				GetColoredRun(MessageKey, filter).ForEach(run => FilteredRun.Add(run));
				RunChanged.Value = true;
			}
			else
			{
				FilteredRun.Add(new Run(MessageKey));
				if (RunChanged.Value) { RunChanged.Value = false; }
			}
			Children.ForEach(child =>
			{
				child.PassFiltering(filter);
			});
		}

		/// <summary>
		/// The capture group makes Regex.Split keep the matched text: target "ServerPort" with
		/// filter "port" splits into "Server", "Port" and "", and only "Port" is coloured.
		/// </summary>
		private static List<Run> GetColoredRun(string target, string filter_word)
		{
			filter_word = Regex.Escape(filter_word);
			var r = new Regex("(" + filter_word + ")", RegexOptions.IgnoreCase);
			var runs = new List<Run>();
			// 強調表示したい文字列で区切る。
			if (!String.IsNullOrEmpty(filter_word))
			{
				foreach (var s in r.Split(target))
				{
					Run run = new Run(s);
					// 強調表示したい文字列に、マッチするものを強調表示する。
					if (Regex.IsMatch(s, filter_word, RegexOptions.IgnoreCase))
					{
						// 赤色、太字にする。
						run.Foreground = Brushes.Red;
						run.FontWeight = System.Windows.FontWeights.Bold;
					}
					runs.Add(run);
				}
			}
			else
			{
				runs.Add(new Run(target));
			}
			return runs;
		}

		public void CheckedParent()
		{
			IsChecked.Value = true;
		}

		/// <summary>
		/// True when this node or any descendant is unchecked.
		/// </summary>
		public bool IsUncheckedChild()
		{
			return IsChecked.Value == false || Children.Any(child => child.IsUncheckedChild());
		}

		/// <summary>
		/// Reports only the topmost unchecked nodes; paths below an unchecked node are not listed.
		/// </summary>
		public List<string> GetUncheckedJsonPath()
		{
			var list = new List<string>();
			if (IsChecked.Value)
			{
				Children.ToList().ForEach(child =>
				{
					list.AddRange(child.GetUncheckedJsonPath());
				});
			}
			else
			{
				list.Add(JsonPath);
			}
			return list;
		}

		/// <summary>
		/// An unchecked node returns nothing, which prunes its branch. A checked node adds its
		/// descendants' results, then each checked child's non-empty key wrapped in "#", then the
		/// #...# entries inside checked array children.
		/// </summary>
		public List<NodeValueInformation> GetMApplyKey(JObject schemaJsonTree)
		{
			var mapplyKeys = new List<NodeValueInformation>();
			if (IsChecked.Value)
			{
				mapplyKeys.AddRange(Children.SelectMany(child => child.GetMApplyKey(schemaJsonTree)));
				mapplyKeys.AddRange(Children.Where(child => child.IsChecked.Value).Where(child => !string.IsNullOrEmpty(child.PropertyValue?.MapplyKey?.Value)).Select(child => new NodeValueInformation("#" + child.PropertyValue.MapplyKey.Value + "#", child.JsonPath, child.PropertyValue.Type)));
				Children.Where(child => child.IsChecked.Value)
					.Where(child => child.PropertyValue?.Type == ChildProperty.PropertyType.TypeArray)
					.ForEach(child => mapplyKeys.AddRange(GetArrayMapplyKey(child.PropertyValue.ArrayValue, schemaJsonTree)));
			}
			return mapplyKeys;
		}

		/// <summary>
		/// Same walk as GetMApplyKey, but it collects non-empty values and leaves out array and
		/// null types.
		/// </summary>
		public List<NodeValueInformation> GetNodeValue(JObject schemaJsonTree)
		{
			var values = new List<NodeValueInformation>();
			if (IsChecked.Value)
			{
				values.AddRange(Children.SelectMany(child => child.GetNodeValue(schemaJsonTree)));
				values.AddRange(Children.Where(child => child.IsChecked.Value).Where(child => !string.IsNullOrEmpty(child.PropertyValue?.Value?.Value)).Where(child => child.PropertyValue?.Type != ChildProperty.PropertyType.TypeArray && child.PropertyValue?.Type != ChildProperty.PropertyType.TypeNull).Select(child => new NodeValueInformation(child.PropertyValue.Value.Value, child.JsonPath, child.PropertyValue.Type)));
			}
			return values;
		}

		public void MapplyCsvImportChildren(JArray mapplyCsvJArray, string paths)
		{
			Children.ToList().ForEach(child =>
			{
				if (child.IsChecked.Value)
				{
					child.MapplyCsvImportChildren(mapplyCsvJArray, paths + "*");
				}
			});
		}

		/// <summary>
		/// The item type comes from e.g. "$.properties.a.properties.list.items.type". Scalar items
		/// are reported only when their whole text is #...#, and object items are searched by
		/// GetMapplyKey.
		/// </summary>
		private static List<NodeValueInformation> GetArrayMapplyKey(JArray array, JObject schemaJsonTree)
		{
			var output = new List<NodeValueInformation>();
			var obj = GetTargetSchemaArrayToken(array, schemaJsonTree, ".items.type", true, true)?.FirstOrDefault();
			if (obj == null) { return output; }

			if (!"object".Equals(obj.ToString(), StringComparison.InvariantCultureIgnoreCase))
			{
				foreach (var child in array.Children())
				{
					if (Regex.IsMatch(child.ToString(), @"^(#[\S\s]+#)$"))
					{
						// Type names other than string, boolean and integer stay TypeNull.
						var type = ChildProperty.PropertyType.TypeNull;
						switch (obj.ToString()) {
							case "string":
								type = ChildProperty.PropertyType.TypeString;
								break;
							case "boolean":
								type = ChildProperty.PropertyType.TypeBool;
								break;
							case "integer":
								type = ChildProperty.PropertyType.TypeInt;
								break;
						}

						output.Add(new NodeValueInformation(child.ToString(), child.Path, type));
					}
				}
				return output;
			}

			foreach (var child in array.Children())
			{
				output.AddRange(GetMapplyKey(child, schemaJsonTree));
			}

			return output;
		}

		/// <summary>
		/// Searches objects and nested array items recursively. Each leaf property whose text is
		/// #...# is reported with its path and schema type, and a leaf whose schema has no type is
		/// dropped.
		/// </summary>
		private static List<NodeValueInformation> GetMapplyKey(JToken token, JObject schemaJsonTree)
		{
			var mapplyKeys = new List<NodeValueInformation>();
			foreach (var child in token.Children())
			{
				var subChild = child;
				var value = subChild is JProperty property ? property.Value : subChild;
				switch (value)
				{
					case JObject jObject:
						mapplyKeys.AddRange(GetMapplyKey(value, schemaJsonTree));
						break;
					case JArray jArray:
						value.Children().ForEach(childArray =>
						{
							mapplyKeys.AddRange(GetMapplyKey(childArray, schemaJsonTree));
						});
						break;
					default:
						var v = ((JProperty)subChild).Value.ToString();
						// At least one character is needed between the hashes: "#A#" matches, "##"
						// does not.
						if (Regex.IsMatch(v, @"^(#[\S\s]+#)$"))
						{
							var type = GetTargetSchemaArrayToken(subChild, schemaJsonTree, ".type", true, true)?.FirstOrDefault();
							if (type != null)
							{
								var t = ChildProperty.PropertyType.TypeNull;
								switch (type.ToString()) {
									case "string":
										t = ChildProperty.PropertyType.TypeString;
										break;
									case "boolean":
										t = ChildProperty.PropertyType.TypeBool;
										break;
									case "integer":
										t = ChildProperty.PropertyType.TypeInt;
										break;
								}
								mapplyKeys.Add(new NodeValueInformation(v, child.Path, t));
							}
						}
						break;
				}
			}
			return mapplyKeys;
		}
	}
}
