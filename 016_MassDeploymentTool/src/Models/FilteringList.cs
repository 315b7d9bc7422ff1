/*
 * Keeps a full list of items alongside a filtered view for binding, and exposes both as read-only
 * reactive collections. Add and AddRange put each item in the full list, and also in the view when
 * it matches the current word. Filter stores a new word and reconciles the view against the full
 * list, using the match function given to the constructor.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Collections.Generic;

namespace MassDeploymentTool.Models
{
    public class FilteringList<T> : ViewModel
    {
        public ReadOnlyReactiveCollection<T> ViewList { get; }
        public ReadOnlyReactiveCollection<T> AllItemsList { get; }
        public void Filter(string filteringWord)
        {
            FilteringWord = filteringWord;
            DoFiltering();
        }


        #region Privates

        /// <summary>
        /// Null and empty both mean no filter.
        /// </summary>
        private string FilteringWord { get; set; }
        private ReactiveCollection<T> _OriginalList { get; } = new ReactiveCollection<T>();
        private ReactiveCollection<T> _ViewList { get; } = new ReactiveCollection<T>();

        #endregion


        /// <summary>
        /// 新規ベースリストを作成する。
        /// </summary>
        /// <param name="containsAction">
        /// フィルタリング用のコンテナーチェック処理
        /// </param>
        public FilteringList(Func<T, string, bool> containsAction)
        {
            // Rows cleared or filtered out stay alive: a group selected again puts the same rows
            // back, and rows the filter removes come back when the filter changes.
            AllItemsList = _OriginalList.ToReadOnlyReactiveCollection(x => x, disposeElement: false);
            ViewList = _ViewList.ToReadOnlyReactiveCollection(x => x, disposeElement: false);
            ContainsAction = containsAction;
        }

        /// <summary>
        /// リストに追加する。
        /// </summary>
        /// <param name="value">
        /// 追加するオブジェクト。
        /// </param>
        public void Add(T value)
        {
            _OriginalList.Add(value);

            if (string.IsNullOrEmpty(FilteringWord))
            {
                _ViewList.Add(value);
                return;
            }

            if (ContainsAction(value, FilteringWord))
            {
                _ViewList.Add(value);
            }
        }

        public void AddRange(IEnumerable<T> objs)
        {
            // The sequence is copied first, then each item goes through Add and its filter check.
            objs.ToList().ForEach(o => Add(o));
        }

        /// <summary>
        /// 全要素を削除する。
        /// </summary>
        public void Clear()
        {
            // Empties both lists but keeps the filter word, so items added later are still
            // filtered by it.
            _OriginalList.Clear();
            _ViewList.Clear();
        }

        /// <summary>
        /// Works in place rather than rebuilding the view, so items that stay matched keep their
        /// position and bound controls see only the changes.
        /// </summary>
        private void DoFiltering()
        {
            if (string.IsNullOrEmpty(FilteringWord))
            {
                // Restored items are appended, so the view order can differ from the full list.
                // With A, B, C where the filter leaves only B, clearing the filter gives B, A, C.
                _OriginalList.Where(i => !_ViewList.Contains(i)).ToList().ForEach(i => _ViewList.Add(i));
                return;
            }

            // 一致しない要素をビューから落とす。
            _ViewList.Where(i => !ContainsAction(i, FilteringWord)).ToList().ForEach(i => _ViewList.Remove(i));

            // 一致してビューから欠けた要素を追加する。
            _OriginalList.Where(i => ContainsAction(i, FilteringWord)).Where(i => !_ViewList.Contains(i)).ToList().ForEach(i => _ViewList.Add(i));
        }

        private Func<T, string, bool> ContainsAction { get; }
    }
}
