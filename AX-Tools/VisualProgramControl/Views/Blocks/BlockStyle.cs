/*
 * Builds a Style at runtime for one part of a block, so that its picture follows three element
 * properties: IsSelect, BlockNumber passed through the supplied converter, and IsUnderLoop. Four
 * triggers choose between the normal, selected and mouse-over images. A Border gets the image as a
 * stretched background brush, and any other element has Image.Source set. The optional mouse
 * handler is attached to each styled target.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace VisualProgramControl.Views.Blocks
{
    // 全体のスタイル定義クラス
    public class BlockStyle
    {
        private IValueConverter _converter;
        private MouseEventHandler _onConditionMouseEnter;

        public BlockStyle(IValueConverter converter, MouseEventHandler onConditionMouseEnter)
        {
            _converter = converter;
            _onConditionMouseEnter = onConditionMouseEnter;
        }

        /// <summary>
        /// ターゲットに対してスタイルを動的に作成して付与する
        /// </summary>
        /// <param name="target">スタイルを付与する対象</param>
        /// <param name="image">通常用の画像</param>
        /// <param name="selectImage">選択用の画像</param>
        /// <param name="overImage">マウスオーバー用の画像</param>
        public void SetBlockStyle(FrameworkElement target, Image image, Image selectImage, Image overImage)
        {
            // ターゲットからスタイルの型情報を取得
            Type type = target.GetType();

            //トリガーを作成
            List<TriggerBase> triggerList = new();
            // Trigger table, where the converter returns true for BlockNumber up to 90: not
            // selected with true gives the normal image; selected gives the select image; not
            // selected with false gives the over image; not selected with true and IsUnderLoop
            // gives the over image. The last trigger matches at the same time as the first, and
            // because it is added later its setter wins, so a loop end shows the over image.
            triggerList.Add(GetMultiDataTrigger(false, true, image, type, false));
            triggerList.Add(GetDataTrigger(selectImage, type));
            triggerList.Add(GetMultiDataTrigger(false, false, overImage, type, false));
            triggerList.Add(GetMultiDataTrigger(false, true, overImage, type, true));

            // Styleを作る
            Style blockStyle = new(type);
            foreach (var trigger in triggerList)
            {
                // The target type of the style is the target's runtime type, and assigning the
                // Style below replaces any style the target had before.
                blockStyle.Triggers.Add(trigger);
            }

            // ターゲットにスタイルを付与する
            target.Style = blockStyle;

            // マウスイベントのハンドラが指定されていれば登録する
            if (_onConditionMouseEnter == null) return;
            // The handler is added on every call, so styling the same target twice subscribes it
            // twice.
            target.MouseEnter += _onConditionMouseEnter;
        }

        /// <summary>
        /// 単一条件のトリガーを生成
        /// </summary>
        /// <param name="image"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private DataTrigger GetDataTrigger(Image image, Type type)
        {
            DataTrigger trigger = new();
            // ElementName "root" is looked up in the name scope of the styled element, so an
            // element with that name must be visible from the target.
            trigger.Binding = new Binding("IsSelect") { ElementName = "root" };
            trigger.Value = true;

            if (type == typeof(Border))
            {
                trigger.Setters.Add(new Setter(Border.BackgroundProperty, GetImageBrush(image)));
            }
            else
            {
                // A null image gives a null source through the null-conditional operator, which
                // clears the picture rather than throwing.
                trigger.Setters.Add(new Setter(Image.SourceProperty, image?.Source));
            }
            return trigger; // トリガーを返す
        }

        /// <summary>
        /// 複数条件のトリガーを生成
        /// </summary>
        /// <param name="isSelect"></param>
        /// <param name="isUnder"></param>
        /// <param name="image"></param>
        /// <param name="type"></param>
        /// <param name="isUnderLoop"></param>
        /// <returns></returns>
        private MultiDataTrigger GetMultiDataTrigger(bool isSelect, bool isUnder, Image image, Type type, bool isUnderLoop)
        {
            List<Condition> conditionList = new();

            Condition condition1 = new();
            condition1.Binding = new Binding("IsSelect") { ElementName = "root" };
            condition1.Value = isSelect;
            conditionList.Add(condition1);

            Condition condition2 = new();
            condition2.Binding = new Binding("BlockNumber") { ElementName = "root", Converter = _converter, Mode = BindingMode.OneWay };
            condition2.Value = isUnder;
            conditionList.Add(condition2);

            // The third condition is added only when the flag is true, so with isUnderLoop false
            // the IsUnderLoop property is not checked at all.
            if (isUnderLoop)
            {
                Condition condition3 = new();
                condition3.Binding = new Binding("IsUnderLoop") { ElementName = "root" };
                condition3.Value = isUnderLoop;
                conditionList.Add(condition3);
            }

            MultiDataTrigger trigger = new();
            foreach (var condition in conditionList)
            {
                trigger.Conditions.Add(condition);
            }

            if (type == typeof(Border))
            {
                trigger.Setters.Add(new Setter(Border.BackgroundProperty, GetImageBrush(image)));
            }
            else
            {
                trigger.Setters.Add(new Setter(Image.SourceProperty, image?.Source));
            }
            return trigger;
        }

        /// <summary>
        /// ImageBrush取得
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private ImageBrush GetImageBrush(Image image)
        {
            ImageBrush imageBrush = new(image?.Source);
            // Fill stretches the picture to the element's size without keeping its aspect ratio.
            imageBrush.Stretch = Stretch.Fill;
            return imageBrush;
        }
    }
}
