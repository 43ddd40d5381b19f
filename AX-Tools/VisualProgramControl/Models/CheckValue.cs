/*
 * Validates a user-entered string against the limits of one setting and returns true when the
 * string is acceptable. Both public CheckInputValue overloads try the special-value list first.
 * Only when that list is empty do they fall back to a plain min/max range for TYPE_INT or
 * TYPE_DOUBLE, and every other type is rejected. The special list is split on '|' into tokens that
 * are either exact strings or 'min=max' ranges, and the first token that accepts the value wins.
 * Double checks also cap the number of digits after the decimal point, counted from the text by
 * GetDecimalPlaces.
 */
using VisualProgramControl.ViewModels;

namespace VisualProgramControl.Models
{
    /// <summary>
    /// 入力値のチェック
    /// </summary>
    public static class CheckValue
    {
        /// <summary>
        /// 入力値チェック用の特許値の区切り文字 "|" 
        /// </summary>
        static readonly char SpecialSplitValue = '|';

        /// <summary>
        /// 入力値チェック用の特許値の区切り文字 "=" 
        /// </summary>
        static readonly char RangeSplitValue = '=';

        /// <summary>
        /// 入力値のチェック(1セット)
        /// </summary>
        /// <param name="blockValue">XmlValueから持ってきたブロック値</param>
        /// <param name="value">調べる値</param>
        /// <returns>true:正常 false:異常</returns>
        public static bool CheckInputValue(BlockSettingValue blockValue,string value)
        {
            // 入力特許値に特許値が設定されている場合は、特許値範囲でチェック
            if (!string.IsNullOrEmpty(blockValue.InputSpecialValue))
            {
                // A non-empty special list replaces the MinValue/MaxValue range entirely, so a
                // value inside that range is still rejected unless some special token accepts it.
                return CheckInputValueSpecial(blockValue.ValueType, blockValue.InputSpecialValue,value);
            
            }

            // タイプがintの場合
            if (blockValue.ValueType == "TYPE_INT")
            {
                return CheckInputValueInt(blockValue.MinValue, blockValue.MaxValue, value);
            }

            // タイプがdoubleの場合
            if (blockValue.ValueType == "TYPE_DOUBLE")
            {
                // Unlike the string overload, the allowed number of decimal places comes from the
                // block's own Len rather than being derived from the min and max text.
                return CheckInputValueDouble(blockValue.MinValue, blockValue.MaxValue, value, blockValue.Len);
            }

            // 上記以外のタイプの場合は異常
            return false;
        }

        /// <summary>
        /// 入力値のチェック(1セット)
        /// </summary>
        /// <param name="valueType">TYPE_INT または TYPE_DOUBLE 文字列</param>
        /// <param name="value">調べる値</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <param name="special">入力特許値</param>
        /// <returns>true:正常 false:異常</returns>
        public static bool CheckInputValue(string valueType,string value,string min, string max, string special)
        {

            // 入力特許値に特許値が設定されている場合は、特許値範囲でチェック
            if (!string.IsNullOrEmpty(special))
            {
                return CheckInputValueSpecial(valueType, special, value);
            }

            // タイプがintの場合
            if (valueType == "TYPE_INT")
            {
                return CheckInputValueInt(min, max, value);
            }

            // タイプがdoubleの場合
            if (valueType == "TYPE_DOUBLE")
            {
                // 最小値と最大値から、小数点の位の最大値を取得する
                int len = GetMaxDecimalPlaces(min, max);

                // Example: min "0.5" and max "10.25" give len 2, so "3.125" is rejected even
                // though it lies inside the range.
                return CheckInputValueDouble(min, max, value, len);
            }

            // 上記以外のタイプの場合は異常
            return false;
        }

        /// <summary>
        /// 入力値のチェック(特殊値)
        /// </summary>
        /// <param name="valueType">TYPE_INT または TYPE_DOUBLE 文字列</param>
        /// <param name="specialValue">入力特許値</param>
        /// <param name="value">調べる値</param>
        /// <returns>true:正常 false:異常</returns>
        private static bool CheckInputValueSpecial(string valueType, string specialValue, string value) {

            // Example with valueType TYPE_INT, special "0|10=20" and value "15": token "0" is not
            // equal, token "10=20" gives min 10 and max 20, and 15 lies inside, so the result is
            // true.
            var values = specialValue.Split(SpecialSplitValue);
            foreach( var v in values ) {

                // "範囲" の文字列があるかどうかをチェック
                var targetIndex = v.IndexOf(RangeSplitValue);

                // "範囲" の文字列が無い場合は等しいかのみチェック
                if( 0 > targetIndex ) {
                    // Tokens without '=' match only by exact ordinal string equality, whatever
                    // valueType is, so "5" does not match "05" or "5.0".
                    if( v == value ) {
                        return true;
                    }
                    continue;
                }

                // "範囲" の文字列から前後の対象文字列を取得(最小値と最大値の取得)
                var min = v.Substring(0,targetIndex);
                // Only the first '=' splits the token. An empty or unparsable side makes the int
                // or double check fail for this token, and the loop moves on to the next token.
                var max = v.Substring(targetIndex+1);

                // 最小値と最大値から、小数点の位の最大値を取得する
                int len = GetMaxDecimalPlaces( min, max );

                // タイプがintの場合
                if( valueType == "TYPE_INT" ) {
                    if( CheckInputValueInt(min, max, value) ) {
                        return true;
                    }
                    continue;
                }

                // タイプがdoubleの場合
                if( valueType == "TYPE_DOUBLE" ) {
                    if( CheckInputValueDouble(min, max, value, len) ) {
                        return true;
                    }
                    continue;
                }
            }

            // Reached when no token accepts the value. This includes every range token when
            // valueType is neither TYPE_INT nor TYPE_DOUBLE.
            return false;
        }

        /// <summary>
        /// 入力値のチェック(int)
        /// </summary>
        /// <param name="minValue">最小値</param>
        /// <param name="maxValue">最大値</param>
        /// <param name="value">調べる値</param>
        /// <returns>true:正常 false:異常</returns>
        private static bool CheckInputValueInt(string minValue, string maxValue, string value)
        {
            int min;
            int max;
            int target;

            // 入力値が数値でない場合はfalse
            if (!int.TryParse(minValue, out min))
            {
                return false;
            }
            if (!int.TryParse(maxValue, out max))
            {
                return false;
            }
            // All three strings must parse as Int32. A decimal such as "1.0", or a number beyond
            // the Int32 range, fails here and yields false.
            if (!int.TryParse(value, out target))
            {
                return false;
            }

            // Both bounds are inclusive; if min is greater than max, no value can pass.
            if (min <= target && target <= max)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 入力値のチェック(double)
        /// </summary>
        /// <param name="minValue">最小値</param>
        /// <param name="maxValue">最大値</param>
        /// <param name="value">調べる値</param>
        /// <param name="defLen">小数以下の桁数</param>
        /// <returns>true:正常 false:異常</returns>
        private static bool CheckInputValueDouble(string minValue, string maxValue, string value, int defLen)
        {
            double min;
            double max;
            double target;
            int tLen;

            // 入力値が数値でない場合はfalse
            if (!double.TryParse(minValue, out min))
            {
                return false;
            }
            if (!double.TryParse(maxValue, out max))
            {
                return false;
            }
            if (!double.TryParse(value, out target))
            {
                return false;
            }

            // 小数以下の桁数を求める
            tLen = GetDecimalPlaces(value, false);

            if (min <= target && target <= max && tLen <= defLen)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 最大値と最小値の文字列表現された数値より、小数以下の桁数(最大値)を取得する
        /// </summary>
        /// <param name="minValue">最小値</param>
        /// <param name="maxValue">最大値</param>
        /// <returns>小数以下の桁数(最大値)</returns>
        public static int GetMaxDecimalPlaces(string minValue,string maxValue) {

            // The wider of the two bounds sets the limit, so a range written as "1=2.55" allows
            // two decimal places for every value checked against it.
            int len1 = GetDecimalPlaces(minValue, false);
            int len2 = GetDecimalPlaces(maxValue, false);
            if (len1 >= len2) return len1;
            return len2;
        }

        /// <summary>
        /// 小数以下の桁数を求める
        /// </summary>
        /// <param name="target">対象文字列</param>
        /// <param name="trimEndZeroFlg">文字列右に出現する0を除外後に、出現している0を除外するかどうかのフラグ</param>
        /// <returns>小数以下の桁数</returns>
        private static int GetDecimalPlaces(string target,bool trimEndZeroFlg)
        {
            // Null or empty text counts as zero decimal places. Every call shown passes false, so
            // trailing zeros are never trimmed.
            if (string.IsNullOrEmpty(target)) return 0;
            if (trimEndZeroFlg)
            {
                target = target.TrimEnd('0');
            }

            int length = target.IndexOf('.');

            // 単数の場合は0を返却
            if (length < 0) return 0;

            // 単数存在する場合は、小数以下の桁数をカウントして返却
            string num = target.Substring(length + 1);
            // Counts every character after the first '.', so "12.340" returns 3.
            return num.Length;
        }
    }
}
