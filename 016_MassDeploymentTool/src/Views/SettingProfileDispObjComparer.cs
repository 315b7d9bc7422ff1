namespace MassDeploymentTool.Views {
  using System;
  using System.Collections;
  using System.ComponentModel;
  using MassDeploymentTool.Models;
  using MassDeploymentTool.ViewModels;

  /// <summary>
  /// 端末検出モードで検出した端末リストデータの一つをソートする比較アルゴリズムのスーパークラス
  /// </summary>
  public abstract class SettingProfileDispObjComparer : IComparer {
    private readonly ListSortDirection _direction;

    /// <summary>
    /// コンストラクタ内で Instance 用のフィールドを初期化
    /// </summary>
    /// <param name="direction">ソート方向</param>
    protected SettingProfileDispObjComparer(ListSortDirection direction) {
      this._direction = direction;
    }

    /// <summary>
    /// 個々の Comparer 用の比較関数。
    /// 降順か昇順かはこのクラスで決めるが、
    /// 具体的にどの要素を比較するのかは、本メソッドのサブクラスの実装に依存する。
    /// </summary>
    /// <param name="obj1"></param>
    /// <param name="obj2"></param>
    protected abstract int CompareSettingProfileDispObj(SettingProfileDispObj obj1, SettingProfileDispObj obj2);

    /// <summary>
    /// 端末検出モードで検出した端末リストデータの一つの比較結果を返します。
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public int Compare(object x, object y) {
      // The `as` casts pass null for any other type, so each subclass decides how null is handled.
      var result = this.CompareSettingProfileDispObj(x as SettingProfileDispObj, y as SettingProfileDispObj);
      // Descending simply negates the subclass result.
      return this._direction == ListSortDirection.Descending ? -result : result;
    }
  }

  /// <summary>
  /// 端末検出モードで検出した端末リストデータの IP アドレスでソートする比較アルゴリズム
  /// </summary>
  public class SettingProfileDispObjIpAddressComparer : SettingProfileDispObjComparer {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="direction">ソート方向</param>
    public SettingProfileDispObjIpAddressComparer(ListSortDirection direction) : base(direction) {
    }

    /// <summary>
    /// SettingProfileDispObj の IP アドレスを比較する
    /// </summary>
    /// <param name="obj1"></param>
    /// <param name="obj2"></param>
    protected override int CompareSettingProfileDispObj(SettingProfileDispObj obj1, SettingProfileDispObj obj2) {
      // A text comparison under the invariant culture, so the order doesn't change with the UI
      // language.
      return string.Compare(obj1.GetIPAddressOrUSBForSorting(), obj2.GetIPAddressOrUSBForSorting(), StringComparison.InvariantCulture);
    }
  }

  /// <summary>
  /// 端末検出モードで検出した端末リストデータのご注意が必要カテゴリでソートする比較アルゴリズム
  /// </summary>
  public class SettingProfileDispObjNotificationComparer : SettingProfileDispObjComparer {
    private readonly IMode _mode;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="mode">モード</param>
    /// <param name="direction">ソート方向</param>
    public SettingProfileDispObjNotificationComparer(IMode mode, ListSortDirection direction) : base(direction) {
      // The mode is stored as given and may be null.
      this._mode = mode;
    }

    /// <summary>
    /// SettingProfileDispObj のご注意が必要カテゴリを比較する
    /// </summary>
    /// <param name="obj1"></param>
    /// <param name="obj2"></param>
    protected override int CompareSettingProfileDispObj(SettingProfileDispObj obj1, SettingProfileDispObj obj2) {
      if (obj1 is null)
        throw new ArgumentNullException(nameof(obj1));
      if (obj2 is null)
        throw new ArgumentNullException(nameof(obj2));
      // The operands are reversed, so with Ascending, larger notification values come first.
      return obj2.Notification.Value.GetDeviceNotification(this._mode).CompareTo(obj1.Notification.Value.GetDeviceNotification(this._mode));
    }
  }
}
