/*
 * Writes values under the HKLM App Paths keys for two executables, storing the directory of the
 * running assembly as "Path". The two-argument overload also stores dqbh under a value named by
 * nsrsbh in the same key. Both return false on any exception, such as missing rights to write
 * HKLM. Path.Combine with an empty second part returns dir unchanged.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Reflection;

namespace ClassLibrary1
{
    public class RegistManage
    {
        //修改注册表
        public static bool change(string nsrsbh,string dqbh)
        {
            try
            {
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string value = Path.Combine(dir, "");

                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\66kp.exe", "Path", value);
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\66kp.exe", nsrsbh, dqbh);
  
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }         
        }

        //修改注册表
        public static bool change()
        {
            try
            {
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string value = Path.Combine(dir, "");
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\fwkp.exe", "Path", value);
                return true;

            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
