/*
 * Manages a table of protocol records stored in an Access database through ODBC and shows them in
 * a grid. Adding a record either inserts a new row or, after the user confirms, updates the row
 * with the same part number name. Every successful change reloads the whole table into the shared
 * protocolList collection. Each protocol name also gets its own folder under main_Dir, and the
 * per-row open button lets the user pick a file there and hands its path to LoadProtocolAction.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BatteryStudio
{
    /// <summary>
    /// protocol management window
    /// </summary>
    public partial class ProtocolDT : Window
    {
        /// <summary>
        /// Bound to ProtocolGrid and refilled in place by LoadProtocolDataBase, so the grid and any
        /// other holder of this reference see the same rows.
        /// </summary>
        public ObservableCollection<ProtocolClass> protocolList = new ObservableCollection<ProtocolClass>();
        /// <summary>
        /// Set by the owner of the window, and called with the chosen file path and true; when it
        /// is null, a chosen file is ignored.
        /// </summary>
        public Func<string, bool, bool> LoadProtocolAction;
        /// <summary>
        /// Root folder for the per-protocol folders; each protocol name becomes a direct subfolder.
        /// </summary>
        public string main_Dir = CommonFun.DefaultBaseDirectory + "\\ProtocolManage";

        public ProtocolDT()
        {
            InitializeComponent();
            // Selecting the first enum value means AddProtocol always finds a selected item to
            // turn into the commun_type text.
            communDriverCombo.ItemsSource = Enum.GetValues(typeof(CommunDriver));
            communDriverCombo.SelectedIndex = 0;
            LoadProtocolDataBase();
        }

        /// <summary>
        /// delete
        /// </summary>
        private void DeleteProtocol_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var proModel = e.Parameter as ProtocolClass;
            // Nothing is deleted unless the user answers OK.
            MessageBoxResult mr = MessageBox.Show(this, Application.Current.TryFindResource("UIDelete") + " " + proModel.ModualName + " ?", Application.Current.TryFindResource("CSPrompt") as string, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (mr == MessageBoxResult.OK)
            {
                // The grid is reloaded only when at least one row was removed.
                if(AccessHelper.ExecuteNonQuery(AccessHelper.protocolMdbConn, string.Format("delete from ProtocolTable where ID = {0}",proModel.ID), null)>0)
                {
                    LoadProtocolDataBase();
                }
            }
        }
        /// <summary>
        /// The delete command is disabled when no row is passed as its parameter.
        /// </summary>
        private void DeleteProtocol_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter == null)
            {
                e.CanExecute = false;
            }
            else
                e.CanExecute = true;
        }
        /// <summary>
        ///load Protocol table from access
        /// </summary>
        public void LoadProtocolDataBase()
        {           
            // Reads every column of every row; each DataRow is turned into a ProtocolClass, and an
            // empty table leaves the grid empty.
            System.Data.DataTable dt = AccessHelper.Adapter(AccessHelper.protocolMdbConn, "select * from ProtocolTable;", new OdbcParameter[0]);

            protocolList.Clear();
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                protocolList.Add(new ProtocolClass(dr));
            }
            this.ProtocolGrid.ItemsSource = protocolList;          
        }

        /// <summary>
        /// add the Protocol model to the database
        /// </summary>
        private void AddProtocol_Click(object sender, RoutedEventArgs e)
        {
            string modelname = modualName.Text;
            string proName = protocolName.Text;
            string proType = communDriverCombo.SelectedItem.ToString();
            if (string.IsNullOrWhiteSpace(modelname) || string.IsNullOrWhiteSpace(proName))
            {
                MessageBox.Show(this, Application.Current.TryFindResource("CSDataFormat") as string, Application.Current.TryFindResource("CSPrompt") as string, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            int result = 0;
            // A duplicate is matched on the part number name only, against the rows currently
            // loaded, not against the database.
            var existModel = protocolList.FirstOrDefault(pc => pc.ModualName == modelname);

            if (existModel != null)
            {
                MessageBoxResult mr = MessageBox.Show(this, Application.Current.Resources["CSPartModel"] + string.Format("“{0}”", modelname) + Application.Current.Resources["UIAlready"] + "," + Application.Current.Resources["UIReplace"], Application.Current.Resources["CSPrompt"] as string, MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Answering No leaves result at 0, so none of the follow-up steps run.
                if (mr == MessageBoxResult.Yes)
                {
                    // ODBC placeholders are positional, so the parameter array below must keep the
                    // same order as the question marks: protocol name, type, then part number.
                    string sql = "update ProtocolTable set protocol_name = ?,commun_type = ? where partnumber_name = ?";
                    OdbcParameter[] pars = new OdbcParameter[]
                    {
                        new OdbcParameter("protocol_name", proName),
                        new OdbcParameter("commun_type", proType),
                        new OdbcParameter("partnumber_name", modelname)
                    };
                    result = AccessHelper.ExecuteNonQuery(AccessHelper.protocolMdbConn, sql, pars);
                }
            }else
            {
                // New rows always start with protocol_version 0.
                string cmdSql = "insert into ProtocolTable(partnumber_name,protocol_name,commun_type,protocol_version) values(?,?,?,0)";
                OdbcParameter[] pars = new OdbcParameter[]
                {
                    new OdbcParameter("partnumber_name", modelname),
                    new OdbcParameter("protocol_name", proName),
                    new OdbcParameter("commun_type", proType)
                };
                result=AccessHelper.ExecuteNonQuery(AccessHelper.protocolMdbConn,cmdSql,pars);
            }           
            if (result > 0)
            {
                LoadProtocolDataBase();
                // Scrolls to the last row, which is not necessarily the row just added or updated.
                ProtocolGrid.ScrollIntoView(ProtocolGrid.Items[ProtocolGrid.Items.Count - 1]);
                modualName.Text = "";
                protocolName.Text = "";
                // The folder is created with the protocol name, not the part number name.
                CreateNameDir(proName);
            }
        }
        public void CreateDir(string subdir)
        {
            // For example, the protocol name "A" gives main_Dir + "\A"; an existing folder is left
            // untouched.
            string dirStr = main_Dir + "\\" + subdir;
            if (!Directory.Exists(dirStr))
            {
                Directory.CreateDirectory(dirStr);
            }
        }
        /// <summary>
        /// 根据名称创建文件夹
        /// </summary>
        /// <param name="name"></param>
        public void CreateNameDir(string name)
        {
            // An empty name is skipped, so no folder is created.
            if (name.Length == 0)
            {
                return;
            }
            CreateDir(name);
        }

        /// <summary>
        /// open folder(browse）
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Each grid row's button carries that row's ProtocolClass as its DataContext.
            var pc = (ProtocolClass)((FrameworkElement)sender).DataContext;
            // The path comes from the protocol name of the row whose button was pressed.
            string dirPath = main_Dir + "\\" + pc.ProtocolName;
            if (!Directory.Exists(dirPath))
            {
                // A missing folder is created only if the user agrees; declining cancels the whole
                // open.
                if (MessageBox.Show(this, Application.Current.TryFindResource("UICreateFile") as string, Application.Current.TryFindResource("CSPrompt") as string, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Directory.CreateDirectory(dirPath);
                }
                else
                {
                    return;
                }
            }


            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.InitialDirectory = (dirPath);
            // The filter label is read from resources, followed by a pattern that matches all
            // files.
            ofd.Filter = Application.Current.TryFindResource("CSAllFiles") + "(*.*)|*.*;";

            if (ofd.ShowDialog() == true)
            {
                // The return value of the callback is not used.
                if(LoadProtocolAction!=null) LoadProtocolAction(ofd.FileName, true);
               
            }
        }

    }
}
