using System;
using System.Windows;
using UmbrellaUIModules.Common.UserControls;

namespace UmbrellaUIModules.Common.Services;

/// <summary>
/// Selects how the message is styled.
/// </summary>
public enum MessageType
{
    Information, //! 情報
    Confirm, //! 確認
    Caution, //! 注意
    Progress, //! 処理中
    Complete, //! 終了
    // the name the mass deployment tool (016) gives the caution shown for errors
    Error = Caution
}
