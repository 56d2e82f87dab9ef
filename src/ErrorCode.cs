namespace BatteryStudio
{
    public class ErrorCode
    {
        public const byte illegalCode = 0x01;    //非法功能码
        public const byte illegalAddress = 0x02; //非法地址
        public const byte illegalVaue = 0x03;    //非法数据
        public const byte SDF = 0x04;            //设备故障码
        public const byte CPBN = 0x05;           //请求完成需要很长时间
        public const byte SDB = 0x06;            //设备忙
        public const byte MPE = 0x08;            //存储器校验出错
        public const byte GPU = 0x0A;            //GATEWAY路径不可用
        public const byte GTF = 0x0B;            //GATEWAY目标设备无响应（可能没有此设备）
        public const byte NHR = 0x81;            // No heartbeat response received     
    }
}
