/*
 * Starts the application behind a splash window: a background task waits one second, loads user
 * settings or defaults, sets the application-wide control font, then runs the startup steps that
 * pick a language, build the shared ValrivelComm and ResourceManager and install the resource
 * dictionary. UI objects are created only through Dispatcher.Invoke, so the background task waits
 * on the UI thread for each of those steps. If high contrast is on, startup shows a warning, shuts
 * down and sets a flag that stops the main window from being created. Otherwise the main window
 * replaces the splash as MainWindow and the splash is closed. Exceptions from the background task
 * are rethrown on the UI thread.
 */
using ValrivelCommLibrary;
using ResourceManager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AX_Tools
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared resource manager, assigned once during Application_Startup on the UI thread; it
        /// is null until then.
        /// </summary>
        private static ResourceManager.ResourceManager _resource;

        public static ResourceManager.ResourceManager Resource => _resource;

        /// <summary>
        /// Created on the background startup task and passed into the resource manager, so it must
        /// exist before _resource is built.
        /// </summary>
        private static ValrivelComm _valrivelComm;

        public static ValrivelComm ValrivelComm => _valrivelComm;

        public Models.UserSettings _userSettings { get; private set; }

        public ResourceManager.ResourceManager.USER_KIND _userAccount { get; private set; }

        /// <summary>
        /// First command-line argument, handed to MainWindow; stays empty when none is given.
        /// </summary>
        private string _commandLineArg = string.Empty;

        /// <summary>
        /// Set only when high-contrast mode aborts startup; OnStartup checks it after
        /// Application_Startup returns.
        /// </summary>
        private bool _startupCancelled = false;

        public App()
        {
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Swallows only an ArgumentNullException whose Source is PresentationFramework; every
            // other exception is left unhandled, including the InvalidOperationException posted
            // from the startup task.
            if (e.Exception != null && e.Exception is ArgumentNullException && e.Exception.Source != null && (e.Exception.Source == "PresentationFramework"))
            {
                e.Handled = true;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The main window is shown before the splash is closed, so one window stays open
            // throughout startup.
            Views.Splashy splashScreen = new Views.Splashy();
            this.MainWindow = splashScreen;
            splashScreen.Show();
            System.Threading.Tasks.Task.Factory.StartNew(
            new Action(
            () =>
            {
                try
                {
                // Fixed one-second pause on the worker thread keeps the splash visible before
                // settings load.
                System.Threading.Thread.Sleep(1000);
                //ユーザー設定を先に読み込む
                _userSettings = Models.XMLSerializer.LoadSettings<Models.UserSettings>();
                // A null result falls back to a new UserSettings, so later steps can read
                // _userSettings without a null check.
                if (_userSettings == null)
                {
                    _userSettings = new Models.UserSettings();
                }

                //ソフトのデフォルトのフォントを変更する
                //アプリケーションの全てのコントロールのフォントを変更する
                App.SetApplicationFont();

                // Runs on this worker thread; its UI work is marshalled with Dispatcher.Invoke.
                this.Application_Startup(e);
                if (_startupCancelled)
                {
                    return;
                }

                this.Dispatcher.Invoke
                (
                    new Action
                    (
                        () =>
                        {
                            //並列で起動しているためここに入る
                            Views.MainWindow mainWindow = new Views.MainWindow(_commandLineArg);
                            this.MainWindow = mainWindow;
                            mainWindow.Show();
                            splashScreen.Close();//バックグラウンドで起動しているスプラッシュスクリーンを閉じる。(mainwindowの初期化完了を待つ)
                        }
                    )
                );
                }
                catch (Exception ex)
                {
                    // BeginInvoke moves the failure to the UI thread, where it surfaces through
                    // DispatcherUnhandledException instead of staying inside the task; the message
                    // and original exception are kept.
                    this.Dispatcher.BeginInvoke(new Action(() => { throw new InvalidOperationException(ex.Message, ex); }));
                }
            }
            )
            );
        }

        /// <summary>
        /// アプリケーション全体で使うコントロールのフォント設定をここで変更する。
        /// </summary>
        private static void SetApplicationFont()
        {
            FontFamily fontFamily = new FontFamily("Meiryo");
            Style style = new Style(typeof(Control));
            style.Setters.Add(new Setter(Control.FontFamilyProperty, fontFamily));
            style.Setters.Add(new Setter(Control.FontSizeProperty, (double)12));
            // Registers a default Style for Control, so controls with no explicit style get Meiryo
            // at size 12. OverrideMetadata can be called only once per type, so this must run a
            // single time per process.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Control), new FrameworkPropertyMetadata(style));
        }

        private void Application_Startup(StartupEventArgs e)
        {
            // Only the first argument is kept; any further arguments are ignored.
            if (e.Args.Length > 0)
            {
                _commandLineArg = e.Args[0];
            }

            /*ツールを起動しているユーザの種別を設定する*/
            _userAccount = ResourceManager.ResourceManager.USER_KIND.ADMIN;

            _valrivelComm = new ValrivelComm();

            // The language must be settled before the resource manager is built, because it
            // receives _userSettings.Language.
            _userSettings.SetLanguage(GetLang());
            string zipDirectory =  AppDomain.CurrentDomain.BaseDirectory;
            this.Dispatcher.Invoke
                (
                    new Action
                    (
                        () =>
                        {
                            _resource = new ResourceManager.ResourceManager(_userSettings.Language,zipDirectory, _valrivelComm, _userAccount);
                        }
                    )
                );

            /*ハイコントラストの場合は起動しない*/
            if (System.Windows.Forms.SystemInformation.HighContrast)
            {
                // The message text comes from _resource, so this check has to follow its creation.
                // Shutdown is requested on the UI thread, and the flag set below lets OnStartup
                // skip creating the main window.
                this.Dispatcher.Invoke
                    (
                        new Action
                        (
                            () =>
                            {
                                System.Windows.MessageBox.Show(_resource.getLanguage("RES_ID_HIGHT_CONTRAST_MESS"), _resource.getLanguage("RES_ID_APPNAME"), MessageBoxButton.OK, MessageBoxImage.Warning);
                                this.Shutdown();
                            }
                        )
                    );
                _startupCancelled = true;
                return;
            }

            this.Dispatcher.Invoke
                (
                    new Action
                    (
                        () =>
                        {
                            // Replaces the whole application resource dictionary; the class
                            // handler makes every UIElement route access-key presses through
                            // OnAccessKeyPressed.
                            Current.Resources = _resource.GetResouceDictionary();
                            EventManager.RegisterClassHandler(typeof(UIElement), AccessKeyManager.AccessKeyPressedEvent, new AccessKeyPressedEventHandler(OnAccessKeyPressed));
                        }
                    )
                );
        }

        static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            // With Alt physically held, the press is left to normal access-key processing.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                return;
            }

            // Otherwise an unhandled press with no scope or target is marked handled, so access
            // keys pressed without Alt activate nothing.
            if (!e.Handled && e.Scope == null && e.Target == null && (Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
            {
                e.Target = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// 使用する言語を取得する
        /// </summary>
        private string GetLang()
        {
            //user_setting.xml
            string lang = _userSettings.Language;
            // Order is the saved user setting, then the initial settings file, then Japanese. For
            // example, a saved value matching none of the five known constants plus an initial
            // file giving English yields English.
            if (this.ExistLang(lang))
            {
                return (lang);
            }

            //リソースに存在しなかったら初期設定ファイルの言語設定を使用する
            Models.InitialSettings iSetting = FileOperation.LoadXmlFile<Models.InitialSettings>(Models.InitialSettings.SettingsFilePath, "UTF-8");
            if (iSetting != null && this.ExistLang(iSetting.Language))
            {
                return (iSetting.Language);
            }

            //言語が存在しなかったら日本語を使用する
            return ResourceManager.ResourceManager.LANG_JAPAN;
        }

        private bool ExistLang(string lang)
        {
            // Null or empty is never valid; otherwise lang must equal one of the five
            // ResourceManager language constants.
            if (string.IsNullOrEmpty(lang))
            {
                return false;
            }

            if (lang == ResourceManager.ResourceManager.LANG_JAPAN)
            {
                return true;
            }
            else if (lang == ResourceManager.ResourceManager.LANG_KORIA)
            {
                return true;
            }
            else if (lang == ResourceManager.ResourceManager.LANG_ENGLISH)
            {
                return true;
            }
            else if (lang == ResourceManager.ResourceManager.LANG_TRADITIONAL_CHINESE)
            {
                return true;
            }
            else if (lang == ResourceManager.ResourceManager.LANG_SIMPLIFIED_CHINESE)
            {
                return true;
            }

            return false;
        }
    }
}
