/*
 * Defines CsvHelper column maps for two conversion tables, plus lookups over the enum table. An
 * enum row ties a JSONPath to an enum name and its integer, and a PJL row ties a JSONPath to a
 * target and its flags. The static helpers search a loaded list of enum rows, by integer or by
 * name, and reduce array indices to "[]" so that one row can cover every element of an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CsvHelper.Configuration;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// EnumConversionTableItemをCSVに保存するためのマッピングクラス
    /// </summary>
    public sealed class EnumTableCsvMapper : ClassMap<EnumConversionTableItem>
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EnumTableCsvMapper()
        {
            // Columns 0 to 2 are mapped by position. Empty cells give null, null and -1, so a
            // value of -1 also stands for an empty third cell.
            Map(x => x.JsonPath).Index(0).Default(null);    // 変換時にHitするJsonのパス
            Map(x => x.EnumName).Index(1).Default(null);    // 変換する文字列
            Map(x => x.EnumValue).Index(2).Default(-1);    // 変換する数値
        }
    }

	/// <summary>
	/// 変換テーブルの設定項目（プロパティ）
	/// </summary>
	public class EnumConversionTableItem
	{
		/// <summary>
		/// プロパティのJSONPath。データ変換時にキーとなるパス
		/// </summary>
		public string JsonPath { get; set; }

		/// <summary>
		/// プロファイルのEnum名
		/// </summary>
		public string EnumName { get; set; }

		/// <summary>
		/// Enumの理想値（反映予定）
		/// </summary>
		public int EnumValue { get; set; }

		/// <summary>
		/// JSON上で指定された値がEnumに定義されているかを探査する
		/// </summary>
		internal static EnumConversionTableItem FindEnumConversionItem(string jsonPath, object value, List<EnumConversionTableItem> enumConversionTable)
		{
			// The exact pass matches both the path as given and the integer. value must be a boxed
			// int, because the cast unboxes it.
			var enumConvertItem = enumConversionTable.Find((item) => { return (item.JsonPath == jsonPath && item.EnumValue == (int)value); });
			if (enumConvertItem != null)
			{
				return enumConvertItem;
			}
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\[[0-9]+\]");
			// The second pass collapses every numeric index, so "$.a.list[3].mode" becomes
			// "$.a.list[].mode". The result is null when neither pass matches.
			string jsonPathMod = regex.Replace(jsonPath, "[]");
			enumConvertItem = enumConversionTable.Find((item) => { return (item.JsonPath == jsonPathMod && item.EnumValue == (int)value); });
			return enumConvertItem;
		}


		/// <summary>
		/// JSON上で指定された値がEnumに定義されているかを探査する（文字列逆引き）
		/// </summary>
		internal static string FindStringEnumDefinitionByJsonPath(string jsonPath, object settingValue, List<EnumConversionTableItem> enumConversionTable)
		{
			// パス内には配列表記＆括弧番号が入るので削除する。
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\[[0-9]+\]");
			// 特定のJsonオブジェクトに特定のEnum定義が当たるかを探索
			var items = enumConversionTable.Where(item => item.JsonPath == regex.Replace(jsonPath, "[]"));
			var lenum_match_items = items.Where(item => item.EnumName == settingValue.ToString());

			if (lenum_match_items.Any())
			{
				// Returns the normalized path, which equals the matching rows' JsonPath, rather
				// than the input. For example, "$.x[0].y" gives "$.x[].y".
				return regex.Replace(jsonPath, "[]");
			}
			return null;

		}

		/// <summary>
		/// 文字列Enumを数値に変換する
		/// </summary>
		internal static int ConvertStringEnumItem(string jsonPath, object value, List<EnumConversionTableItem> enumConversionTable)
		{

			// 特定のJsonオブジェクトに特定のEnum定義が当たるかを探索
			var items = enumConversionTable.Where(item => item.JsonPath == jsonPath);
			// 文字列をEnum定義値から数値に置換

			var enum_value = items.Where(item => item.EnumName == value.ToString());

			// Unlike the lookups above, jsonPath is compared without removing array indices.
			// First() throws InvalidOperationException when no row has both that path and that
			// name.
			return enum_value.First().EnumValue;
		}

	}    // End of class EnumConversionTableItem

    /// <summary>
    /// 変換CSVカラム定義
    /// </summary>
    public sealed class PjlTableCsvMapper : ClassMap<PjlConversionTableItem>
    {
        public PjlTableCsvMapper()
        {
            Map(x => x.JsonPath).Index(0).Default(null);                    // JSONPath
            Map(x => x.Target).Index(1).Default(null);                      // Target command
            Map(x => x.Type).Index(2).Default(PjlConversionTableItem.TYPE_STRING); // Type
            Map(x => x.NoVerify).Index(3).Default(false);                 // No verify
            Map(x => x.NeedReboot).Index(4).Default(false);                 // Need reboot
            Map(x => x.TargetNonRtc).Index(5).Default(null);                // Value/Target for PJL non-RTC
            // Column 6 is not mapped. Empty cells give TYPE_STRING for Type and false for both
            // flags.
            Map(x => x.CheckTypeStr).Index(7).Default(null);                // Check function as string
        }
    }
}
