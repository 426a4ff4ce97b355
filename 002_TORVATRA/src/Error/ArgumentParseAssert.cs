using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 変数のパースが失敗した場合の例外クラス
    /// </summary>
    public class ArgumentParseAssert : CommonError, IArgumentError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">パース失敗する値の変数名</param>
        /// <param name="argumentNumber">パース失敗する値の変数引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentParseAssert(string argumentName, int argumentNumber, Exception innerException, MajorCode major, MinorCode minor, ProcessType process, object added0 = null, object added1 = null)
            : base(argumentName + "Argument Parse Failed.", innerException, major, minor, process, argumentNumber * 100 + 5, added0, added1)
        {
            // The error number is argumentNumber*100+5, so argument 3 gives 305. Both constructors
            // take an inner exception, so the original parse error stays attached as
            // InnerException.
            this.ArgumentName   = argumentName;
            this.ArgumentNumber = argumentNumber;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">パース失敗する値の変数名</param>
        /// <param name="argumentNumber">パース失敗する値の変数引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentParseAssert(string argumentName, int argumentNumber, Exception innerException, ErrorCodesAndType errorType, object added0 = null, object added1 = null)
            : base(argumentName + "Argument Parse Failed.", innerException, errorType, argumentNumber * 100 + 5, added0, added1)
        {
            // Same numbering as above, with major, minor and process taken from errorType, which
            // must not be null.
            this.ArgumentName   = argumentName;
            this.ArgumentNumber = argumentNumber;
        }

        /// <summary>
        /// パース失敗する値の変数名
        /// </summary>
        public string ArgumentName { get; private set; }

        /// <summary>
        /// パース失敗する値の変数引数番端
        /// </summary>
        public int ArgumentNumber { get; private set; }

        /// <summary>
        /// 定形エラー識別コード
        /// </summary>
        public CommonType Type { get { return CommonType.ArgumentParse; } }
    }
}
