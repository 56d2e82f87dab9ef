/*
 * Lets the user start or stop a timed recording on the connected device by building frames under
 * CID2_ScheduleRecord. The start time, end time and interval are bindable properties that raise
 * PropertyChanged; Window_Loaded sets their defaults, and the start handler checks them before
 * building a start frame. Each button raises requestSendEvent with the frame and then passes its
 * Comment to openPromptDialogEvent, so the owner must set studioCtrl and both handlers before use.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace BatteryStudio
{
  public partial class RemoteScheduleDialog : Window, INotifyPropertyChanged, IComponentConnector
  {
    public StudioCtrl studioCtrl;
    private DateTime startTime;
    private DateTime endTime;
    private int dutySeconds;

    public event RemoteScheduleDialog.infoevent requestSendEvent;

    public event OpenPromptDialogEvent openPromptDialogEvent;

    public RemoteScheduleDialog() => this.InitializeComponent();

    private DataFrame ReqStartScheduleRecordFrame(
      DateTime startDateTime,
      DateTime endDateTime,
      int interval)
    {
      // Fourteen fields make 17 bytes in all: a leading 16, then the start and end times, each as
      // the year (2 bytes) followed by month, day, hour, minute and second (1 byte each), and
      // finally the interval in 2 bytes. The times are sent as the local components of the
      // DateTime values.
      ParaInfo[] para = new ParaInfo[14];
      para[0].Value = 16;
      para[0].ByteNum = 1;
      para[1].Value = startDateTime.Year;
      para[1].ByteNum = 2;
      para[2].Value = startDateTime.Month;
      para[2].ByteNum = 1;
      para[3].Value = startDateTime.Day;
      para[3].ByteNum = 1;
      para[4].Value = startDateTime.Hour;
      para[4].ByteNum = 1;
      para[5].Value = startDateTime.Minute;
      para[5].ByteNum = 1;
      para[6].Value = startDateTime.Second;
      para[6].ByteNum = 1;
      para[7].Value = endDateTime.Year;
      para[7].ByteNum = 2;
      para[8].Value = endDateTime.Month;
      para[8].ByteNum = 1;
      para[9].Value = endDateTime.Day;
      para[9].ByteNum = 1;
      para[10].Value = endDateTime.Hour;
      para[10].ByteNum = 1;
      para[11].Value = endDateTime.Minute;
      para[11].ByteNum = 1;
      para[12].Value = endDateTime.Second;
      para[12].ByteNum = 1;
      para[13].Value = interval;
      para[13].ByteNum = 2;
      return new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_ScheduleRecord, para)
      {
        Comment = $"{Application.Current.Resources["CSStart"]}{Application.Current.Resources["CSTimingRecord"]}"
      };
    }

    private DataFrame ReqStopScheduleRecordFrame()
    {
      // The stop request carries only the single byte 31, under the same command code as the start
      // request.
      ParaInfo[] para = new ParaInfo[1]
      {
        new ParaInfo { ByteNum = 1, Value = 31 }
      };
      return new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_ScheduleRecord, para)
      {
        Comment = $"{Application.Current.Resources["CSStop"]}{Application.Current.Resources["CSTimingRecord"]}"
      };
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.mainGrid.DataContext = this.studioCtrl;
      // The defaults give a one-day window starting now, with a 10-second interval.
      this.StartTime = DateTime.Now;
      this.EndTime = this.StartTime.AddDays(1.0);
      this.DutySeconds = 10;
    }

    private void startTimeRecButton_Click(object sender, RoutedEventArgs e)
    {
      string text = string.Empty;
      // Both checks run, so both messages can be shown together; when only the interval check
      // fails, the message begins with a line break.
      if (this.StartTime >= this.EndTime)
        text = Application.Current.Resources["CSTimePrompt"] as string;
      if (this.DutySeconds <= 0)
        text = $"{text}\n{Application.Current.Resources["CSIntervalPrompt"]}";
      // The frame is sent only when neither check added a message.
      if (text == string.Empty)
      {
        DataFrame frame = this.ReqStartScheduleRecordFrame(this.StartTime, this.EndTime, this.DutySeconds);
        this.requestSendEvent(this, new RequestSendEventArgs(frame));
        this.openPromptDialogEvent(frame.Comment);
      }
      else
      {
        MessageBox.Show(text, Application.Current.Resources["CSDataError"] as string, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    private void stopTimeRecButton_Click(object sender, RoutedEventArgs e)
    {
      DataFrame frame = this.ReqStopScheduleRecordFrame();
      this.requestSendEvent(this, new RequestSendEventArgs(frame));
      this.openPromptDialogEvent(frame.Comment);
    }

    private void exitButton_Click(object sender, RoutedEventArgs e) => this.Close();

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (this.PropertyChanged == null)
        return;
      this.PropertyChanged(this, e);
    }

    public DateTime StartTime
    {
      get => this.startTime;
      // The setters raise PropertyChanged on every assignment, even when the value is unchanged.
      set
      {
        this.startTime = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (StartTime)));
      }
    }

    public DateTime EndTime
    {
      get => this.endTime;
      set
      {
        this.endTime = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (EndTime)));
      }
    }

    public int DutySeconds
    {
      get => this.dutySeconds;
      set
      {
        this.dutySeconds = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof (DutySeconds)));
      }
    }

    public delegate void infoevent(object sender, RequestSendEventArgs e);
  }
}
