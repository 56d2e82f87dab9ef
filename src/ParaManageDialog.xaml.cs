using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;

namespace BatteryStudio
{
  public partial class ParaManageDialog : Window, IComponentConnector
  {
    public string paraSource;
    public StudioCtrl studioCtrl;
    public List<ParaIntVar> intParaList;
    public List<ParaBitVar> bitParaList;
    public List<ParaIntVar> bitParaGroupList;

    public event ParaManageDialog.infoevent requestSendEvent;

    public event OpenPromptDialogEvent openPromptDialogEvent;

    public ParaManageDialog() => this.InitializeComponent();

    private DataFrame SetIntParamFrame(ParaIntVar srcPara)
    {
      DataFrame dataFrame = new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetPara, new ParaInfo[3]
      {
        new ParaInfo { ByteNum = (byte) 1, Value = (short) this.studioCtrl.CurDispPackIndex },
        new ParaInfo { ByteNum = (byte) 1, Value = (short) srcPara.ParaIndex },
        new ParaInfo { ByteNum = (byte) 2, Value = (short) srcPara.ConvertBack(this.studioCtrl.CP_ParaTmprType) }
      });
      dataFrame.Comment = $"{Application.Current.Resources[(object) "CSSet"]}Pack#{this.studioCtrl.CurDispPackIndex}{Application.Current.Resources[(object) "CSParameters"]}【{srcPara.VarName}】:{srcPara.VarValue}";
      return dataFrame;
    }

    private DataFrame SetBitParamFrame(ParaBitVar srcPara)
    {
      DataFrame dataFrame = new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetPara, new ParaInfo[3]
      {
        new ParaInfo { ByteNum = (byte) 1, Value = (short) this.studioCtrl.CurDispPackIndex },
        new ParaInfo { ByteNum = (byte) 1, Value = (short) srcPara.GroupParaVar.ParaIndex },
        new ParaInfo { ByteNum = (byte) 1, Value = (short) srcPara.GroupParaVar.GroupData }
      });
      dataFrame.Comment = Application.Current.Resources[(object) "CSSet"] + $"Pack#{this.studioCtrl.CurDispPackIndex}" + Application.Current.Resources[(object) "CSFunctionSwitch"] + $"【{srcPara.VarName}】{srcPara.VarValue}";
      return dataFrame;
    }

    private DataFrame SetAllParamsFrame()
    {
      ParaInfo[] info = new ParaInfo[this.intParaList.Count + this.bitParaGroupList.Count + 3 + 10];
      info[0].ByteNum = (byte) 1;
      info[0].Value = (short) this.studioCtrl.CurDispPackIndex;
      int index = 1;
      for (int i = 0; i < 7; ++i)
      {
        info[index].ByteNum = (byte) 2;
        info[index].Value = (short) this.intParaList[i].ConvertBack(this.studioCtrl.CP_ParaTmprType);
        ++index;
      }
      info[index].ByteNum = (byte) 1;
      info[index].Value = (short) (this.intParaList.Count - 7);
      ++index;
      for (int i = 7; i < this.intParaList.Count; ++i)
      {
        info[index].ByteNum = (byte) 2;
        info[index].Value = (short) this.intParaList[i].ConvertBack(this.studioCtrl.CP_ParaTmprType);
        ++index;
      }
      info[index].ByteNum = (byte) 1;
      info[index].Value = (short) this.bitParaGroupList.Count;
      ++index;
      for (int i = 0; i < this.bitParaGroupList.Count; ++i)
      {
        info[index].ByteNum = (byte) 1;
        info[index].Value = (short) this.bitParaGroupList[i].GroupData;
        ++index;
      }
      for (int i = 0; i < 10; ++i)
      {
        info[index].ByteNum = (byte) 1;
        info[index].Value = i >= this.studioCtrl.ParaModualName.Length ? (short) 32 : (short) this.studioCtrl.ParaModualName[i];
        ++index;
      }
      return new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetAllParas, info)
      {
        Comment = $"{Application.Current.Resources[(object) "CSSet"]}{Application.Current.Resources[(object) "CSAll"]}{Application.Current.Resources[(object) "CSParameters"]}(Pack#{this.studioCtrl.CurDispPackIndex})"
      };
    }

    private DataFrame SetModualTypeParamFrame(string modualName)
    {
      ParaInfo[] info = new ParaInfo[12];
      info[0].ByteNum = (byte) 1;
      info[0].Value = (short) this.studioCtrl.CurDispPackIndex;
      info[1].ByteNum = (byte) 1;
      info[1].Value = (short) (this.studioCtrl.CP_BitParaStartIndex + (int) this.studioCtrl.CP_BitParaByteNum);
      for (int i = 0; i < 10; ++i)
      {
        info[2 + i].ByteNum = (byte) 1;
        info[2 + i].Value = i >= modualName.Length ? (short) 32 : (short) modualName[i];
      }
      return new DataFrame(this.studioCtrl.RemoteProtocolVer, this.studioCtrl.ProtocolCmd.CID2_SetPara, info)
      {
        Comment = Application.Current.Resources[(object) "CSSet"] + $"Pack#{this.studioCtrl.CurDispPackIndex}" + Application.Current.Resources[(object) "CSPartModel"] + $"【{modualName}】"
      };
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.intParaDataGrid.ItemsSource = this.intParaList;
      this.bitParaDataGrid.ItemsSource = this.bitParaList;
      this.mainGrid.DataContext = this.studioCtrl;
      this.SetTitle(this.paraSource);
    }

    private void SetTitle(string postMsg) => this.Title = $"{Application.Current.Resources[(object) "CSParameterManagement"]} - {postMsg}";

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
          int parameter1 = (int) e.Parameter;
          if (this.intParaDataGrid != null && !CommonFun.DataGridRowHasError(this.intParaDataGrid, parameter1))
            e.CanExecute = flag;
          else
            e.CanExecute = false;
        }
      }
    }

    private void SendOnePara_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      DataFrame dataFrame;
      switch (e.Parameter as string)
      {
        case "BitPara":
          this.bitParaDataGrid.CommitEdit();
          ParaBitVar selectedItem1 = this.bitParaDataGrid.SelectedItem as ParaBitVar;
          dataFrame = this.SetBitParamFrame(selectedItem1);
          break;
        case "ModualType":
          dataFrame = this.SetModualTypeParamFrame(this.studioCtrl.ParaModualName);
          break;
        default:
          this.intParaDataGrid.CommitEdit();
          ParaIntVar selectedItem2 = this.intParaDataGrid.SelectedItem as ParaIntVar;
          dataFrame = this.SetIntParamFrame(selectedItem2);
          break;
      }
      if (this.requestSendEvent == null)
        return;
      this.requestSendEvent(this, new RequestSendEventArgs(dataFrame));
      this.openPromptDialogEvent(dataFrame.Comment);
    }

    private void DownLoadAllParams_CanExcecute(object sender, CanExecuteRoutedEventArgs e)
    {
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
      if (this.studioCtrl != null && this.intParaDataGrid != null && !CommonFun.DataGridRowsHasError(this.intParaDataGrid))
        e.CanExecute = this.studioCtrl.ParamLoaded;
      else
        e.CanExecute = false;
    }

    private void SaveParamFile_Excecuted(object sender, ExecutedRoutedEventArgs e)
    {
      Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
      saveFileDialog.Title = Application.Current.Resources[(object) "CSSaveAs"] as string;
      saveFileDialog.Filter = $"{Application.Current.Resources[(object) "CSParameterFile"]}(*.xml)|*.xml|{Application.Current.Resources[(object) "CSAllFiles"]}(*.*)|*.*";
      if (this.paraSource.Contains("."))
        saveFileDialog.FileName = this.paraSource;
      else
        saveFileDialog.FileName = $"{Application.Current.Resources[(object) "CSParameters"]} {DateTime.Now:yyyyMMdd_HHmm}";
      if (saveFileDialog.ShowDialog() != true)
        return;
      this.SaveParamFile(saveFileDialog.FileName, this.intParaList);
      this.SetTitle(saveFileDialog.SafeFileName);
      MessageBox.Show(Application.Current.Resources[(object) "CSParametersSaved"] as string, Application.Current.Resources[(object) "CSPrompt"] as string, MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    private void exitButton_Click(object sender, RoutedEventArgs e) => this.Close();

    private void SaveParamFile(string fileName, List<ParaIntVar> paraList)
    {
      XmlDocument doc = new XmlDocument();
      XmlNode declaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
      XmlElement element1 = doc.CreateElement("paraGroup");
      XmlElement element2 = doc.CreateElement("filetype");
      XmlText textNode1 = doc.CreateTextNode("Parameter");
      element2.AppendChild(textNode1);
      element1.InsertAfter(element2, element1.LastChild);
      XmlElement element3 = doc.CreateElement("modualName");
      XmlText textNode2 = doc.CreateTextNode(this.studioCtrl.ParaModualName);
      element3.AppendChild(textNode2);
      element1.InsertAfter(element3, element1.LastChild);
      foreach (ParaIntVar paraIntVar in paraList)
      {
        XmlElement element4 = doc.CreateElement("parameter");
        XmlElement element5 = doc.CreateElement("Name");
        XmlElement element6 = doc.CreateElement("Value");
        XmlElement element7 = doc.CreateElement("Unit");
        XmlText textNode3 = doc.CreateTextNode(paraIntVar.VarName);
        XmlText textNode4 = paraIntVar.VarScale != 0.001M ? (paraIntVar.VarScale != 0.01M ? (paraIntVar.VarScale != 0.1M ? doc.CreateTextNode(((int) paraIntVar.VarValue).ToString()) : doc.CreateTextNode(paraIntVar.VarValue.ToString("F1"))) : doc.CreateTextNode(paraIntVar.VarValue.ToString("F2"))) : doc.CreateTextNode(paraIntVar.VarValue.ToString("F3"));
        XmlText textNode5 = doc.CreateTextNode(paraIntVar.VarUnit);
        element5.AppendChild(textNode3);
        element6.AppendChild(textNode4);
        element7.AppendChild(textNode5);
        element4.AppendChild(element5);
        element4.AppendChild(element6);
        element4.AppendChild(element7);
        element1.InsertAfter(element4, element1.LastChild);
      }
      foreach (ParaIntVar bitParaGroup in this.bitParaGroupList)
      {
        XmlElement element8 = doc.CreateElement("param_bit_group");
        XmlElement element9 = doc.CreateElement("Name");
        XmlElement element10 = doc.CreateElement("Value");
        XmlText textNode6 = doc.CreateTextNode(bitParaGroup.VarName);
        XmlText textNode7 = doc.CreateTextNode(bitParaGroup.GroupData.ToString("X2"));
        element9.AppendChild(textNode6);
        element10.AppendChild(textNode7);
        element8.AppendChild(element9);
        element8.AppendChild(element10);
        element1.InsertAfter(element8, element1.LastChild);
      }
      doc.InsertAfter(element1, doc.LastChild);
      doc.InsertBefore(declaration, element1);
      doc.Save(fileName);
    }

    public delegate void infoevent(object sender, RequestSendEventArgs e);
  }
}
