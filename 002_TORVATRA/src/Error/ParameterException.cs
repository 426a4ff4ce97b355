using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 外部引数のパラメータが不正の場合の例外クラス
    /// </summary>
    public class ParameterException : CommonError, IArgumentError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">不正であるパラメータ名</param>
        /// <param name="parameterNumber">不正であるパラメータ引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterException(string parameterName, int parameterNumber, Exception innerException, MajorCode major, MinorCode minor, ProcessType process, CommonType type, object added0 = null, object added1 = null)
            : base(parameterName + "Argument Assert.", innerException, major, minor, process, parameterNumber * 100 + (int)type, added0, added1)
        {
            // The error number is parameterNumber*100 plus the CommonType value, as in
            // ArgumentAssert, so parameter 3 with type value 15 gives 315. The parameter name and
            // number are exposed as ArgumentName and ArgumentNumber.
            this.ArgumentName = parameterName;
            this.ArgumentNumber = parameterNumber;
            this.Type = type;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">不正であるパラメータ名</param>
        /// <param name="parameterNumber">不正であるパラメータの引数番端</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterException(string parameterName, int parameterNumber, MajorCode major, MinorCode minor, ProcessType process, CommonType type, object added0 = null, object added1 = null)
            : base(parameterName + "Argument Assert.", major, minor, process, parameterNumber * 100 + (int)type, added0, added1)
        {
            // Same numbering and stored values as above, without an inner exception.
            this.ArgumentName = parameterName;
            this.ArgumentNumber = parameterNumber;
            this.Type = type;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">不正であるパラメータ名</param>
        /// <param name="parameterNumber">不正であるパラメータ引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterException(string parameterName, int parameterNumber, Exception innerException, ErrorCodesAndType errorType, CommonType type, object added0 = null, object added1 = null)
            : base(parameterName + "Argument Assert.", innerException, errorType, parameterNumber * 100 + (int)type, added0, added1)
        {
            // Major, minor and process come from errorType, which is read in the initializer and
            // must not be null.
            this.ArgumentName = parameterName;
            this.ArgumentNumber = parameterNumber;
            this.Type = type;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">不正であるパラメータ名</param>
        /// <param name="parameterNumber">不正であるパラメータの引数番端</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterException(string parameterName, int parameterNumber, ErrorCodesAndType errorType, CommonType type, object added0 = null, object added1 = null)
            : base(parameterName + "Argument Assert.", errorType, parameterNumber * 100 + (int)type, added0, added1)
        {
            // Same as above, without an inner exception. Type returns the CommonType given here.
            this.ArgumentName = parameterName;
            this.ArgumentNumber = parameterNumber;
            this.Type = type;
        }

        /// <summary>
        /// 不正であるパラメータ名
        /// </summary>
        public string ArgumentName { get; private set; }

        /// <summary>
        /// 不正であるパラメータ引数番端
        /// </summary>
        public int ArgumentNumber { get; private set; }

        /// <summary>
        /// 定形エラー識別コード
        /// </summary>
        public CommonType Type { get; private set; }
    }
}
