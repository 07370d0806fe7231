/*
 * Carries a device's system report, deserialized from short keys: CPU, memory, storage, battery
 * and version strings, user details, mode flags and the SD card path. Most values arrive as
 * strings and are kept unparsed. The bool and int members default to false and 0 when their key is
 * missing.
 */
using System.Runtime.Serialization;

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class SysInfoClass
    {
        [DataMember(Name = "cpu")]
        public string cpuinfo { get; set; }
         
        [DataMember(Name = "mem")] 
        public string meminfo { get; set; }

        [DataMember(Name = "rom")] 
        public string rominfo { get; set; }                   

        [DataMember(Name = "sd")] 
        public string sdinfo { get; set; }                 

        [DataMember(Name = "dc")] 
        public string batteryinfo { get; set; }    
               
        [DataMember(Name = "ver")] 
        public string versioninfo { get; set; }    
                
        [DataMember(Name = "rmsd")] 
        public string removablesdinfo { get; set; }        
        
        /// <summary>
        /// A missing sbk key leaves this false, as with the other bool members.
        /// </summary>
        [DataMember(Name = "sbk")] 
        public bool supportBackup { get; set; }       
        
        [DataMember(Name = "bas")] 
        public string batterystatus { get; set; }                      
        
        [DataMember(Name = "sdsize")] 
        public string sdsize { get; set; }                
        
        [DataMember(Name = "sbs")]
        public bool supportSMS { get; set; }
        
        [DataMember(Name = "rom_ver")]
        public string buildversion { get; set; }
        
        [DataMember(Name = "imei")]
        public string imei { get; set; }
        
        [DataMember(Name = "pctool_ver")]
        public string pctoolversion { get; set; }
        
        [DataMember(Name = "cu_name")]
        public string CurrentUserName { get; set; }
        
        [DataMember(Name = "cu_id")]
        public string CurrentUserID { get; set; }
        
        [DataMember(Name = "is_own")]
        public bool IsOwner { get; set; }
        
        [DataMember(Name = "usr_cnt")]
        public int DeviceUserCount { get; set; }
        
        [DataMember(Name = "dkm")]
        public bool isDockMode { get; set; }
        
        [DataMember(Name = "sdp")]
        public string SDCardPath { get; set; }

        /// <summary>
        /// Covers only six of the fields, in the order rom, version, CPU, memory, SD, battery.
        /// Concatenating a null string adds nothing, so with only rominfo set to x the result is
        /// rominfo:x,versioninfo:,cpuinfo:,meminfo:,sdinfo:,batteryinfo:.
        /// </summary>
        public override string ToString()
        {
            string strValue = "rominfo:" + this.rominfo
                + ",versioninfo:" + this.versioninfo
                + ",cpuinfo:" + this.cpuinfo
                + ",meminfo:" + this.meminfo
                + ",sdinfo:" + this.sdinfo
                + ",batteryinfo:" + this.batteryinfo;
            return strValue;
        }
    }
}
