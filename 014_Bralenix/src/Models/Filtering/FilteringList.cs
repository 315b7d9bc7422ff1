/*
 * Keeps a ReactiveCollection in step with a source sequence and a filter word. Setting
 * FilteringWord runs FilterList, which either adds back every missing source item or adds matching
 * items and removes non-matching ones, then raises OnFilter. A match means some chosen property's
 * inner Value contains the word, ignoring case. ChangeList swaps the source, refills the
 * collection and forces the filter to run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Livet;
using Reactive.Bindings;

namespace Bralenix.Models.Filtering
{
    /// <summary>
    /// フィルター付リストのクラス。
    /// </summary>
    /// <typeparam name="T"> フィルターの対象となるクラスの型 </typeparam>
    /// <remarks>
    /// OriginalListにフィルター前のListを渡すと
    /// フィルターをしたListがFilteredList に返って来てくれるクラス
    /// </remarks>
    public class FilteringList<T> : ViewModel
    {
        /// <summary>
        /// Called on every match test, so the name list is rebuilt for each item.
        /// </summary>
        readonly Func<List<string>> _getAvailableProperties;

        /// <summary>
        /// 初期化処理を行うクラス。
        /// </summary>
        /// <param name="originalList"> 元のリスト </param>
        /// <param name="getAvailableProperties">
        /// フィルタリング対象プロパティ名を取得するメソッド 。
        /// Nullなら全プロパティからフィルタリングを行う。
        /// </param>
        public FilteringList(IEnumerable<T> originalList, Func<List<string>> getAvailableProperties)
        {
            _getAvailableProperties = getAvailableProperties;
            OriginalList = originalList;

            // FilteredList を フィルタリングされていない状態にする。
            OriginalList.ToList().ForEach(t => List.Add(t));

            // Each new word reruns the filter against the current contents of List instead of
            // rebuilding it.
            FilteringWord.Subscribe(filteringWord =>
            {
                FilterList(filteringWord, ContainsAction);
            });
        }

        /// <summary>
        /// 表示用myModelList
        /// </summary>
        public ReactiveCollection<T> List { get; } = new ReactiveCollection<T>();

        /// <summary>
        /// OriginalListを変える。
        /// </summary>
        /// <param name="originalList"> 変更後 </param>
        public void ChangeList(IEnumerable<T> originalList)
        {
            OriginalList = originalList;
            List.Clear();
            OriginalList.ToList().ForEach(t => List.Add(t));
            // Forces a notification so the filter reapplies the unchanged word to the refilled
            // list.
            this.FilteringWord.ForceNotify();
        }

        /// <summary>
        /// フィルタリングを実行するメソッド。
        /// </summary>
        /// <param name="filterModelName"> フィルタリングしたいString </param>
        private void FilterList(string filterModelName, Func<T, string, bool> containsAction)
        {
            // A null or empty word shows every source item.
            if (string.IsNullOrEmpty(filterModelName))
            {
                AddAllObject();
            }
            else
            {
                // Adding before removing changes List in place: shown items keep their positions
                // and new matches are appended, so with source [A, B, C] showing [C] and a word
                // matching A and C, the result is [C, A].
                AddObjectByFilteringWord(filterModelName, containsAction);
                DeleteObjectByFilteringWord(filterModelName, containsAction);
            }

            // Raised after every filter pass, with null event arguments.
            this.OnFilter?.Invoke(this, null);
        }


        /// <summary>
        /// FilteringModelsのSelectedModelが空の時に全部を表示するメソッド。
        /// </summary>
        private void AddAllObject()
        {
            // Only items not already shown are added, so repeated passes never duplicate entries.
            this.OriginalList
                .Where(t => !this.List.Contains(t))
                .ToList()
                .ForEach(t => this.List.Add(t));
        }

        /// <summary>
        /// FilteringModelsのSelectedModelが空じゃない時に、条件に合う項目を表示するメソッド。
        /// </summary>
        /// <param name="filteringModelName"> フィルタリングしたString </param>
        private void AddObjectByFilteringWord(string filteringModelName, Func<T, string, bool> containsAction)
        {
            this.OriginalList
                .Where(t => containsAction?.Invoke(t, filteringModelName) ?? false)
                .Where(t => !this.List.Contains(t))
                .ToList()
                .ForEach(t => this.List.Add(t));
        }

        /// <summary>
        /// FilteringModelsのSelectedModelが空じゃない時に条件に合わない事象を抜くメソッド。
        /// </summary>
        /// <param name="filteringModelName"> フィルタリングしたいString </param>
        private void DeleteObjectByFilteringWord(string filteringModelName, Func<T, string, bool> containsAction)
        {
            this.OriginalList
                .Where(t => containsAction?.Invoke(t, filteringModelName) == false)
                .Where(t => this.List.Contains(t))
                .ToList()
                .ForEach(t => this.List.Remove(t));
        }

        /// <summary>
        /// FilteringModelsのプロパティにフィルターワードがあるかどうか
        /// </summary>
        /// <param name="t"> targetになるオブジェクト </param>
        /// <param name="filterWord"> 検索文字列 </param>
        /// <returns> true / false </returns>
        private bool ContainsAction(T t, string filterWord)
            => (this._getAvailableProperties?.Invoke() ?? typeof(T).GetProperties().Select(p => p.Name).ToList())
                .Any(x => typeof(T).GetProperties()
                                    .Any(p => p.Name == x && IsMatch(t, x, p, filterWord)));


        /// <summary>
        /// A property matches when its value has a Value property whose text contains the word,
        /// ignoring case; a ReactiveProperty&lt;string&gt; holding "Printer-01" matches "print".
        /// </summary>
        private bool IsMatch(T t, string propertyName, PropertyInfo info, string filterWord)
        {
            if (propertyName != info.Name)
            {
                return false;
            }

            var value = info.GetValue(t);
            if (value == null)
            {
                return false;
            }

            // Without a Value member, Convert.ToString(null) yields an empty string, which
            // contains no non-empty word.
            var targetText = Convert.ToString(value.GetType().GetProperty("Value")?.GetValue(value));
            return targetText.ContainsNoCase(filterWord);
        }

        /// <summary>
        /// Set only by the constructor and ChangeList, and read by each filter pass.
        /// </summary>
        protected IEnumerable<T> OriginalList { get; private set; }

        /// <summary>
        /// フィルターワード。変化が起こった時にフィルタリングを実行する。
        /// </summary>
        public ReactiveProperty<string> FilteringWord { get; } = new ReactiveProperty<string>();

        public delegate void FilterEventHandler(object sender, EventArgs e);

        public event FilterEventHandler OnFilter;
    }
}
