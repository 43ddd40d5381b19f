/*
 * Tracks which one of six classification toggles (five modes and trash) is open and turns that
 * into a DisplayMode plus a visibility for the mode selector. Turning a toggle on first turns off
 * every other open toggle through its own setter, then runs the host callbacks and sets the new
 * mode. Turning a toggle off returns to NO_SELECT with the selector hidden. The three Action
 * fields are assigned from outside and are skipped while null.
 */
using System;
using System.Windows;

namespace VisualProgramControl.ViewModels
{
    /// <summary>
    /// 分類に関してのViewModel
    /// </summary>
    public class ClassificationViewModel : BindableBase
    {
        private DisplayMode _dispMode;
        private Visibility _modeSelectVisibility;

        private bool _MODE1IsOpen = false;
        private bool _MODE2IsOpen = false;
        private bool _MODE3IsOpen = false;
        private bool _MODE4IsOpen = false;
        private bool _MODE5IsOpen = false;
        private bool _TrashIsOpen = false;

        /// <summary>
        /// Host callbacks: a scroll reset run before a mode is shown, a pair of visibilities passed
        /// when the trash toggle changes, and a width update for the chosen mode.
        /// </summary>
        public Action SetScrollPosiTop;
        public Action<Visibility, Visibility> SetTrashVisibility;
        public Action<DisplayMode> SetModeSelectGridWidth;

        public ClassificationViewModel()
        {
            // Starts in NO_SELECT with the selector hidden, so no mode is shown until a toggle is
            // set.
            HandleUnCheckedEvent();
        }

        /// <summary>
        /// 分類の状態
        /// </summary>
        public DisplayMode SelectDisplayMode
        {
            get
            {
                return _dispMode;
            }
            set
            {
                // The visibility is recomputed on every set, even when SetProperty found the value
                // unchanged and raised nothing.
                SetProperty(ref _dispMode, value);
                if (_dispMode == DisplayMode.NO_SELECT)
                {
                    ModeSelectVisibility = Visibility.Hidden;
                }
                else
                {
                    ModeSelectVisibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// モードセレクターの表示
        /// </summary>
        public Visibility ModeSelectVisibility
        {
            get
            {
                return _modeSelectVisibility;
            }
            set
            {
                SetProperty(ref _modeSelectVisibility, value);
            }
        }

        #region ReplayButtonのチェック判定
        public bool MODE1IsOpen
        {
            get
            {
                return _MODE1IsOpen;
            }
            set
            {
                // Shared by all six toggles: the checked or unchecked handling runs before the
                // backing field changes, so during SelectClearAll this toggle's own field still
                // holds its old value.
                if (value)
                {
                    HandleCheckedEvent(DisplayMode.MODE1);
                }
                else
                {
                    HandleUnCheckedEvent();
                }
                // Example: MODE2 is open and MODE1IsOpen is set true. SelectClearAll sets
                // MODE2IsOpen false, which resets the mode to NO_SELECT; only after that is MODE1
                // selected and this field set, so MODE1 ends up as the current mode.
                SetProperty(ref _MODE1IsOpen, value);
            }
        }
        public bool MODE2IsOpen
        {
            get
            {
                return _MODE2IsOpen;
            }
            set
            {
                if (value)
                {
                    HandleCheckedEvent(DisplayMode.MODE2);
                }
                else
                {
                    HandleUnCheckedEvent();
                }
                SetProperty(ref _MODE2IsOpen, value);
            }
        }
        public bool MODE3IsOpen
        {
            get
            {
                return _MODE3IsOpen;
            }
            set
            {
                if (value)
                {
                    HandleCheckedEvent(DisplayMode.MODE3);
                }
                else
                {
                    HandleUnCheckedEvent();
                }
                SetProperty(ref _MODE3IsOpen, value);
            }
        }
        public bool MODE4IsOpen
        {
            get
            {
                return _MODE4IsOpen;
            }
            set
            {
                if (value)
                {
                    HandleCheckedEvent(DisplayMode.MODE4);
                }
                else
                {
                    HandleUnCheckedEvent();
                }
                SetProperty(ref _MODE4IsOpen, value);
            }
        }
        public bool MODE5IsOpen
        {
            get
            {
                return _MODE5IsOpen;
            }
            set
            {
                if (value)
                {
                    HandleCheckedEvent(DisplayMode.MODE5);
                }
                else
                {
                    HandleUnCheckedEvent();
                }
                SetProperty(ref _MODE5IsOpen, value);
            }
        }
        public bool TrashIsOpen
        {
            get
            {
                return _TrashIsOpen;
            }
            set
            {
                if (value)
                {
                    HandleCheckedEvent(DisplayMode.TRASH);
                    // Passes Hidden then Visible when the trash toggle opens, and the reverse when
                    // it closes; the receiver decides what each argument controls.
                    SetTrashVisibility?.Invoke(Visibility.Hidden, Visibility.Visible);
                }
                else
                {
                    HandleUnCheckedEvent();
                    SetTrashVisibility?.Invoke(Visibility.Visible, Visibility.Hidden);
                }
                SetProperty(ref _TrashIsOpen, value);
            }
        }

        /// <summary>
        /// チェックがついているボタンの再クリックされたとき
        /// </summary>
        private void HandleUnCheckedEvent()
        {
            // 表示モードを戻す
            ModeSelectVisibility = Visibility.Hidden;
            // Setting NO_SELECT also hides the selector through the SelectDisplayMode setter.
            SelectDisplayMode = DisplayMode.NO_SELECT;
        }

        /// <summary>
        /// 押された分類ボタンが押された時
        /// </summary>
        /// <param name="displayMode"></param>
        private void HandleCheckedEvent(DisplayMode displayMode)
        {
            //選択状態を全てクリアしてから分類ボタンを押す
            SelectClearAll();
            //モードセレクトエリアが表示された時の座標のセット
            SetScrollPosiTop?.Invoke();
            //表示モードのセット
            SelectDisplayMode = displayMode;
            // Clearing the other toggles has to come before setting the mode, because each cleared
            // toggle resets the mode to NO_SELECT.
            ModeSelectVisibility = Visibility.Visible;
            SetModeSelectGridWidth?.Invoke(displayMode);
        }

        /// <summary>
        /// 選択状態を全てクリア
        /// 他の分類に移ったときに呼び出される
        /// </summary>
        public void SelectClearAll()
        {
            #region 分類ボタンが押されているか判定し状態を非選択に変更
            // Checks the backing fields so that only toggles that are open go through their
            // setters; each such setter runs HandleUnCheckedEvent and raises its own change
            // notification.
            if (_MODE1IsOpen)
            {
                MODE1IsOpen = false;
            }
            if (_MODE2IsOpen)
            {
                MODE2IsOpen = false;
            }
            if (_MODE3IsOpen)
            {
                MODE3IsOpen = false;
            }
            if (_MODE4IsOpen)
            {
                MODE4IsOpen = false;
            }
            if (_MODE5IsOpen)
            {
                MODE5IsOpen = false;
            }
            if (_TrashIsOpen)
            {
                TrashIsOpen = false;
            }
            #endregion
        }
        #endregion
    }
}
