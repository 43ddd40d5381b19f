/*
 * Base for view models that raise PropertyChanged only when a property's backing field actually
 * changes; derived setters call SetProperty, and its return value tells whether a notification
 * went out.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// 変更通知プロパティ実装用の基底クラスです。
    /// </summary>
    public class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// プロパティ変更通知イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// プロパティの値を変更し、変更通知を発行します。
        /// </summary>
        /// <typeparam name="T">プロパティの型</typeparam>
        /// <param name="field">プロパティのバッキングストアへの参照</param>
        /// <param name="value">新しい値</param>
        /// <param name="propertyName">プロパティ名</param>
        /// <returns>プロパティ変更ならばtrue</returns>
        protected virtual bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with the default equality comparer for T, so assigning an equal value
            // leaves the field as it is and raises no event; the caller's member name becomes the
            // event's property name.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
