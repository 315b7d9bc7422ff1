/*
 * Defines a ReactiveProperty subclass that carries validation limits and error state alongside its
 * value, and the IReactivePropertyForConfiguration interface through which a configuration screen
 * reads them. The class adds no logic: every member is a plain auto-property, so any checking
 * against these limits happens elsewhere.
 */
using System.ComponentModel.DataAnnotations;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

namespace UmbrellaUIModules.ApplicationSettings.Models
{
    /// <summary>
    /// Both constructors pass straight to ReactiveProperty; the parameterless one leaves the value
    /// at the base default.
    /// </summary>
    public class ReactivePropertyForConfiguration<T> : ReactiveProperty<T>, IReactivePropertyForConfiguration
    {
        public ReactivePropertyForConfiguration()
        { }

        public ReactivePropertyForConfiguration(T initialValue)
            : base(initialValue)
        { }

        /// <summary>
        /// Starts as true, so a newly created property reports an error until some code clears the
        /// flag.
        /// </summary>
        public bool ConfigurationHasError { get; set; } = true;

        public int ConfigurationResultCode
        {
            get;
            set;
        }
        
        /// <summary>
        /// バリデーションの文字列の最大値
        /// </summary>
        public int MaxLength { get;  }

        /// <summary>
        /// バリデーションの文字列の最小値
        /// </summary>
        public int MinLength { get;  }

        /// <summary>
        /// バリデーションの数値の最大値
        /// </summary>
        public int MaxValue { get; set; }

        /// <summary>
        /// バリデーションの数値の最小値
        /// </summary>
        public int MinValue { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Lets code handle configuration properties of any value type T in the same way, reading and
    /// setting the error state and limits without knowing T.
    /// </summary>
    public interface IReactivePropertyForConfiguration
    {
        /// <summary>
        /// Validationが失敗しているかの判定用
        /// </summary>
        public bool ConfigurationHasError { get; set; }

        /// <summary>
        /// 結果コード
        /// </summary>
        public int ConfigurationResultCode { get; set; }
        
        /// <summary>
        /// バリデーションの文字列の最大値
        /// </summary>
        public int MaxLength { get;  }

        /// <summary>
        /// バリデーションの文字列の最小値
        /// </summary>
        public int MinLength { get;  }

        /// <summary>
        /// バリデーションの数値の最大値
        /// </summary>
        public int MaxValue { get; set; }

        /// <summary>
        /// バリデーションの数値の最小値
        /// </summary>
        public int MinValue { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
