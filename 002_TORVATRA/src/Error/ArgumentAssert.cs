using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 変数の値が不正の場合の例外クラス
    /// </summary>
    public class ArgumentAssert : CommonError, IArgumentError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">不正である値の変数名</param>
        /// <param name="argumentNumber">不正である値の変数引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentAssert(string argumentName, int argumentNumber, Exception innerException, MajorCode major, MinorCode minor, ProcessType process, CommonType type, object added0 = null, object added1 = null)
            : base(argumentName + "Argument Assert.", innerException, major, minor, process, argumentNumber * 100 + (int)type, added0, added1)
        {
            // The error number is argumentNumber*100 plus the CommonType value. For type values
            // below 100 the position sits in the hundreds and the type in the last two digits, so
            // argument 2 with type value 5 gives 205. The message is the name followed directly by
            // "Argument Assert." with no space, as in "positionArgument Assert.".
            this.ArgumentName = argumentName;
            this.ArgumentNumber = argumentNumber;
            this.Type = type;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">不正である値の変数名</param>
        /// <param name="argumentNumber">不正である値の変数引数番端</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentAssert(string argumentName, int argumentNumber, MajorCode major, MinorCode minor, ProcessType process, CommonType type, object added0 = null, object added1 = null)
            : base(argumentName + "Argument Assert.", major, minor, process, argumentNumber * 100 + (int)type, added0, added1)
        {
            // Same numbering and message as above, without an inner exception.
            this.ArgumentName = argumentName;
            this.ArgumentNumber = argumentNumber;
            this.Type = type;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">不正である値の変数名</param>
        /// <param name="argumentNumber">不正である値の変数引数番端</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentAssert(string argumentName, int argumentNumber, Exception innerException, ErrorCodesAndType errorType, CommonType type, object added0 = null, object added1 = null)
            : base(argumentName + "Argument Assert.", innerException, errorType, argumentNumber * 100 + (int)type, added0, added1)
        {
            // Major, minor and process are read from errorType in the initializer, before this
            // body runs. A null errorType therefore throws NullReferenceException instead of this
            // error.
            this.ArgumentName = argumentName;
            this.ArgumentNumber = argumentNumber;
            this.Type = type;
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="argumentName">不正である値の変数名</param>
        /// <param name="argumentNumber">不正である値の変数引数番端</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="type">定形エラー識別コード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public ArgumentAssert(string argumentName, int argumentNumber, ErrorCodesAndType errorType, CommonType type, object added0 = null, object added1 = null)
            : base(argumentName + "Argument Assert.", errorType, argumentNumber * 100 + (int)type, added0, added1)
        {
            // Same as above, without an inner exception. Type keeps the given CommonType, so
            // handlers can read it back without splitting the number.
            this.ArgumentName = argumentName;
            this.ArgumentNumber = argumentNumber;
            this.Type = type;
        }

        /// <summary>
        /// 不正である値の変数名
        /// </summary>
        public string ArgumentName { get; private set; }

        /// <summary>
        /// 不正である値の変数引数番端
        /// </summary>
        public int ArgumentNumber { get; private set; }

        /// <summary>
        /// 定形エラー識別コード
        /// </summary>
        public CommonType Type { get; private set; }
    }
}
