using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 変数がnullの場合の例外クラス
    /// </summary>
    public class ArgumentNullAssert : CommonError, IArgumentError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">Nullになった変数名</param>
        /// <param name="argumentNumber">Nullになった変数引数番端</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentNullAssert(string argumentName, int argumentNumber, MajorCode major, MinorCode minor, ProcessType process, object added0 = null, object added1 = null)
            : base(argumentName + "Argument is null.", major, minor, process, argumentNumber * 100 + 1, added0, added1)
        {
            // The error number is argumentNumber*100+1, so argument 0 gives 1, shown as "-0001" in
            // Code, and argument 2 gives 201.
            this.ArgumentName   = argumentName;
            this.ArgumentNumber = argumentNumber;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">Nullになった変数名</param>
        /// <param name="argumentNumber">Nullになった変数引数番端</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentNullAssert(string argumentName, int argumentNumber, ErrorCodesAndType errorType, object added0 = null, object added1 = null)
            : base(argumentName + "Argument is null.", errorType, argumentNumber * 100 + 1, added0, added1)
        {
            // Same numbering as above. errorType is read in the initializer, so passing null
            // throws NullReferenceException instead of this error.
            this.ArgumentName   = argumentName;
            this.ArgumentNumber = argumentNumber;
        }

        /// <summary>
        /// Nullになった変数名
        /// </summary>
        public string ArgumentName { get; private set; }

        /// <summary>
        /// Nullになった変数引数番端
        /// </summary>
        public int ArgumentNumber { get; private set; }

        /// <summary>
        /// 定形エラー識別コード
        /// </summary>
        public CommonType Type { get { return CommonType.ArgumentNull; } }
    }
}
