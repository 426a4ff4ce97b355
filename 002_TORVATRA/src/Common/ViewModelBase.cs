/*
 * Base class for view models: a derived class calls RaisePropertyChanged with a property name to
 * tell bound views that the value changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TORVATRA.Common
{
    /// <summary>
    /// ViewModel基底クラス
    /// </summary>
    public abstract class ViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// モデルの値の変更を取得してビューに反映する
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// モデル値の変更イベント
        /// </summary>
        /// <param name="propName">変更対象</param>
        public virtual void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                // The event carries only the name, and it is raised only when there are
                // subscribers.
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
