/*
 * Windows helpers built on kernel32. QuerySystemTime reads the high-resolution performance counter
 * as microseconds, pinning the thread to the first CPU during the read and restoring its previous
 * affinity afterwards. SetThreadCpu pins the calling thread to one CPU.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace BatteryStudio
{
    public static class Util
    {
        [DllImport("kernel32.dll")]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private static extern Boolean QueryPerformanceCounter(out long lpPerformanceCount);
        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool QueryPerformanceFrequency(out long frequency);
        [DllImport("Kernel32.dll")]
        private static extern UIntPtr SetThreadAffinityMask(IntPtr hThread, UIntPtr dwThreadAffinityMask);
        [DllImport("Kernel32.dll")]
        private static extern IntPtr GetCurrentThread();
        public static Int64 QuerySystemTime()
        {
            IntPtr currentThread = GetCurrentThread();
            // Mask 1 selects only the first CPU. The old mask is kept so it can be restored below.
            UIntPtr previousMask = SetThreadAffinityMask(currentThread, (UIntPtr)1);

            Int64 freq = 0;
            QueryPerformanceFrequency(out freq);

            Int64 curTime = 0;
            QueryPerformanceCounter(out curTime);
            // Whole seconds and the remainder are scaled separately so curTime * 1,000,000 cannot
            // overflow. Example: freq 10,000,000 and count 25,000,003 give 2 × 1,000,000 +
            // 5,000,003 × 1,000,000 / 10,000,000 = 2,500,000 µs.
            curTime = curTime / freq * 1000000 + curTime % freq * 1000000 / freq;

            SetThreadAffinityMask(currentThread, previousMask);

            return curTime;
        }
        public static void SetThreadCpu(uint cpuIndex)
        {
            // Index 0 selects the first CPU. C# takes the shift count of a 32-bit value modulo 32,
            // so an index of 32 wraps back to bit 0.
            SetThreadAffinityMask(GetCurrentThread(), (UIntPtr)(1u << (int)cpuIndex));
        }
    }
}
