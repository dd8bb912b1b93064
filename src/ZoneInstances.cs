/*
 * Plain data classes for a JSON reply that lists zone instances: a success flag plus rows, each
 * with a map instance's name, port, status and timing values. The nullable dates allow rows that
 * carry no timestamp at all.
 */
using System;
using System.Collections.Generic;

namespace RPGWorldServer
{
    public class ZoneInstances
    {
        public bool success { get; set; }
        public List<ZoneInstance> rows { get; set; }
    }

    public class ZoneInstance
    {
        public int MapInstanceID { get; set; }
        public string MapName { get; set; }
        public int Port { get; set; }
        public int Status { get; set; }
        public DateTime? LastServerEmptyDate { get; set; }
        public int MinutesServerHasBeenEmpty { get; set; }
        public int MinutesToShutdownAfterEmpty { get; set; }
        public DateTime? LastUpdateFromServer { get; set; }
        public int MinutesSinceLastUpdate { get; set; }
    }
}
