using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 外部引数の値のパースが失敗した場合の例外クラス
    /// <para> 外部引数はクエリがメインのため、
    /// パース失敗の要因は、ユーザが意図的に書き換えた場合など
    /// のケースを考えて利用するように</para>
    /// </summary>
    public class ParameterParseFailed : CommonError, IParameterError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">パース失敗する値のパラメータ名</param>
        /// <param name="parameterNumber">パース失敗する値のパラメータ引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterParseFailed(string parameterName, int parameterNumber, Exception innerException, MajorCode major, MinorCode minor, ProcessType process, object added0 = null, object added1 = null)
            : base(parameterName + "Argument Parse Failed.", innerException, major, minor, process, parameterNumber * 100 + 15, added0, added1)
        {
            // The error number is parameterNumber*100+15, so parameter 1 gives 115. Both
            // constructors take an inner exception, so the failed parse stays attached as
            // InnerException.
            this.ParameterName   = parameterName;
            this.ParameterNumber = parameterNumber;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="parameterName">パース失敗する値のパラメータ名</param>
        /// <param name="parameterNumber">パース失敗する値のパラメータ引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ParameterParseFailed(string parameterName, int parameterNumber, Exception innerException, ErrorCodesAndType errorType, object added0 = null, object added1 = null)
            : base(parameterName + "Argument Parse Failed.", innerException, errorType, parameterNumber * 100 + 15, added0, added1)
        {
            // Same numbering as above, with major, minor and process taken from errorType, which
            // must not be null.
            this.ParameterName   = parameterName;
            this.ParameterNumber = parameterNumber;
        }

        /// <summary>
        /// パース失敗する値のパラメータ名
        /// </summary>
        public string ParameterName { get; private set; }

        /// <summary>
        /// パース失敗する値のパラメータ引数番端
        /// </summary>
        public int ParameterNumber { get; private set; }

        /// <summary>
        /// 定形エラー識別コード
        /// </summary>
        public CommonType Type { get { return CommonType.ArgumentParse; } }
    }
}
