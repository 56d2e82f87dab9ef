/*
 * Provides property-change notification for bindings, plus a terminal item whose online flag
 * expires on a timer. Setting IsOnline to true starts a System.Threading.Timer whose callback sets
 * it back to false unless IsOnline is assigned again first. Unchecking the item also forces it
 * offline.
 */
using System;
using System.Linq;

namespace BatteryStudio
{
    /// <summary>
    /// Represent a WPF object that implements INotifyPropertyChanged
    /// </summary>
    public class ObservableObject : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class PackItems : ObservableObject
    {
        public System.Threading.Timer CheckOnlineTimer = null;

        public string ItemName { get; set; }//端子名称

        public int ItemID { get; set; }//端子ID

        private bool isOther = false;
        /// <summary>
        /// 是否为其他端子
        /// </summary>
        public bool IsOther
        {
            get 
            { 
                return isOther; 
            }
            set 
            {
                isOther = value;
                this.RaisePropertyChanged("IsOther");
            }
        }

        private bool? _isChecked = false;
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                // A null or false check state forces the item offline, which also stops any
                // pending expiry timer.
                if (value == null || !value.Value)
                {
                    IsOnline = false;
                }
                if (_isChecked != value)
                {
                    _isChecked = value;
                    this.RaisePropertyChanged("IsChecked");
                }
            }
        }

        private bool _isOnline = false;//在线标记
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }

            set
            {
                // Every assignment disposes the previous timer first, so each new true value
                // restarts the countdown instead of stacking timers.
                StopTimer();
                if (value)
                {
                    // Milliseconds until expiry: the larger of twice CommOverTime and FreshDuty
                    // times 2 (driver index 0) or 3 (otherwise), multiplied by the GetSelectCnt
                    // result for PacksFlag, then by 1000. For example, CommOverTime 3, FreshDuty
                    // 2, index 0 and a count of 2 give max(6,4)*2*1000 = 12000.
                    int time = Math.Max(Properties.Settings.Default.CommOverTime * 2,
                        Properties.Settings.Default.FreshDuty * (Properties.Settings.Default.CommunDriverIndex == 0 ? 2 : 3))
                        * StudioCtrl.GetSelectCnt(Properties.Settings.Default.PacksFlag) * 1000;
                    // The callback runs on a thread-pool thread and disposes its own timer before
                    // clearing the flag, so it fires once. The PropertyChanged it raises therefore
                    // comes from that thread.
                    CheckOnlineTimer = new System.Threading.Timer(_ =>
                    {
                        StopTimer();
                        IsOnline = false;
                    }, null, time, time);
                }
                _isOnline = value;
                this.RaisePropertyChanged("IsOnline");
            }
        }

        public PackItems(string name, int id, bool other = false)
        {
            ItemName = name;
            ItemID = id;
            IsOther = other;
        }

        public void StopTimer()
        {
            if (CheckOnlineTimer != null)
            {
                CheckOnlineTimer.Dispose();
                CheckOnlineTimer = null;
            }
        }
    }
}
