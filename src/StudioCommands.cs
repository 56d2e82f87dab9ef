/*
 * Declares WPF routed UI commands as static singletons. Each command is created once when its
 * class is initialised, with one string used as both its text and its name, and with its class as
 * owner. Routed commands match their bindings by instance, so code must use these properties
 * rather than build new commands.
 */
using System.Windows.Input;

namespace BatteryStudio
{
    /// <summary>
    /// 应用程序命令
    /// </summary>
    public static class StudioCommands
    {
        /// <summary>
        /// Board-level operations: telemetry adjustment, board time, manufacturer data, single and
        /// full parameter download, and saving the parameter file.
        /// </summary>
        public static RoutedUICommand SendTeleAdjust { get; } = new RoutedUICommand("SendTeleAdjust", "SendTeleAdjust", typeof(StudioCommands));
        public static RoutedUICommand ReadBoardTime { get; } = new RoutedUICommand("ReadBoardTime", "ReadBoardTime", typeof(StudioCommands));
        public static RoutedUICommand SetBoardTime { get; } = new RoutedUICommand("SetBoardTime", "SetBoardTime", typeof(StudioCommands));
        public static RoutedUICommand DownLoadAllManufac { get; } = new RoutedUICommand("DownLoadAllManufac", "DownLoadAllManufac", typeof(StudioCommands));
        public static RoutedUICommand UpLoadAllManufac { get; } = new RoutedUICommand("UpLoadAllManufac", "UpLoadAllManufac", typeof(StudioCommands));
        public static RoutedUICommand SendOnePara { get; } = new RoutedUICommand("SendOnePara", "SendOnePara", typeof(StudioCommands));
        public static RoutedUICommand DownLoadAllParams { get; } = new RoutedUICommand("DownLoadAllParams", "DownLoadAllParams", typeof(StudioCommands));
        public static RoutedUICommand SaveParamFile { get; } = new RoutedUICommand("SaveParamFile", "SaveParamFile", typeof(StudioCommands));
    }

    /// <summary>
    /// 扩展参数命令
    /// </summary>
    public static class CustomCommands
    {
        /// <summary>
        /// Kept in their own owner class, separate from StudioCommands, for the extended-parameter
        /// download and upload.
        /// </summary>
        public static RoutedUICommand DownLoadAllExtendPara { get; } = new RoutedUICommand("DownLoadAllExtendPara", "DownLoadAllExtendPara", typeof(CustomCommands));
        public static RoutedUICommand UpLoadAllExtendPara { get; } = new RoutedUICommand("UpLoadAllExtendPara", "UpLoadAllExtendPara", typeof(CustomCommands));
    }
}
