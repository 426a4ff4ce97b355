/*
 * Records which application build, launch mode, service and language are running and condenses
 * them into a Code. Initialize builds one instance into the static Instance, and
 * CommonError.DisplayMessage appends that Code to each error text it formats. All values are fixed
 * at construction through private setters.
 */
using System;

namespace TORVATRA.Environment
{
    /// <summary>
    /// サービスコード
    /// </summary>
    public class ServiceCode
    {
        /// <summary>
        /// アプリケーションタイプ定義
        /// </summary>
        public enum AppType
        {
            /// <summary>
            /// Each enum's numeric value becomes one digit of Code, so renumbering a member changes
            /// the codes it produces.
            /// </summary>
            Silverlight4 = 4,
            Silverlight5 = 5,
            WinStoreApp = 2
        }

        /// <summary>
        /// 実行タイプ定義
        /// </summary>
        public enum RunType
        {
            Browser = 1,
            Install = 2
        }

        /// <summary>
        /// サービスタイプ定義
        /// </summary>
        public enum ServiceType
        {
            /// <summary>
            /// Every member here is a single digit. A value of 10 or more would lengthen the
            /// prefix, and its digits would no longer map one per field.
            /// </summary>
            TORVATRA = 1,
            DMMRC = 2,
            LOD = 3,
            DMMCRM = 4,
            Nifty = 5,
            TELMETIA = 6,
            NetTV = 7,
            DMMCH = 8,
            R18COM = 9
        }

        /// <summary>
        /// 言語タイプ定義
        /// </summary>
        public enum Language
        {
            Japanese = 1,
            English = 2
        }
        /// <summary>
        /// Null until Initialize runs; CommonError.DisplayMessage checks for null and then omits
        /// the service code.
        /// </summary>
        public static ServiceCode Instance { get; private set; }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="appType">アプリケーションタイプ</param>
        /// <param name="runType">実行タイプ</param>
        /// <param name="serviceType">サービスタイプ</param>
        /// <param name="language">言語タイプ</param>
        /// <param name="applicationVersion">アプリケーションのバージョン</param>
        public static void Initialize(
            ServiceCode.AppType appType, 
            ServiceCode.RunType runType, 
            ServiceCode.ServiceType serviceType, 
            ServiceCode.Language language,
            string applicationVersion)
        {
            // A later call replaces the shared instance for every reader.
            Instance = new ServiceCode(appType, runType, serviceType, language, applicationVersion);
        }

        /// <summary>
        /// アプリケーションタイプ
        /// </summary>
        public ServiceCode.AppType AppTypeValue { get; private set; }
        
        /// <summary>
        /// 実行タイプ
        /// </summary>
        public ServiceCode.RunType RunTypeValue { get; private set; }

        /// <summary>
        /// サービスタイプ
        /// </summary>
        public ServiceCode.ServiceType ServiceTypeValue { get; private set; }

        /// <summary>
        /// 言語タイプ
        /// </summary>
        public ServiceCode.Language LangageValue { get; private set; }

        /// <summary>
        /// アプリケーションのバージョン
        /// </summary>
        public string ApplicationVersion { get; private set; }

        /// <summary>
        /// サービスコード
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="appType">アプリケーションタイプ</param>
        /// <param name="runType">実行タイプ</param>
        /// <param name="serviceType">サービスタイプ</param>
        /// <param name="language">言語タイプ</param>
        /// <param name="applicationVersion">アプリケーションのバージョン</param>
        public ServiceCode(
            ServiceCode.AppType appType, 
            ServiceCode.RunType runType, 
            ServiceCode.ServiceType serviceType, 
            ServiceCode.Language language,
            string applicationVersion)
        {
            this.AppTypeValue = appType;
            this.RunTypeValue = runType;
            this.ServiceTypeValue = serviceType;
            this.LangageValue = language;
            this.ApplicationVersion = applicationVersion;
            // The four numbers are joined with no separator, then the version follows a hyphen.
            // Silverlight5, Browser, TORVATRA, Japanese and "1.2.0" give "5111-1.2.0"; a null
            // version gives "5111-".
            this.Code = string.Format("{0}{1}{2}{3}-{4}",
                (uint)this.AppTypeValue,
                (uint)this.RunTypeValue,
                (uint)this.ServiceTypeValue,
                (uint)this.LangageValue,
                this.ApplicationVersion);
        }
    }
}
