/*
 * Holds the scale's serial-port and parsing settings loaded from configuration. `ScaleValues`
 * turns the raw strings into `System.IO.Ports` enums by case-insensitive name, and it supplies
 * default regexes when none are configured.
 */
using System;
using System.IO.Ports;
using KafkaQueue.Config;
using RecordWeight.Wrappers;

namespace RecordWeight.Config
{
    /// <summary>
    /// Property names follow the configuration keys, so renaming one stops that value from loading.
    /// </summary>
    public class Scale
    {
        public string name { get; set; }
        public string port_name { get; set; }
        public int speed { get; set; }
        public int data_bits { get; set; }
        public string stop_bits { get; set; }
        public string parity { get; set; }
        public string flow_control { get; set; } // None, XOnXOff, RequestToSend, RequestToSendXOnXOff
        public string weight_regex { get; set; }
        public string display_weight_regex { get; set; }
        public int waiting_time { get; set; } // in milliseconds
        public int buffer_waiting_time { get; set; } // in milliseconds
    }

    public class ScaleValues : BaseConfigValues
    {
        public Scale scale { get; set; }

        public Scale GetScale() {
            return this.scale;
        }

        public Parity GetParity() {
            // With ignoreCase set, "even" and "Even" both parse. A null, empty or unknown name
            // throws, so a bad setting fails when the port is configured.
            return (Parity)Enum.Parse(typeof(Parity), GetScale().parity, true);
        }

        public int GetDataBits() {
            return GetScale().data_bits;
        }

        public System.IO.Ports.StopBits GetStopBits() {
            return (System.IO.Ports.StopBits)Enum.Parse(typeof(System.IO.Ports.StopBits), GetScale().stop_bits, true);
        }

        public Handshake GetFlowControl() {
            return (Handshake)Enum.Parse(typeof(Handshake), GetScale().flow_control, true);
        }

        public string GetScaleName() {
            return GetScale().name;
        }

        public string GetWeightRegex() {
            var regex = GetScale().weight_regex;
            // Blank or whitespace-only values count as missing and fall back to the default.
            if (regex != null && regex.Trim().Length > 0)
            {
                return regex;
            }
            
            // The default takes the first run of digits, e.g. "120" from "120 kg".
            return @"\d+";
        }

        public string GetDisplayWeightRegex() {
            var regex = GetScale().display_weight_regex;
            if (regex != null && regex.Trim().Length > 0)
            {
                return regex;
            }
            
            // The default is digits, optional spaces, then a two-character unit at a word
            // boundary, e.g. "W: 120 kg" gives "120 kg".
            return @"\d+(\s*)\w{2}\b";
        }
    }
}
