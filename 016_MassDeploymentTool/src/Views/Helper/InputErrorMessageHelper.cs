/*
 * Builds an error message from the generic Resources text followed by one " - item" line per
 * error.
 */
using System.Collections.Generic;

using MassDeploymentTool.Properties;

namespace MassDeploymentTool.Views.Helper
{
    /// <summary>
    /// エラーメッセージを生成するヘルパです。
    /// </summary>
    public static class InputErrorMessageHelper
    {
        /// <summary>
        /// エラーメッセージを生成します。
        /// </summary>
        /// <param name="errors">エラーリスト</param>
        /// <returns>エラーメッセージ</returns>
        public static string GetMessage(List<string> errors)
        {
            string message = Resources.GENERIC_ERROR_MESSAGE;

            if (errors != null)
            {
                errors.ForEach(err =>
                {
                    // E.g. ["A","B"] gives generic + NewLine + " - A" + NewLine + " - B"; a null
                    // list gives the generic text alone.
                    message += System.Environment.NewLine + " - " + err;
                });
            }
            return message;
        }

        public static string GetMessage(string error)
        {
            // A null or empty error adds no line.
            return Resources.GENERIC_ERROR_MESSAGE + (string.IsNullOrEmpty(error) ? "" : System.Environment.NewLine + " - " + error);
        }
    }
}
