/*
 * Serializable pair of passwords that a new instance starts with fixed defaults, stored through
 * CommonFun.Save in userSetting.dat.
 */
using System;

namespace BatteryStudio
{
    [Serializable]
    public class LoginManage
    {
        /// <summary>
        /// to modify the capacity and record error 
        /// </summary>
        public string adminPsw { get; set; } = "admin";
        /// <summary>
        /// the same mertics as ADMIN
        /// </summary>
        public string gyroPsw { get; set; } = "888888";
    }
}
