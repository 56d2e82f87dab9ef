/*
 * Covers parameter value handling and small CommonFun helpers. ConvertFill turns a raw register
 * into a scaled, unit-converted value and ConvertBack must return the same raw number; bit
 * parameters write through to a shared group word and raise PropertyChanged once per change.
 */
using System;
using System.IO;
using BatteryStudio;
using Xunit;

namespace BatteryStudio.Tests
{
    public class ParaTests
    {
        [Fact]
        public void ConvertBackGivesTheRawValueThatConvertFillTook()
        {
            ParaIntVar voltage = new ParaIntVar { VarUnit = "V", VarScale = 0.001M, VarDataType = DataInfoType.Decimal };
            ParaIntVar temperature = new ParaIntVar { VarUnit = "℃", VarScale = 0.1M, VarDataType = DataInfoType.Decimal };

            // 3650 × 0.001 = 3.650 V, left as is since V isn't a temperature; 65526 read as signed
            // 16 bits is -10, × 0.1 = -1.0 ℃, which is 30.2 °F.
            voltage.ConvertFill(3650, "°F");
            temperature.ConvertFill(65526, "°F");

            Assert.Equal(3.650M, (decimal)voltage.VarValue);
            Assert.Equal(30.2M, (decimal)temperature.VarValue);
            Assert.Equal(3650, voltage.ConvertBack("°F"));
            // The cast to ushort makes -10 and 65526 equal, so either form of the raw value
            // passes.
            Assert.Equal(65526, (ushort)temperature.ConvertBack("°F"));
        }

        [Fact]
        public void BitParameterSetsAndClearsItsBitInItsGroup()
        {
            ParaIntVar group = new ParaIntVar { GroupData = 0x01 };
            // Setting bit 2 of 0x01 gives 0x05 and clearing it gives 0x01 again; each of the two
            // changes raises PropertyChanged once.
            ParaBitVar bit = new ParaBitVar { GroupParaVar = group, BitIndex = 2 };
            int changes = 0;
            bit.PropertyChanged += (s, e) => changes++;

            bit.VarValue = true;
            Assert.Equal(0x05, group.GroupData);
            Assert.True(bit.VarValue);

            bit.VarValue = false;
            Assert.Equal(0x01, group.GroupData);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void GetSelectCntCountsTheSetBits()
        {
            Assert.Equal(0, StudioCtrl.GetSelectCnt(0));
            // 0x8005 has bits 15, 2 and 0 set.
            Assert.Equal(3, StudioCtrl.GetSelectCnt(0x8005));
        }

        [Fact]
        public void DayPasswordDependsOnTheDate()
        {
            // The same date gives the same six digits, the next date other ones.
            string day = CommonFun.BaseSNToPsw("2026-12-14");

            Assert.Matches("^[0-9]{6}$", day);
            Assert.Equal(day, CommonFun.BaseSNToPsw("2026-12-14"));
            Assert.NotEqual(day, CommonFun.BaseSNToPsw("2026-12-15"));
        }

        [Fact]
        public void SavedLoginReadsBack()
        {
            string file = Path.GetTempFileName();
            // Save and Load must round-trip a LoginManage through a file.
            CommonFun.Save(new LoginManage { adminPsw = "a1", gyroPsw = "g2" }, file);

            LoginManage read = CommonFun.Load<LoginManage>(file);

            Assert.Equal("a1", read.adminPsw);
            Assert.Equal("g2", read.gyroPsw);
            File.Delete(file);
        }
    }
}
