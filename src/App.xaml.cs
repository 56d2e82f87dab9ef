/*
 * Prepares the application before its base startup runs. It merges the resource dictionary for the
 * configured language, restores saved login settings when their file exists, and initialises
 * CommProvider's definition list.
 */
using System;
using System.IO;
using System.Windows;

namespace BatteryStudio
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 界面语言，未设置时为en-US
        /// </summary>
        public static string Language
        {
            get
            {
                string language = BatteryStudio.Properties.Settings.Default.Language;
                return string.IsNullOrEmpty(language) ? "en-US" : language;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // 加载语言资源
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/BatteryStudio;component/Language/" + Language + ".xaml") });
            // 读取登录密码
            string userSetting = CommonFun.DefaultBaseDirectory + @"\userSetting.dat";
            // When the file is missing, CommonFun.loginManageModel keeps whatever value it already
            // had.
            if (File.Exists(userSetting))
                CommonFun.loginManageModel = CommonFun.Load<LoginManage>(userSetting);
            CommProvider.InitialDefineList();
            base.OnStartup(e);
        }
    }
}
