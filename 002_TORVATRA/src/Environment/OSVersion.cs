using System;

namespace TORVATRA.Environment
{
    /// <summary>
    /// ＯＳ情報
    /// </summary>
    public class OSVersion
    {
        /// <summary>
        /// ＯＳの種別定義
        /// </summary>
        public enum Type
        {
	        /// <summary>
	        /// These values become the first field of Code.
	        /// </summary>
	        Windows = 1,
	        Mac = 2 
        }

        // バージョン情報
        public static OSVersion Instance { get; private set; }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="type">OS種別</param>
        /// <param name="major">OSのメジャーバージョン</param>
        /// <param name="minor">OSのマイナーバージョン</param>
        /// <param name="build">OSのビルドバージョン</param>
        public static void Initialize(OSVersion.Type type, int major, int minor, int build)
        {
            // Replaces the shared instance. Until this runs, Instance is null and error messages
            // leave out the OS part.
            Instance = new OSVersion(type, major, minor, build);
        }

        /// <summary>
        /// OS種別
        /// </summary>
        public OSVersion.Type OSValue { get; private set; }

        /// <summary>
        /// OSのメジャーバージョン
        /// </summary>
        public int MajorNumber { get; private set; }

        /// <summary>
        /// OSのマイナーバージョン
        /// </summary>
        public int MinorNumber { get; private set; }

        /// <summary>
        /// OSのビルドバージョン
        /// </summary>
        public int BuildNumber { get; private set; }

        /// <summary>
        /// コード
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="type">OS種別</param>
        /// <param name="major">OSのメジャーバージョン</param>
        /// <param name="minor">OSのマイナーバージョン</param>
        /// <param name="build">OSのビルドバージョン</param>
        public OSVersion(OSVersion.Type type, int major, int minor, int build)
        {
            this.OSValue      = type;
            this.MajorNumber = major;
            this.MinorNumber = minor;
            this.BuildNumber = build;
            // For example, Windows 6.1 build 7601 gives "1-6-1-7601". The numbers are not padded,
            // so the fields vary in width.
            this.Code        = string.Format("{0}-{1}-{2}-{3}", (uint)this.OSValue, this.MajorNumber, this.MinorNumber, this.BuildNumber);
        }
    }
}
