/*
 * Checks only the format of a read code: twenty digits, or five dash-joined groups of four digits;
 * anything else, such as nineteen digits, returns false.
 */
using System.Text.RegularExpressions;

namespace Umbrella.Common.Util
{
    public static class LightSolutionUtil
    {
        // LightSolutionの読み取りコードの解析
        //   参照先
        //     32010 32210 3FU0H00 3BSFc00 覗き見防止シート 幅20（角丸）-5 21773303
        //   仕様
        //     20桁入力時 0100 - 2117 - 7303 - 2177 - 3303

        public static bool AnalysisCodeData(string strCode)
        {
            var m = Regex.Match(strCode, "^[0-9]{20}$|^[0-9]{4}-[0-9]{4}-[0-9]{4}-[0-9]{4}-[0-9]{4}$");
            if ( m.Success )
                return true;
            else
                return false;
        }

    }
}
