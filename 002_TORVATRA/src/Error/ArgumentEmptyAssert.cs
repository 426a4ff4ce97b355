using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 変数が空の場合の例外クラス
    /// </summary>
    public class ArgumentEmptyAssert : CommonError, IArgumentError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">空の値の変数名</param>
        /// <param name="argumentNumber">空の値の変数引数番端</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentEmptyAssert(string argumentName, int argumentNumber, MajorCode major, MinorCode minor, ProcessType process, object added0 = null, object added1 = null)
            : base(argumentName + "Argument is empty.", major, minor, process, argumentNumber * 100 + 2, added0, added1)
        {
            // The error number is argumentNumber*100+2, so argument 1 gives 102, shown as "-0102"
            // in Code. The message is the name followed directly by "Argument is empty.".
            this.ArgumentName   = argumentName;
            this.ArgumentNumber = argumentNumber;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">空の値の変数名</param>
        /// <param name="argumentNumber">空の値の変数引数番端</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentEmptyAssert(string argumentName, int argumentNumber, ErrorCodesAndType errorType, object added0 = null, object added1 = null)
            : base(argumentName + "Argument is empty.", errorType, argumentNumber * 100 + 2, added0, added1)
        {
            // Same numbering as above. errorType is dereferenced in the initializer, so it must
            // not be null.
            this.ArgumentName   = argumentName;
            this.ArgumentNumber = argumentNumber;
        }

        /// <summary>
        /// 空の値の変数名
        /// </summary>
        public string ArgumentName { get; private set; }

        /// <summary>
        /// 空の値の変数引数番端
        /// </summary>
        public int ArgumentNumber { get; private set; }

        /// <summary>
        /// 定形エラー識別コード
        /// </summary>
        public CommonType Type { get { return CommonType.ArgumentEmpty; } }
    }
}
