/*
 * Shows the remote-adjust parameter list in a grid and builds protocol frames for three requests:
 * writing one parameter, reading the board clock and setting the board clock. The caller must
 * assign studioCtrl and adjustParaList before the window loads, because Window_Loaded binds both.
 * Each command handler builds a DataFrame and raises requestSendEvent so the host can send it. It
 * then raises openPromptDialogEvent with the frame's Comment. The CanExecute handlers require a
 * live link, and a login as well for the two write requests.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace BatteryStudio
{
    /// <summary>
    /// AdjustDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AdjustDialog : Window
    {
        #region 委托事件定义

        /// <summary>
        /// Signature of requestSendEvent; the frame to transmit travels inside
        /// RequestSendEventArgs.
        /// </summary>
        public delegate void infoevent(object sender, RequestSendEventArgs e);

        /// <summary>
        /// Raised with every frame built here; if nothing is subscribed, the handlers send nothing
        /// and show no prompt.
        /// </summary>
        public event infoevent requestSendEvent;

        /// <summary>
        /// Raised right after requestSendEvent with the frame's Comment text, and only when
        /// requestSendEvent has a subscriber.
        /// </summary>
        public event OpenPromptDialogEvent openPromptDialogEvent;

        #endregion

        #region 成员属性及字段

        /// <summary>
        /// 应用程序架构
        /// </summary>
        public StudioCtrl studioCtrl;

        /// <summary>
        /// 远调参数列表
        /// </summary>
        public List<ParaIntVar> adjustParaList;

        #endregion

        public AdjustDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 加载框体事件处理函数
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">根据激活路由区分事件来源</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // XAML bindings under mainGrid read their properties from studioCtrl, so it must
            // already be set when the window loads.
            this.mainGrid.DataContext = studioCtrl;
            // The grid edits the same ParaIntVar objects held in adjustParaList, which
            // SendTeleAdjust_Excecuted later searches by ParaIndex.
            this.adjustDataGrid.ItemsSource = adjustParaList;
        }

        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region 命令绑定事件处理函数

        /// <summary>
        /// ”执行设置远调变量”命令检查事件处理函数
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">查询变量是否允许执行</param>
        private void SendTeleAdjust_CanExcecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A command raised without a row's ParaIndex has nothing to send.
            if (e.Parameter == null)
            {//无指定DataGridCell
                e.CanExecute = false;
            }
            else
            {
                // The parameter is unboxed straight to int, so a command parameter of any other
                // type throws InvalidCastException.
                int value = (int)e.Parameter;
                // A row with validation errors keeps its send button disabled even when linked and
                // logged in.
                if ((this.adjustDataGrid != null) && (!CommonFun.DataGridRowHasError(this.adjustDataGrid, value)))
                    e.CanExecute = this.studioCtrl.LinkOn && this.studioCtrl.Login;
                else
                    e.CanExecute = false;
            }
        }

        /// <summary>
        /// ”执行设置远调变量”命令处理函数
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">根据激活路由区分事件来源</param>
        private void SendTeleAdjust_Excecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pushes any cell still being edited into its bound ParaIntVar, so the frame carries
            // the value just typed rather than the previous one.
            this.adjustDataGrid.CommitEdit();
            // The frame is built from the row whose button was pressed: the command parameter is
            // that row's ParaIndex.
            ParaIntVar setVar = this.adjustParaList.Find(v => v.ParaIndex == (int)e.Parameter);
            // ReqAdjustFrame writes the row's index and value into the frame.
            DataFrame frame = this.ReqAdjustFrame(setVar);
            if (this.requestSendEvent != null)
            {
                this.requestSendEvent(this, new RequestSendEventArgs(frame));
                this.openPromptDialogEvent(frame.Comment);
            }
        }

        /// <summary>
        /// 实现 ”读板卡时间”命令检查
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">查询变量是否允许执行</param>
        private void ReadBoardTime_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.studioCtrl != null)
            {
                // Reading the clock needs only a link, while setting it also needs a login.
                e.CanExecute = this.studioCtrl.LinkOn;
            }
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// ”读板卡时间”命令事件处理函数
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">根据激活路由区分事件来源</param>
        private void ReadBoardTime_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataFrame frame = this.ReqReadBoardTimeFrame();
            if (this.requestSendEvent != null)
            {
                this.requestSendEvent(this, new RequestSendEventArgs(frame));
                this.openPromptDialogEvent(frame.Comment);
            }
        }

        /// <summary>
        /// 实现 ”设置板卡时间”命令状态
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">查询变量是否允许执行</param>
        private void SetBoardTime_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.studioCtrl != null)
            {
                e.CanExecute = this.studioCtrl.LinkOn && this.studioCtrl.Login;
            }
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// ”设置板卡时间”命令事件处理函数
        /// </summary>
        /// <param name="sender">事件对象</param>
        /// <param name="e">根据激活路由区分事件来源</param>
        private void SetBoardTime_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The board is set to the local clock of this machine at the moment the command runs.
            DataFrame frame = this.ReqSetBoardTimeFrame(DateTime.Now);
            if (this.requestSendEvent != null)
            {
                this.requestSendEvent(this, new RequestSendEventArgs(frame));
                this.openPromptDialogEvent(frame.Comment);
            }
        }

        #endregion

        #region 创建报文

        /// <summary>
        /// 创建读板卡时钟报文
        /// </summary>
        /// <returns>读板卡时钟帧</returns>
        private DataFrame ReqReadBoardTimeFrame()
        {
            // The read request has no data fields, so an empty ParaInfo array is passed.
            DataFrame frame = new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_GetTime, new ParaInfo[0])
            {
                Comment = (string)App.Current.Resources["CSAcquire"] + (string)App.Current.Resources["UIRemoteTime"]
            };

            return frame;
        }

        /// <summary>
        /// 创建设置板卡时钟报文
        /// </summary>
        /// <param name="dateTime">时钟设置</param>
        /// <returns>设置板卡时钟帧</returns>
        private DataFrame ReqSetBoardTimeFrame(DateTime dateTime)
        {
            // The array elements are assigned field by field without construction, which works
            // because ParaInfo is a value type. The payload lists year first and seconds last,
            // with 2 + 5×1 = 7 bytes declared in all.
            ParaInfo[] dataInfos = new ParaInfo[6];
            //年
            dataInfos[0].Value = dateTime.Year;
            dataInfos[0].ByteNum = 2;
            //月
            dataInfos[1].Value = dateTime.Month;
            dataInfos[1].ByteNum = 1;
            //日
            dataInfos[2].Value = dateTime.Day;
            dataInfos[2].ByteNum = 1;
            //时
            dataInfos[3].Value = dateTime.Hour;
            dataInfos[3].ByteNum = 1;
            //分
            dataInfos[4].Value = dateTime.Minute;
            dataInfos[4].ByteNum = 1;
            //秒
            dataInfos[5].Value = dateTime.Second;
            dataInfos[5].ByteNum = 1;

            DataFrame frame = new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetTime, dataInfos)
            {
                Comment = (string)App.Current.Resources["CSSet"] + (string)App.Current.Resources["UIRemoteTime"]
            };

            return frame;
        }

        /// <summary>
        /// 创建执行设置远调变量报文
        /// </summary>
        /// <param name="setVar">执行变量</param>
        /// <returns>执行设置远调变量帧</returns>
        private DataFrame ReqAdjustFrame(ParaIntVar setVar)
        {
            DataFrame frame;
            // Both fields of these struct locals must be assigned before the array initializer may
            // use them. The index takes one byte and the value takes two.
            ParaInfo paraNum;
            paraNum.ByteNum = 1;
            paraNum.Value = setVar.ParaIndex;
            ParaInfo paraVal;
            paraVal.ByteNum = 2;
            // The raw two-byte value comes from setVar.ConvertBack and not from the displayed
            // VarValue.
            paraVal.Value = setVar.ConvertBack(null);
            ParaInfo[] paraInfos = new ParaInfo[2] { paraNum, paraVal };
            frame = new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_Adjust, paraInfos);
            // The prompt text puts the variable name in 【】 and prints the value with three
            // decimals followed by its unit, so a VarValue of 3.5 appears as 3.500.
            frame.Comment = string.Format((string)App.Current.Resources["CSExecute"] + "【{0}】" + (string)App.Current.Resources["UIAdjustment"] + "{1:F3}{2}", setVar.VarName, setVar.VarValue, setVar.VarUnit);

            return frame;
        }

        #endregion
    }
}
