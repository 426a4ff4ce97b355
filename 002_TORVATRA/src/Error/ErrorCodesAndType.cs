namespace TORVATRA.Error
{
    /// <summary>
    /// 例外に与えるエラーのIDを記録した変数のボックスクラス
    /// </summary>
    public class ErrorCodesAndType
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        public ErrorCodesAndType(MajorCode major, MinorCode minor, ProcessType process)
        {
            // Holds the three leading parts of an error code. The classes shown keep one static
            // instance each, so all their errors share the same major, minor and process values.
            this.Major   = major;
            this.Minor   = minor;
            this.Process = process;
        }

        /// <summary>
        /// 大分類エラーコード
        /// </summary>
        public MajorCode Major { get; private set; }

        /// <summary>
        /// 中分類エラーコード
        /// </summary>
        public MinorCode Minor { get; private set; }

        /// <summary>
        /// 処理エラーコード
        /// </summary>
        public ProcessType Process { get; private set; }
    }
}
