using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 外部引数のパラメータが空の場合の例外クラス
    /// </summary>
    public class ParameterEmptyException : CommonError, IParameterError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">空の値となったパラメータ名</param>
        /// <param name="parameterNumber">空の値となったパラメータ引数番端</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterEmptyException(string parameterName, int parameterNumber, MajorCode major, MinorCode minor, ProcessType process, object added0 = null, object added1 = null)
            : base(parameterName + "Parameter is empty.", major, minor, process, parameterNumber * 100 + 12, added0, added1)
        {
            // The error number is parameterNumber*100+12, so parameter 1 gives 112 and parameter 0
            // gives 12, shown as "-0012". The last two digits set these apart from the argument
            // errors with the same position.
            this.ParameterName   = parameterName;
            this.ParameterNumber = parameterNumber;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">空の値となったパラメータ名</param>
        /// <param name="parameterNumber">空の値となったパラメータ引数番端</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterEmptyException(string parameterName, int parameterNumber, ErrorCodesAndType errorType, object added0 = null, object added1 = null)
            : base(parameterName + "Parameter is empty.", errorType, parameterNumber * 100 + 12, added0, added1)
        {
            // Same numbering as above, with the first three code parts taken from errorType, which
            // must not be null.
            this.ParameterName   = parameterName;
            this.ParameterNumber = parameterNumber;
        }

        /// <summary>
        /// 空の値となったパラメータ名
        /// </summary>
        public string ParameterName { get; private set; }

        /// <summary>
        /// 空の値となったパラメータ引数番端
        /// </summary>
        public int ParameterNumber { get; private set; }

        /// <summary>
        /// 定形エラー識別コード
        /// </summary>
        public CommonType Type { get { return CommonType.ParameterEmpty; } }
    }
}
