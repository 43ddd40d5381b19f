/*
 * Settings page that lists, as radio buttons, the supported languages the resource manager holds.
 * On Apply it passes the checked language code to the callback and shows a confirmation message.
 * Captions are read from resource strings once, at construction.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace LanguageControl
{
    /// <summary>
    /// 言語設定画面。Settings.datにある言語を選択肢とする
    /// </summary>
    public partial class LanguageView : UserControl
    {
        private readonly ResourceManager.ResourceManager _resource;
        private readonly Action<string> _setLanguage;

        /// <summary>
        /// Sets the display order of the buttons. Languages the resource manager lacks are skipped
        /// in the constructor.
        /// </summary>
        private static readonly string[] Languages =
        {
            ResourceManager.ResourceManager.LANG_JAPAN,
            ResourceManager.ResourceManager.LANG_ENGLISH,
            ResourceManager.ResourceManager.LANG_KORIA,
            ResourceManager.ResourceManager.LANG_TRADITIONAL_CHINESE,
            ResourceManager.ResourceManager.LANG_SIMPLIFIED_CHINESE,
        };

        public LanguageView(ResourceManager.ResourceManager resource, Action<string> setLanguage)
        {
            InitializeComponent();
            this._resource = resource;
            this._setLanguage = setLanguage;
            this.txtTitle.Text = resource.getLanguage("RES_ID_LANGUAGE_TITLE");
            this.btnApply.Content = resource.getLanguage("RES_ID_LANGUAGE_APPLY");

            foreach (string lang in Languages)
            {
                if (!resource.HasLanguage(lang))
                {
                    continue;
                }
                // Each button shows the culture's native name and keeps the code in Tag for the
                // Apply handler. The button for the current AppLang starts checked. new
                // CultureInfo throws if a code is not a known culture name.
                this.langPanel.Children.Add(new RadioButton
                {
                    Content = new CultureInfo(lang).NativeName,
                    Tag = lang,
                    IsChecked = lang == resource.AppLang,
                    Margin = new Thickness(0, 4, 0, 4),
                });
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Every child is cast to RadioButton. Ungrouped radio buttons in one panel are
            // mutually exclusive, so at most one matches; with none checked the click does
            // nothing.
            foreach (RadioButton radio in this.langPanel.Children)
            {
                if (radio.IsChecked == true)
                {
                    this._setLanguage((string)radio.Tag);
                    MessageBox.Show(Window.GetWindow(this), this._resource.getLanguage("RES_ID_LANGUAGE_CHANGE_MESS"),
                        this._resource.getLanguage("RES_ID_APPNAME"), MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
        }
    }
}
