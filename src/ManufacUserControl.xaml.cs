/*
 * WPF control that shows a list of ManufacVar entries in a grid and builds ASCII frames to read or
 * write all of them for the pack currently displayed. Both commands are enabled only while
 * studioCtrl exists and its LinkOn is true. Running a command builds a frame, raises
 * requestSendEvent so the host can transmit it, and then raises openPromptDialogEvent with the
 * frame's Comment. The owner must assign studioCtrl and ManufacVarList before the control loads,
 * because the frame builders read both without checking them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BatteryStudio
{
    /// <summary>
    /// ManufacUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class ManufacUserControl : UserControl
    {
        /// <summary>
        /// Supplies the link state, displayed pack index, address, protocol version and protocol
        /// mode used in every frame.
        /// </summary>
        public StudioCtrl studioCtrl;
        public List<ManufacVar> ManufacVarList;

        public ManufacUserControl()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is bound once on load, so assigning a new list afterwards is not shown.
            manufacDataGrid.ItemsSource = ManufacVarList;
        }

        private void DownLoadAllManufac_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (studioCtrl != null)
                e.CanExecute = studioCtrl.LinkOn;
            else
                e.CanExecute = false;
        }

        private void DownLoadAllManufac_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ASCIIDataFrame dataFrame = ReqSetAllBatteryManufacFrame();
            // The builder returns null after an exception, and in that case nothing is sent or
            // prompted.
            if (requestSendEvent != null && dataFrame != null)
            {
                requestSendEvent(this, new RequestSendEventArgs(dataFrame));
                openPromptDialogEvent(dataFrame.Comment, null,false);
            }
        }
        private void UpLoadAllManufac_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (studioCtrl != null)
                e.CanExecute = studioCtrl.LinkOn;
            else
                e.CanExecute = false;
        }
        public void UpLoadAllManufac_Executed(object sender, ExecutedRoutedEventArgs e)
        {
           ReadAllManufac();
        }

        /// <summary>
        /// Passing false sends the read request without opening the prompt dialog, for callers that
        /// read silently.
        /// </summary>
        public void ReadAllManufac(bool isShowDialog = true)
        {
            if (requestSendEvent != null)
            {
                var dataFrame = ReqReadAllBatteryManufacFrame();
                requestSendEvent(this, new RequestSendEventArgs(dataFrame));
                if (isShowDialog)
                {
                    openPromptDialogEvent(dataFrame.Comment, null, false);
                }
               
            }
        }

        /// <summary>
        /// The payload is two one-byte fields: the pack index and the number of variables. For
        /// example, pack 2 with 5 variables sends 2 and then 5.
        /// </summary>
        public ASCIIDataFrame ReqReadAllBatteryManufacFrame()
        {
            ParaInfo[] frameArr = new ParaInfo[2];
            frameArr[0].ByteNum = 1;
            frameArr[0].Value = studioCtrl.CurDispPackIndex;

            frameArr[1].ByteNum = 1;
            frameArr[1].Value = ManufacVarList.Count;                     

            ASCIIDataFrame dataFrame = new ASCIIDataFrame(studioCtrl.RemoteProtocolVer,
                studioCtrl.Get_SetADR(studioCtrl.CurDispPackIndex), studioCtrl.ASCIIProtocolMode,
                ((byte)ASCIICommandCode.ObjectManufacEqReportP), frameArr);
            dataFrame.Comment = Application.Current.Resources["CSAcquire"] + "BatteryManufacture";
            return dataFrame;

        }

        /// <summary>
        /// The payload is the pack index, the variable count, and then each variable's byte count
        /// followed by its bytes, all as one-byte fields. For example, two variables of 2 and 3
        /// bytes give 8 bytes in sendBytes and 9 entries in frameArr.
        /// </summary>
        public ASCIIDataFrame ReqSetAllBatteryManufacFrame()
        {
            try
            {
                List<byte> sendBytes = new List<byte>();
                sendBytes.Add((byte)ManufacVarList.Count);
                foreach (ManufacVar manufac in ManufacVarList)
                {
                    sendBytes.Add((byte)manufac.ManufacByteNum);
                    sendBytes.AddRange(manufac.GetBytesValue());       
                }

                // The extra slot at index 0 holds the pack index, so the loop copies sendBytes[i -
                // 1] into frameArr[i].
                ParaInfo[] frameArr = new ParaInfo[sendBytes.Count + 1];
                frameArr[0].ByteNum = 1;
                frameArr[0].Value = studioCtrl.CurDispPackIndex;
                for (int i = 1; i <= sendBytes.Count; i++)
                {
                    frameArr[i].ByteNum = 1;
                    frameArr[i].Value = sendBytes[i - 1];
                }

                ASCIIDataFrame dataFrame = new ASCIIDataFrame(studioCtrl.RemoteProtocolVer,
                    studioCtrl.Get_SetADR(studioCtrl.CurDispPackIndex), studioCtrl.ASCIIProtocolMode,
                    ((byte)ASCIICommandCode.ObjectManufacEqSetP), frameArr);
                dataFrame.Comment = Application.Current.Resources["CSSet"] + "BatteryManufacture";
                return dataFrame;
            }
            catch (Exception ex)
            {
                 // Any failure while building, such as in GetBytesValue, is shown to the user, and
                 // null is returned instead of a frame.
                 MessageBox.Show(ex.Message, 
                     (string)Application.Current.Resources["CSPrompt"],
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
        }

        /// <summary>
        /// The host subscribes here and does the actual transmission.
        /// </summary>
        public event infoevent requestSendEvent;
        public event OpenPromptDialogEvent openPromptDialogEvent;
		
        private void manufacDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            studioCtrl.CheckLogin();
        }
    }
}
