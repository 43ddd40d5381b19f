/*
 * Behavior for a TextBox that pushes its Text binding to the source when Enter or Return is
 * pressed, and also on Tab when IsTargetTab is true. It hooks PreviewKeyDown while attached and
 * unhooks it when detaching.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VisualProgramControl.Views.Behavior
{
    /// <summary>
    /// TextBox.EnterKeyUpdateSourceProperty
    /// Explanation
    ///　behaviorにアタッチされているときに
    ///　プロパティ、アタッチ時に、対象のTextBoxのPreviewKeyDownイベントにイベントハンドラを追加
    ///　その後は、対象のTextBoxでエンターキーを押したかどうかを判定します。
    ///　エンターキーを押されている場合は、textbox の textプロパティをバインドしているデータに値をプッシュします。
    /// </summary>
    public class EnterKeyUpdateSourceBehavior : Microsoft.Xaml.Behaviors.Behavior<TextBox>
    {
        public EnterKeyUpdateSourceBehavior()
        {

        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // バインドされた要素の操作に対して、処理を行う
            AssociatedObject.PreviewKeyDown += Target_PreviewKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribing keeps the handler from running after the behavior has been removed
            // from the text box.
            AssociatedObject.PreviewKeyDown -= Target_PreviewKeyDown;
        }
        /// <summary>
        /// Bindable switch that is read on every key press, so a change takes effect from the next
        /// key on.
        /// </summary>
        public static readonly DependencyProperty IsTargetTabProperty =
            DependencyProperty.Register(nameof(IsTargetTab), typeof(bool), typeof(EnterKeyUpdateSourceBehavior));

        public bool IsTargetTab
        {
            get { return (bool)GetValue(IsTargetTabProperty); }
            set { SetValue(IsTargetTabProperty, value); }
        }

        private void Target_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            FrameworkElement? target = sender as FrameworkElement;

            bool isPressed = false;
            if (IsTargetTab)
            {
                isPressed = e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Tab;
            }
            else
            {
                isPressed = e.Key == Key.Enter || e.Key == Key.Return;
            }
            // 対象のキーでない場合はリターンします
            if (!isPressed)
            {
                return;
            }

            // バインディングソースを更新する
            var depProp = TextBox.TextProperty;
            // Only a text box whose Text has a binding is affected. UpdateSource writes the
            // current text to the bound property, and the key is marked handled only in that case,
            // so keys pressed in unbound boxes pass on.
            if (depProp != null)
            {
                if (target != null) {
                    var bindingExpression = BindingOperations.GetBindingExpression(target, depProp);
                    if (bindingExpression != null)
                    {
                        bindingExpression.UpdateSource();
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
