/*
 * Classifies a user-agent string into a browser kind and version and condenses it into a short
 * Code. The constructor tests fixed tokens in a set order, the first match wins, and the version
 * is the text after the token up to a terminator. Initialize stores one result in the static
 * Instance, which CommonError.DisplayMessage reads. Strings with any of several mobile or
 * other-browser tokens skip classification and keep the kind Other, whose Code is the raw user
 * agent.
 */
using System;

namespace TORVATRA.Environment
{
    /// <summary>
    /// ブラウザ情報
    /// </summary>
    public class BrowserVersion
    {
        /// <summary>
        /// ブラウザの種別定義
        /// </summary>
        public enum BrowserType
        {
            /// <summary>
            /// These numbers become the first segment of Code.
            /// </summary>
            IE = 1,
            Chrome = 2,
            Firefox = 3,
            Safari = 4,
            Other = 9
        }

        // バージョン情報
        public static BrowserVersion Instance { get; private set; }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="userAgent">ユーザエージェント</param>
        public static void Initialize(string userAgent)
        {
            // A later call replaces the shared instance for all readers.
            Instance = new Environment.BrowserVersion(userAgent);
        }

        /// <summary>
        /// ブラウザ種別
        /// </summary>
        public BrowserVersion.BrowserType BrowserTypeValue { get; private set; }

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// プラットフォームの情報
        /// </summary>
        public bool isWOW64 { get; private set; }

        /// <summary>
        /// ブラウザの情報
        /// </summary>
        public bool is64bitBrowser { get; private set; }

        /// <summary>
        /// コード
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// ユーザーエージェント
        /// </summary>
        public string UserAgent { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="userAgent">ユーザエージェント</param>
        public BrowserVersion(string userAgent)
        {
            this.UserAgent = userAgent;
            this.BrowserTypeValue = BrowserVersion.BrowserType.Other;
            if (string.IsNullOrWhiteSpace(this.UserAgent))
            {
                // Null or whitespace input leaves UserAgent empty and Code "unknown"; Version
                // stays null and both flags stay false.
                this.UserAgent = "";
                this.Code      = "unknown";
                return;
            }

            int argIndex;
            // Any of these tokens stops classification and leaves the kind Other. The trailing
            // space in "Android " is part of the match.
            bool hit_smartphone =
                (userAgent.IndexOf("Vivaldi")   != -1) || // Vivaldi
                (userAgent.IndexOf("OPR")       != -1) || // Opera
                (userAgent.IndexOf("Opera")     != -1) || // Opera
                (userAgent.IndexOf("iPhone")    != -1) || // iPhone
                (userAgent.IndexOf("iPad")      != -1) || // iPad
                (userAgent.IndexOf("Android ")  != -1);   // Androidタブレット
            if (!hit_smartphone)
            {
                // Microsoft Edge
                if ((argIndex = userAgent.IndexOf("Edge/")) != -1)
                {
                    // Edge is recorded under the IE kind, so its Code begins with 1.
                    this.BrowserTypeValue = BrowserVersion.BrowserType.IE;
                    this.Version = userAgent.Substring(argIndex + 5);
                    int argArrowIndex = this.Version.IndexOf(' ');
                    // The version runs from just after the five-character token to the next space,
                    // or to the end; "Edge/18.17763 X" gives "18.17763".
                    this.Version = this.Version.Substring(0, (argArrowIndex == -1) ? this.Version.Length : argArrowIndex);
                }
                // IE
                else if ((argIndex = userAgent.IndexOf("MSIE ")) != -1)
                {
                    this.BrowserTypeValue = BrowserVersion.BrowserType.IE;
                    this.Version = userAgent.Substring(argIndex + 5);
                    int argArrowIndex = this.Version.IndexOf(';');
                    // For MSIE the version ends at the semicolon: "MSIE 10.0; Windows" gives
                    // "10.0".
                    this.Version = this.Version.Substring(0, (argArrowIndex == -1) ? this.Version.Length : argArrowIndex);
                }
                // GoogleChrome
                else if ((argIndex = userAgent.IndexOf("Chrome/")) != -1)
                {
                    // Chrome/ is tested before Safari/, so a string that contains both tokens is
                    // classed as Chrome.
                    this.BrowserTypeValue = BrowserVersion.BrowserType.Chrome;
                    this.Version = userAgent.Substring(argIndex + 7);
                    int argArrowIndex = this.Version.IndexOf(' ');
                    this.Version = this.Version.Substring(0, (argArrowIndex == -1) ? this.Version.Length : argArrowIndex);
                }
                // Safari 
                else if ((argIndex = userAgent.IndexOf("Safari/")) != -1)
                {
                    // Reached only when Chrome/ is absent; "Safari/604.1" gives "604.1".
                    this.BrowserTypeValue = BrowserVersion.BrowserType.Safari;
                    this.Version = userAgent.Substring(argIndex + 7);
                    int argArrowIndex = this.Version.IndexOf(' ');
                    this.Version = this.Version.Substring(0, (argArrowIndex == -1) ? this.Version.Length : argArrowIndex);
                }
                // Firefox
                else if ((argIndex = userAgent.IndexOf("Firefox/")) != -1)
                {
                    this.BrowserTypeValue = BrowserVersion.BrowserType.Firefox;
                    this.Version = userAgent.Substring(argIndex + 8);
                    int argArrowIndex = this.Version.IndexOf(' ');
                    this.Version = this.Version.Substring(0, (argArrowIndex == -1) ? this.Version.Length : argArrowIndex);
                }
                // IE(>IE11) 
                else if ((argIndex = userAgent.IndexOf("like Gecko")) != -1)
                {
                    // This is the fallback for "like Gecko" strings without the earlier tokens.
                    // The version runs from "rv:" to ")", so "rv:11.0) like Gecko" gives "11.0".
                    // Without "rv:" the Version stays null, and string.Format prints it as empty,
                    // giving a Code such as "1--11".
                    this.BrowserTypeValue = BrowserVersion.BrowserType.IE;
                    argIndex = userAgent.IndexOf("rv:");
                    if (argIndex != -1)
                    {
                        this.Version = userAgent.Substring(argIndex + 3);
                        int argArrowIndex = this.Version.IndexOf(')');
                        this.Version = this.Version.Substring(0, (argArrowIndex == -1) ? this.Version.Length : argArrowIndex);
                    }
                }
            }

            // Both flags are read from the whole string even when the kind stays Other.
            this.isWOW64 = (userAgent.IndexOf("WOW64") != -1);
            this.is64bitBrowser = (userAgent.IndexOf("x64") != -1);

            if (this.BrowserTypeValue == BrowserVersion.BrowserType.Other)
            {
                this.Code = this.UserAgent;
            }
            else
            {
                // Chrome "90.0" with WOW64 and without x64 gives "2-90.0-21"; in the last two
                // digits, 2 means the token is present and 1 means it is absent.
                this.Code = string.Format("{0}-{1}-{2}{3}", (uint)this.BrowserTypeValue, this.Version, this.isWOW64 ? '2' : '1', this.is64bitBrowser ? '2' : '1');
            }
        }
    }
}
