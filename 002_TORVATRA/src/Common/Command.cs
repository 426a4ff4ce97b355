/*
 * Wraps a delegate as an ICommand for binding: a constructor stores the action and a predicate,
 * CanExecute forwards to the predicate, and Execute runs the action. Execute catches every
 * exception the action throws and writes it to the class-wide logger instead of letting it escape.
 * The owner calls RaiseCanExecuteChanged whenever the predicate's inputs change, so listeners ask
 * CanExecute again.
 */
using System;
using System.Windows.Input;

namespace TORVATRA.Common
{
    /// <summary>
    /// コマンド
    /// </summary>
    public class Command : ICommand
    {
        // ログ
        private static TORVATRA.Log.Logger log = new TORVATRA.Log.Logger(typeof(Command));

        // エラータイプ
        private static Error.ErrorCodesAndType _errorType = new Error.ErrorCodesAndType(
            Error.MajorCode.Execute, 
            Error.MinorCode.Common, 
            Error.ProcessType.Command);

        // Executeイベントで実行させる処理
        private Action<object> _execute;

        // CanExecuteChangedイベントで呼び出されるメソッド
        private Func<object, bool> _canExecute;

        /// <summary>
        /// コマンドインスタンスを作成する
        /// </summary>
        /// <param name="execute">Executeイベントで呼び出されるメソッド</param>
        public Command(Action<object> execute)
        {
            if (execute == null)
            {
                // Argument numbers 0, 1 and 2 give error numbers 1, 101 and 201 (number × 100 +
                // 1), so the code shows which constructor and parameter was null.
                throw new Error.ArgumentNullAssert("execute", 0, _errorType);
            }

            _execute = execute;
            // Without a predicate the command is always enabled, and _canExecute is never left
            // null.
            _canExecute = (object o) =>
            {
                return true;
            };
        }

        /// <summary>
        /// コマンドインスタンスを作成する
        /// </summary>
        /// <param name="execute">Executeイベントで呼び出されるメソッド</param>
        /// <param name="canExecute">CanExecuteChangedイベントで呼び出されるメソッド</param>
        public Command(Action<object> execute, Func<object, bool> canExecute)
        {
            if (execute == null)
            {
                throw new Error.ArgumentNullAssert("execute", 1, _errorType);
            }

            if (canExecute == null)
            {
                throw new Error.ArgumentNullAssert("canExecute", 2, _errorType);
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// 可否判定
        /// </summary>
        /// <param name="parameter">受け渡し用</param>
        /// <returns parameter>可否をboolで返す</returns>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute.Invoke(parameter);
        }

        /// <summary>
        /// 処理の実行
        /// </summary>
        /// <param name="parameter">受け渡し用</param>
        public void Execute(object parameter)
        {
            if (_canExecute == null)
            {
                return;
            }
            
            // Execute does not evaluate the predicate itself. A failure in the action is logged
            // and swallowed, so the caller sees a normal return.
            try
            {
                _execute.Invoke(parameter);
            }
            catch (Error.CommonError err)
            {
                log.Error("操作例外キャッチ", err);
                // CommonError implements IError, so the call above already writes DisplayMessage;
                // this line adds it again as a separate timestamped entry.
                log.Error(err.DisplayMessage);
            }
            catch (Exception err)
            {
                log.Error("操作例外キャッチ", err);
            }
        }

        /// <summary>
        /// CanExecuteの制御
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Handlers receive null rather than EventArgs.Empty as the event args.
                CanExecuteChanged(this, null);
            }
        }

        /// <summary>
        /// CanExecuteの制御イベント
        /// </summary>
        public event EventHandler CanExecuteChanged;
    }
}
