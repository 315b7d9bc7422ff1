/*
 * A TextBlock subclass that redraws its Inlines from a bound InlineCollection, of the kind
 * StringListToInlinesConverter returns. All three dependency properties share one change handler.
 * That handler copies the runs of a newly set collection into the block's own Inlines.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MassDeploymentTool.View.AddDevice.RichTextBlock
{

    public class BindableRichTextBlock : TextBlock
    {
        //フィルタリング文字列用のDependencyProperty
        public static readonly DependencyProperty FilteringWordProperty =
            DependencyProperty.Register("DataContext.FilterText", typeof(string),
            typeof(BindableRichTextBlock),
            new UIPropertyMetadata(null, OnRichTextItemsChanged));

        // フィルタリングされるテキストを保持する依存関係プロパティ
        public static readonly DependencyProperty TargetTextProperty =
            DependencyProperty.Register("TargetText", typeof(string),
            typeof(BindableRichTextBlock),
            new UIPropertyMetadata(null, OnRichTextItemsChanged));

        // 色付き文字列（Inline）用のIEnumerableコレクションのDependencyProperty
        public static readonly DependencyProperty InlineCollectionProperty =
            DependencyProperty.RegisterAttached("InlineCollection", typeof(InlineCollection),
            typeof(BindableRichTextBlock),
            new UIPropertyMetadata(null, OnRichTextItemsChanged));

        //フィルタリング文字列（FilteringWord）
        public string FilteringWord
        {
            get { return (string)GetValue(FilteringWordProperty); }
            set { SetValue(FilteringWordProperty, value); }
        }

        // フィルタリングするテキストを保持するプロパティ
        public string TargetText
        {
            get { return (string)GetValue(TargetTextProperty); }
            set { SetValue(TargetTextProperty, value); }
        }

        // フィルタリング後の色付き文字列Inlineコレクション
        public InlineCollection InlineCollection
        {
            get { return (InlineCollection)GetValue(InlineCollectionProperty); }
        }

        //--- Private Method ---//
        private static void OnRichTextItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The sender is cast first but only used after the runs are collected; a sender of
            // another type leaves everything unchanged.
            var bindableRichTextBlock = sender as BindableRichTextBlock;

            //色付け結果InlineCollectionの取得
            var inlineCollection = e.NewValue as System.Windows.Documents.InlineCollection;
            // FilteringWord and TargetText carry strings, so their changes end here. Only a new
            // InlineCollection value reaches the redraw below, and a null one leaves the shown
            // text as it was.
            if (inlineCollection == null) { return; }
            var run_list = new List<Run>();
            // The runs are copied into a separate list before the block's Inlines are cleared and
            // refilled.
            foreach(var s in inlineCollection.Select(x => x as Run))
            {
                run_list.Add(s);
            }

            //バインド対象がBindableRichTextBlockで、InlineCollectionの取得が成功した場合は画面に表示する
            if (bindableRichTextBlock != null)
            {
                // Clearing first makes the new runs replace the previous highlighting instead of
                // being appended to it.
                bindableRichTextBlock.Inlines.Clear();
                bindableRichTextBlock.Inlines.AddRange(run_list);
            }
        }
    }
}
