/*
 * Loads the shipped settings file into ScaleValues through ConfigLoader, with changes made for
 * each test, and checks the getters. They should return the shipped port values, parse parity,
 * stop bits and flow control into the SerialPort enums regardless of letter case, fall back to a
 * default weight regex when it is blank, and throw for an unknown parity.
 */
using System;
using System.IO.Ports;
using KafkaQueue.Config;
using Newtonsoft.Json.Linq;
using RecordWeight.Config;
using Xunit;

namespace WeightScaleTests
{
    public class SettingsTests
    {
        /// <summary>
        /// Each call writes a new file, so one test's changes never reach another.
        /// </summary>
        private static ScaleValues Load(Action<JObject> change) {
            return new ConfigLoader<ScaleValues>(TestHost.WriteSettings(change)).GetConfigValues();
        }

        [Fact]
        public void PortSettingsLoadAndParseWhateverTheirCase() {
            var values = Load(s => {
                s["scale"]["parity"] = "even";
                s["scale"]["stop_bits"] = "TWO";
                s["scale"]["flow_control"] = "xonxoff";
            });

            // Values the test leaves alone come from the shipped scale.json: COM1, 9600, 8 data
            // bits and the queue weight_scale.
            Assert.Equal("COM1", values.GetScale().port_name);
            Assert.Equal(9600, values.GetScale().speed);
            Assert.Equal(8, values.GetDataBits());
            Assert.Equal(Parity.Even, values.GetParity());
            Assert.Equal(StopBits.Two, values.GetStopBits());
            Assert.Equal(Handshake.XOnXOff, values.GetFlowControl());
            Assert.Equal("weight_scale", values.GetServerQueueName());
        }

        [Fact]
        public void BlankRegexFallsBackToTheDefaultAndAGivenOneIsKept() {
            var values = Load(s => {
                // A value of only spaces counts as blank, so GetWeightRegex returns the default
                // \d+.
                s["scale"]["weight_regex"] = "   ";
                s["scale"]["display_weight_regex"] = @"\d+\.\d+ kg";
            });

            Assert.Equal(@"\d+", values.GetWeightRegex());
            Assert.Equal(@"\d+\.\d+ kg", values.GetDisplayWeightRegex());
            // An unchanged file yields this display pattern. It matches "125 kg" as 125, then a
            // space, then "kg", then a word boundary.
            Assert.Equal(@"\d+(\s*)\w{2}\b", Load(s => { }).GetDisplayWeightRegex());
        }

        [Fact]
        public void UnknownParityThrows() {
            var values = Load(s => s["scale"]["parity"] = "sideways");

            // Loading succeeds, and the bad value fails only when GetParity parses it.
            Assert.Throws<ArgumentException>(() => values.GetParity());
        }
    }
}
