/*
 * Hosts a parameter editor window that shows integer and bit parameters in two data grids and
 * turns the user's edits into protocol frames for the currently displayed pack. Each send command
 * builds a DataFrame (one parameter, one bit group, the module name, or everything at once),
 * raises requestSendEvent with it and then passes its Comment to openPromptDialogEvent. The owner
 * must fill the public fields paraSource, studioCtrl and the three lists before the window loads,
 * because Window_Loaded binds them and every frame builder reads them. Integer parameters and bit
 * groups can also be written to an XML file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace BatteryStudio
{
  public partial class ParaManageDialog : Window, IComponentConnector
  {
    /// <summary>
    /// Text shown after the window title; when it contains a dot it is also offered as the default
    /// file name when saving.
    /// </summary>
    public string paraSource;
    public StudioCtrl studioCtrl;
    /// <summary>
    /// Integer parameters in send order; SetAllParamsFrame needs at least seven entries because the
    /// first seven are sent before a count byte.
    /// </summary>
    public List<ParaIntVar> intParaList;
    /// <summary>
    /// Individual switches shown in bitParaDataGrid; each one reaches its group through
    /// GroupParaVar.
    /// </summary>
    public List<ParaBitVar> bitParaList;
    /// <summary>
    /// Group entries whose GroupData byte carries the packed switches; the full download and the
    /// XML file use these, not the individual switches.
    /// </summary>
    public List<ParaIntVar> bitParaGroupList;

    /// <summary>
    /// Receives every built frame; when no handler is attached, the send commands send nothing and
    /// show no prompt.
    /// </summary>
    public event ParaManageDialog.infoevent requestSendEvent;

    public event OpenPromptDialogEvent openPromptDialogEvent;

    public ParaManageDialog() => this.InitializeComponent();

    /// <summary>
    /// Builds a single-parameter write with three fields: the pack index (1 byte), the parameter
    /// index (1 byte) and the 2-byte raw value that ConvertBack produces from CP_ParaTmprType.
    /// </summary>
    private DataFrame SetIntParamFrame(ParaIntVar srcPara)
    {
      DataFrame dataFrame = new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetPara, new ParaInfo[3]
      {
        new ParaInfo { ByteNum = 1, Value = this.studioCtrl.CurDispPackIndex },
        new ParaInfo { ByteNum = 1, Value = srcPara.ParaIndex },
        new ParaInfo { ByteNum = 2, Value = srcPara.ConvertBack(this.studioCtrl.CP_ParaTmprType) }
      });
      // The comment is later shown as the prompt text and names the pack, the parameter and its
      // displayed value.
      dataFrame.Comment = $"{Application.Current.Resources["CSSet"]}Pack#{this.studioCtrl.CurDispPackIndex}{Application.Current.Resources["CSParameters"]}【{srcPara.VarName}】:{srcPara.VarValue}";
      return dataFrame;
    }

    /// <summary>
    /// Writes a switch by sending its whole group byte, so every other switch in the same group is
    /// sent with its current state too; the index is the group's, not the switch's.
    /// </summary>
    private DataFrame SetBitParamFrame(ParaBitVar srcPara)
    {
      DataFrame dataFrame = new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetPara, new ParaInfo[3]
      {
        new ParaInfo { ByteNum = 1, Value = this.studioCtrl.CurDispPackIndex },
        new ParaInfo { ByteNum = 1, Value = srcPara.GroupParaVar.ParaIndex },
        new ParaInfo { ByteNum = 1, Value = srcPara.GroupParaVar.GroupData }
      });
      dataFrame.Comment = Application.Current.Resources["CSSet"] + $"Pack#{this.studioCtrl.CurDispPackIndex}" + Application.Current.Resources["CSFunctionSwitch"] + $"【{srcPara.VarName}】{srcPara.VarValue}";
      return dataFrame;
    }

    private DataFrame SetAllParamsFrame()
    {
      // One slot for the pack index, one count byte before the remaining integer parameters, one
      // count byte before the group bytes (the +3), and ten module-name bytes. With 12 integer
      // parameters and 2 groups there are 12 + 2 + 3 + 10 = 27 slots: slot 0 holds the pack, slots
      // 1-7 the first seven values, slot 8 the count 5, slots 9-13 the other five values, slot 14
      // the group count 2, slots 15-16 the groups, and slots 17-26 the name.
      ParaInfo[] info = new ParaInfo[this.intParaList.Count + this.bitParaGroupList.Count + 3 + 10];
      info[0].ByteNum = 1;
      info[0].Value = this.studioCtrl.CurDispPackIndex;
      int index = 1;
      // The first seven integer parameters go out with no count in front of them.
      for (int i = 0; i < 7; ++i)
      {
        info[index].ByteNum = 2;
        info[index].Value = this.intParaList[i].ConvertBack(this.studioCtrl.CP_ParaTmprType);
        ++index;
      }
      info[index].ByteNum = 1;
      // Count of the integer parameters that follow, one byte wide.
      info[index].Value = this.intParaList.Count - 7;
      ++index;
      for (int i = 7; i < this.intParaList.Count; ++i)
      {
        info[index].ByteNum = 2;
        info[index].Value = this.intParaList[i].ConvertBack(this.studioCtrl.CP_ParaTmprType);
        ++index;
      }
      info[index].ByteNum = 1;
      info[index].Value = this.bitParaGroupList.Count;
      ++index;
      for (int i = 0; i < this.bitParaGroupList.Count; ++i)
      {
        info[index].ByteNum = 1;
        info[index].Value = this.bitParaGroupList[i].GroupData;
        ++index;
      }
      // The module name fills exactly ten one-byte slots: shorter names are padded with 32
      // (space), and longer ones are cut after ten characters.
      for (int i = 0; i < 10; ++i)
      {
        info[index].ByteNum = 1;
        info[index].Value = i >= this.studioCtrl.ParaModualName.Length ? 32 : this.studioCtrl.ParaModualName[i];
        ++index;
      }
      return new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetAllParas, info)
      {
        Comment = $"{Application.Current.Resources["CSSet"]}{Application.Current.Resources["CSAll"]}{Application.Current.Resources["CSParameters"]}(Pack#{this.studioCtrl.CurDispPackIndex})"
      };
    }

    /// <summary>
    /// Writes only the module name, under the single-parameter command, using the same ten-byte
    /// space-padded layout as the end of SetAllParamsFrame.
    /// </summary>
    private DataFrame SetModualTypeParamFrame(string modualName)
    {
      ParaInfo[] info = new ParaInfo[12];
      info[0].ByteNum = 1;
      info[0].Value = this.studioCtrl.CurDispPackIndex;
      info[1].ByteNum = 1;
      // The index slot holds CP_BitParaStartIndex plus CP_BitParaByteNum, the position right after
      // the bit-parameter bytes.
      info[1].Value = this.studioCtrl.CP_BitParaStartIndex + this.studioCtrl.CP_BitParaByteNum;
      for (int i = 0; i < 10; ++i)
      {
        info[2 + i].ByteNum = 1;
        info[2 + i].Value = i >= modualName.Length ? 32 : modualName[i];
      }
      return new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetPara, info)
      {
        Comment = Application.Current.Resources["CSSet"] + $"Pack#{this.studioCtrl.CurDispPackIndex}" + Application.Current.Resources["CSPartModel"] + $"【{modualName}】"
      };
    }

    /// <summary>
    /// The grids bind to the caller's lists directly, so grid edits change the same objects that
    /// the frame builders and SaveParamFile read.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.intParaDataGrid.ItemsSource = this.intParaList;
      this.bitParaDataGrid.ItemsSource = this.bitParaList;
      this.mainGrid.DataContext = this.studioCtrl;
      this.SetTitle(this.paraSource);
    }

    private void SetTitle(string postMsg) => this.Title = $"{Application.Current.Resources["CSParameterManagement"]} - {postMsg}";

    /// <summary>
    /// The command parameter is the string "BitPara", the string "ModualType" or a boxed row index
    /// of an integer parameter; all three also require an open link, loaded parameters and a login.
    /// </summary>
    private void SendOnePara_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      if (e.Parameter == null)
      {
        e.CanExecute = false;
      }
      else
      {
        string parameter = e.Parameter as string;
        bool flag = this.studioCtrl.LinkOn && this.studioCtrl.ParamLoaded && this.studioCtrl.Login;
        if (parameter == "BitPara")
        {
          e.CanExecute = flag;
        }
        else
        {
          if (parameter == "ModualType")
          {
            e.CanExecute = flag;
            return;
          }
          // An integer row cannot be sent while its grid row shows a validation error.
          int paraIndex = (int) e.Parameter;
          if (this.intParaDataGrid != null && !CommonFun.DataGridRowHasError(this.intParaDataGrid, paraIndex))
            e.CanExecute = flag;
          else
            e.CanExecute = false;
        }
      }
    }

    private void SendOnePara_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DataFrame dataFrame;
      // Non-string parameters (row indices) fall through to the default branch, which sends the
      // selected integer parameter.
      switch (e.Parameter as string)
      {
        case "BitPara":
          // CommitEdit first pushes any pending cell edit into the bound item; without it the
          // frame would carry the old value.
          this.bitParaDataGrid.CommitEdit();
          dataFrame = this.SetBitParamFrame(this.bitParaDataGrid.SelectedItem as ParaBitVar);
          break;
        case "ModualType":
          dataFrame = this.SetModualTypeParamFrame(this.studioCtrl.ParaModualName);
          break;
        default:
          this.intParaDataGrid.CommitEdit();
          dataFrame = this.SetIntParamFrame(this.intParaDataGrid.SelectedItem as ParaIntVar);
          break;
      }
      // The frame is built even when nobody listens, but it is then neither sent nor prompted.
      if (this.requestSendEvent == null)
        return;
      this.requestSendEvent(this, new RequestSendEventArgs(dataFrame));
      this.openPromptDialogEvent(dataFrame.Comment);
    }

    private void DownLoadAllParams_CanExcecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // A full download is blocked if any integer row has an error, not just the selected one.
      if (this.studioCtrl != null && this.intParaDataGrid != null && !CommonFun.DataGridRowsHasError(this.intParaDataGrid))
        e.CanExecute = this.studioCtrl.LinkOn && this.studioCtrl.ParamLoaded && this.studioCtrl.Login;
      else
        e.CanExecute = false;
    }

    private void DownLoadAllParams_Excecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.requestSendEvent == null)
        return;
      DataFrame dataFrame = this.SetAllParamsFrame();
      this.requestSendEvent(this, new RequestSendEventArgs(dataFrame));
      this.openPromptDialogEvent(dataFrame.Comment);
    }

    private void SaveParamFile_CanExcecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // Saving needs loaded parameters but, unlike sending, no link or login.
      if (this.studioCtrl != null && this.intParaDataGrid != null && !CommonFun.DataGridRowsHasError(this.intParaDataGrid))
        e.CanExecute = this.studioCtrl.ParamLoaded;
      else
        e.CanExecute = false;
    }

    private void SaveParamFile_Excecuted(object sender, ExecutedRoutedEventArgs e)
    {
      Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
      saveFileDialog.Title = Application.Current.Resources["CSSaveAs"] as string;
      saveFileDialog.Filter = $"{Application.Current.Resources["CSParameterFile"]}(*.xml)|*.xml|{Application.Current.Resources["CSAllFiles"]}(*.*)|*.*";
      // A source containing a dot is treated as a file name and reused; otherwise the proposed
      // name is the localized parameters label plus the local time in yyyyMMdd_HHmm form.
      if (this.paraSource.Contains("."))
        saveFileDialog.FileName = this.paraSource;
      else
        saveFileDialog.FileName = $"{Application.Current.Resources["CSParameters"]} {DateTime.Now:yyyyMMdd_HHmm}";
      // ShowDialog returns false or null when the dialog is cancelled, and then nothing is
      // written.
      if (saveFileDialog.ShowDialog() != true)
        return;
      this.SaveParamFile(saveFileDialog.FileName, this.intParaList);
      // The title switches to the saved file's name without its path.
      this.SetTitle(saveFileDialog.SafeFileName);
      MessageBox.Show(Application.Current.Resources["CSParametersSaved"] as string, Application.Current.Resources["CSPrompt"] as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    private void exitButton_Click(object sender, RoutedEventArgs e) => this.Close();

    /// <summary>
    /// Produces a paraGroup root holding a filetype element with the text Parameter, a modualName
    /// element, one parameter element (Name, Value, Unit) per integer parameter in list order, and
    /// then one param_bit_group element (Name, Value) per group. Doc.Save overwrites an existing
    /// file.
    /// </summary>
    private void SaveParamFile(string fileName, List<ParaIntVar> paraList)
    {
      XmlDocument doc = new XmlDocument();
      XmlNode declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
      XmlElement paraGroup = doc.CreateElement("paraGroup");
      XmlElement fileType = doc.CreateElement("filetype");
      XmlText fileTypeText = doc.CreateTextNode("Parameter");
      fileType.AppendChild(fileTypeText);
      // InsertAfter with LastChild appends at the end; on the still-empty element LastChild is
      // null and the node becomes the first child.
      paraGroup.InsertAfter(fileType, paraGroup.LastChild);
      XmlElement modualNameElement = doc.CreateElement("modualName");
      XmlText modualNameText = doc.CreateTextNode(this.studioCtrl.ParaModualName);
      modualNameElement.AppendChild(modualNameText);
      paraGroup.InsertAfter(modualNameElement, paraGroup.LastChild);
      foreach (ParaIntVar paraIntVar in paraList)
      {
        XmlElement parameter = doc.CreateElement("parameter");
        XmlElement name = doc.CreateElement("Name");
        XmlElement value = doc.CreateElement("Value");
        XmlElement unit = doc.CreateElement("Unit");
        XmlText nameText = doc.CreateTextNode(paraIntVar.VarName);
        // The scale sets the decimals: 0.001 gives F3, 0.01 gives F2 and 0.1 gives F1, while any
        // other scale casts to int, which drops the fraction (12.7 becomes "12").
        XmlText valueText = paraIntVar.VarScale != 0.001M ? (paraIntVar.VarScale != 0.01M ? (paraIntVar.VarScale != 0.1M ? doc.CreateTextNode(((int) paraIntVar.VarValue).ToString()) : doc.CreateTextNode(paraIntVar.VarValue.ToString("F1"))) : doc.CreateTextNode(paraIntVar.VarValue.ToString("F2"))) : doc.CreateTextNode(paraIntVar.VarValue.ToString("F3"));
        XmlText unitText = doc.CreateTextNode(paraIntVar.VarUnit);
        name.AppendChild(nameText);
        value.AppendChild(valueText);
        unit.AppendChild(unitText);
        parameter.AppendChild(name);
        parameter.AppendChild(value);
        parameter.AppendChild(unit);
        paraGroup.InsertAfter(parameter, paraGroup.LastChild);
      }
      foreach (ParaIntVar bitParaGroup in this.bitParaGroupList)
      {
        XmlElement bitGroup = doc.CreateElement("param_bit_group");
        XmlElement bitGroupName = doc.CreateElement("Name");
        XmlElement bitGroupValue = doc.CreateElement("Value");
        XmlText bitGroupNameText = doc.CreateTextNode(bitParaGroup.VarName);
        // Group bytes are written as two uppercase hex digits, so 10 becomes "0A".
        XmlText bitGroupValueText = doc.CreateTextNode(bitParaGroup.GroupData.ToString("X2"));
        bitGroupName.AppendChild(bitGroupNameText);
        bitGroupValue.AppendChild(bitGroupValueText);
        bitGroup.AppendChild(bitGroupName);
        bitGroup.AppendChild(bitGroupValue);
        paraGroup.InsertAfter(bitGroup, paraGroup.LastChild);
      }
      doc.InsertAfter(paraGroup, doc.LastChild);
      // The declaration goes in front of the root after the root has been added, so it ends up as
      // the document's first node.
      doc.InsertBefore(declaration, paraGroup);
      doc.Save(fileName);
    }

    /// <summary>
    /// Handler shape for requestSendEvent; the frame travels inside RequestSendEventArgs.
    /// </summary>
    public delegate void infoevent(object sender, RequestSendEventArgs e);
  }
}
