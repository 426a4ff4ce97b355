/*
 * Base exception that carries a classified error code. Every constructor ends in one of two core
 * constructors, which differ only in whether an inner exception is passed on to System.Exception.
 * The other overloads either take a CommonType, whose numeric value becomes the error number, or
 * unpack an ErrorCodesAndType into major, minor and process. The core constructors store the parts
 * and build Code once. DisplayMessage later joins Code with the OS, browser and service codes and
 * the two state values into text for logs and screens.
 */
using System;

namespace TORVATRA.Error
{
    /// <summary>
    /// 共通エラークラス
    /// </summary>
    public class CommonError : System.Exception, IError
    {
        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="errorNumber">固有エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, Exception innerException, MajorCode major, MinorCode minor, ProcessType process, int errorNumber, object added0 = null, object added1 = null)
            : base(message, innerException)
        {
            // The ErrorCodesAndType overloads read its members while building these arguments, so
            // a null box throws NullReferenceException before this body runs.
            this.Major = major;
            this.Minor = minor;
            this.Process = process;
            this.ErrorNumber = errorNumber;
            this.Added0 = added0;
            this.Added1 = added1;
            // Code is major and minor unpadded, process padded to two digits, a hyphen, then the
            // error number padded to four. Values 2, 1, 5 and 101 give "2105-0101". Numbers above
            // 9999 print in full, and -1 prints as "-0001".
            this.Code = string.Format("{0}{1}{2:00}-{3:0000}", (int)this.Major, (int)this.Minor, (int)this.Process, this.ErrorNumber);
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="errorNumber">固有エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, MajorCode major, MinorCode minor, ProcessType process, int errorNumber, object added0 = null, object added1 = null)
            : base(message)
        {
            // This body matches the constructor above except for the missing inner exception, so a
            // change to the code layout must be made in both.
            this.Major = major;
            this.Minor = minor;
            this.Process = process;
            this.ErrorNumber = errorNumber;
            this.Added0 = added0;
            this.Added1 = added1;
            this.Code = string.Format("{0}{1}{2:00}-{3:0000}", (int)this.Major, (int)this.Minor, (int)this.Process, this.ErrorNumber);
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="common">定形エラー分類</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, Exception innerException, MajorCode major, MinorCode minor, ProcessType process, CommonType common, object added0 = null, object added1 = null)
            : this(message, innerException, major, minor, process, (int)common, added0, added1)
        {
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="major">大分類エラーコード</param>
        /// <param name="minor">中分類エラーコード</param>
        /// <param name="process">処理エラーコード</param>
        /// <param name="common">定形エラー分類</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, MajorCode major, MinorCode minor, ProcessType process, CommonType common, object added0 = null, object added1 = null)
            : this(message, major, minor, process, (int)common, added0, added1)
        {
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="errorNumber">固有エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, Exception innerException, ErrorCodesAndType errorType, int errorNumber, object added0 = null, object added1 = null)
            : this(message, innerException, errorType.Major, errorType.Minor, errorType.Process, errorNumber, added0, added1)
        {
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="errorNumber">固有エラーコード</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, ErrorCodesAndType errorType, int errorNumber, object added0 = null, object added1 = null)
            : this(message, errorType.Major, errorType.Minor, errorType.Process, errorNumber, added0, added1)
        {
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="common">定形エラー分類</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, ErrorCodesAndType errorType, CommonType common, object added0 = null, object added1 = null)
            : this(message, errorType.Major, errorType.Minor, errorType.Process, (int)common, added0, added1)
        {
        }

        /// <summary>
        /// 例外インスタンスを作成する
        /// </summary>
        /// <param name="message">アプリケーションに向けた表示（ログ）用メッセージ</param>
        /// <param name="innerException">発生例外</param>
        /// <param name="errorType">エラー種別ボックスクラス</param>
        /// <param name="common">定形エラー分類</param>
        /// <param name="added0">状態</param>
        /// <param name="added1">状態</param>
        public CommonError(string message, Exception innerException, ErrorCodesAndType errorType, CommonType common, object added0 = null, object added1 = null)
            : this(message, innerException, errorType.Major, errorType.Minor, errorType.Process, (int)common, added0, added1)
        {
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

        /// <summary>
        /// 固有エラーコード
        /// </summary>
        public int ErrorNumber { get; private set; }

        /// <summary>
        /// 状態
        /// </summary>
        public object Added0 { get; private set; }

        /// <summary>
        /// 状態
        /// </summary>
        public object Added1 { get; private set; }

        /// <summary>
        /// エラーコード
        /// </summary>
        public virtual string Code { get; private set; }

        /// <summary>
        /// 表示用メッセージ
        /// </summary>
        public String DisplayMessage
        {
            get
            {
                // The text is built on each read, so it reflects the environment singletons that
                // exist at that moment, not at construction.
                string message = "Error code:";
                // Each environment code appears only after its Initialize has run, followed by " :
                // ". With only the service set, the text starts "Error code:5111-1.2.0 : ".
                if ((Environment.OSVersion.Instance != null)) {
                    message += string.Format("{0} : ", Environment.OSVersion.Instance.Code);
                }
                if ((Environment.BrowserVersion.Instance != null)) {
                    message += string.Format("{0} : ", Environment.BrowserVersion.Instance.Code);
                }
                if ((Environment.ServiceCode.Instance != null)) {
                    message += string.Format("{0} : ", Environment.ServiceCode.Instance.Code);
                }
                 
                // The error's own Code ends the first line.
                message += string.Format("{0}\n", this.Code);

                if ((this.Added0 != null)) {
                    // An empty or whitespace-only string is shown as EMPTY so a blank value stays
                    // visible. Other values use ToString, and a null state adds no line.
                    if ((this.Added0 is string) && string.IsNullOrWhiteSpace((string)this.Added0))
                    {
                        message += string.Format("EMPTY\n");
                    } else
                    {
                        message += string.Format("{0}\n", this.Added0.ToString());
                    }
                }

                if ((this.Added1 != null)) {
                    // The second state value follows the same rule and prints after the first.
                    if (this.Added1 is string && string.IsNullOrWhiteSpace((string)this.Added1)) {
                        message += string.Format("EMPTY\n");
                    } else {
                        message += string.Format("{0}\n", this.Added1.ToString());
                    }
                }
                // With no environment set, Code "2105-0101" and Added0 "abc", the result is "Error
                // code:2105-0101\nabc\n".
                return message;
            }
        }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public virtual string InnerMessage
        {
            // Returns an empty string here; it is virtual so subclasses can supply their own text.
            get
            {
                // 空文字を返す
                return "";
            }
        }
    }
}
