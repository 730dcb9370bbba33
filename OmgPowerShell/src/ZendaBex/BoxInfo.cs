/*
 * Plain string properties describing one box (IP address, serial number, serial code, version,
 * name, channels), with BoxInfoList as a list of them.
 */
using System.Collections.Generic;

namespace ZendaBex
{
    public class BoxInfoList : List<BoxInfo>
    {
    }

    public class BoxInfo
    {
        public string IPAddress { get; set; }
        public string SerialNumber { get; set; }
        public string SerialCode { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
        public string Channels { get; set; }
   }
}
