/*
 * Holds the one-byte command codes that the dialogs pass as the second DataFrame argument, such as
 * CID2_SetPara for single writes and CID2_ScheduleRecord for recording requests; every field is
 * public and writable.
 */
namespace BatteryStudio
{
  public class ProtocolCommand
  {
    public byte CID2_TeleMeter = 66;
    public byte CID2_TeleState = 68;
    public byte CID2_GetAllParas = 71;
    public byte CID2_SetPara = 73;
    public byte CID2_Manufacture = 81;
    public byte CID2_ProtocolVer = 79;
    public byte CID2_GetTime = 77;
    public byte CID2_SetTime = 78;
    public byte CID2_GetHistoryData = 75;
    public byte CID2_TeleCtrlExt = 69;
    public byte CID2_Adjust = 160;
    public byte CID2_SetAllParas = 161;
    public byte CID2_ScheduleRecord = 162;
    public byte CID2_GetPacksNum = 144;
    public byte CID2_SetS_N = 200;
    public byte CID2_GetS_N = 201;
  }
}
