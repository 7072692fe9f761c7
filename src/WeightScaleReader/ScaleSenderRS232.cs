/*
 * Reads a weight scale over a serial port and publishes each reading to a queue. The constructor
 * loads config from the given path, builds the queue sender and configures the port. `Start` opens
 * the port and starts a thread that only logs and sleeps until `Stop` clears the flag, then closes
 * the port. Readings arrive through the port's DataReceived event: after waiting for the buffer to
 * fill, the text is matched for a display weight, a number is taken from that, and both are sent.
 */
using System;
using System.IO.Ports;
using RecordWeight.Config;
using KafkaQueue.Clients;
using RecordWeight.Wrappers;
using KafkaQueue.Config;
using System.Threading;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace WeightScaleReader
{
    public class ScaleSenderRS232
    {
        /// <summary>
        /// These fields are static, so every instance shares one port, config, sender and loop
        /// flag; constructing another instance replaces them.
        /// </summary>
        private static bool _continue;
        private static SerialPort _serialPort;
        private Thread readThread;
        private static ScaleValues _scaleValues;
        private static KafkaSender _sender;
        private EventLog eventLog;
        private int waitingTime;
        private int bufferWaitingTime;

        public ScaleSenderRS232(string path, EventLog eventLog) {
            if (path == null) {
                // A null path fails before any config, sender or port is created.
                throw new Exception("Arguments Not Found");
            }

            this.eventLog = eventLog;

            // Config must load first, because the sender and every port setting below come from
            // it. An unparsable parity, stop-bits or flow-control name throws here.
            _scaleValues = new ConfigLoader<ScaleValues>(path).GetConfigValues();

            _sender = new KafkaSender(_scaleValues);

            // The thread is created but not started, and it runs `Read` once `Start` is called.
            this.readThread = new Thread(Read);
            _serialPort = new SerialPort();

            _serialPort.PortName = _scaleValues.GetScale().port_name;
            _serialPort.BaudRate = _scaleValues.GetScale().speed;
            _serialPort.Parity = _scaleValues.GetParity();
            _serialPort.DataBits = _scaleValues.GetDataBits();
            _serialPort.StopBits = _scaleValues.GetStopBits();    
            _serialPort.Handshake = _scaleValues.GetFlowControl();

            // SerialPort raises DataReceived on a secondary thread, not on the read thread.
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

            // Set the read/write timeouts
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;

            // A zero or negative setting falls back to 10000 ms between "Waiting..." log entries.
            if (_scaleValues.scale.waiting_time > 0) {
                this.waitingTime = _scaleValues.scale.waiting_time;
            } else {
                this.waitingTime = 10000;
            }

            // A zero or negative setting falls back to 300 ms of buffering before each read.
            if (_scaleValues.scale.buffer_waiting_time > 0) {
                this.bufferWaitingTime = _scaleValues.scale.buffer_waiting_time;
            } else {
                this.bufferWaitingTime = 300;
            }
        }

        public void Start() {
            // Opened here, not on the read thread, so a port that can't be opened throws to the
            // caller.
            _serialPort.Open();
            // The flag is set only after Open succeeds, so a failed open leaves the thread
            // unstarted.
            _continue = true;
            readThread.Start();
        }

        private string GetDisplayWeight(string input) {
			// The regex is rebuilt on every reading from the current config.
			string pattern = _scaleValues.GetDisplayWeightRegex();
			
            Regex regex = new Regex(pattern);

            // Use Regex.Match to find the match
            var match = regex.Match(input);

            // Check if a match was found
            if (match.Success) {
                // Only the first match is used, e.g. "W: 120 kg" gives "120 kg".
                return match.Value;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when nothing matches and also after a logged parse or pattern error, so a 0
        /// weight can mean either.
        /// </summary>
        private double GetWeight(string input) {
            try {
                string pattern = _scaleValues.GetWeightRegex();

                Regex regex = new Regex(pattern);

                // Use Regex.Match to find the match
                var match = regex.Match(input);

                // Check if a match was found
                if (match.Success)
                {
                    // `double.Parse` uses the current culture, so the decimal separator the scale
                    // sends must match the machine's settings.
                    return double.Parse(match.Value);
                }
            } catch (Exception ex) {
                eventLog.WriteEntry($"{ex} Exception caught", EventLogEntryType.Error);
            }

            return 0;
        }

        private void processInput(string input) {
            var displayWeight = GetDisplayWeight(input);

            if (displayWeight != null) {
                // The weight comes from the display text, not the raw input, so the weight regex
                // must match inside what the display regex captured.
                var weight = GetWeight(displayWeight);

                this.eventLog.WriteEntry($"Display Weight: {displayWeight}\nWeight: {weight}\nInput: {input}");
                
                // A new wrapper per reading avoids duplicate-key failures in the wrapper, and
                // every message uses the document key "record_weight" and the configured queue
                // name.
                _sender.Send(RecordWeightWrapper
                     .newInstance()
                     .WithDocumentKey("record_weight")
                     .WithTopicName(_scaleValues.GetServerQueueName())
                     .WithWeight(weight)
                     .WithDisplayWeight(displayWeight));

            } else {
                // Input without a display weight is only logged, and nothing is sent.
                this.eventLog.WriteEntry($"Invalid Input: {input}");
            }

            return;
        }

        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // This is very important because time is required
            // to read all sent data
            Thread.Sleep(this.bufferWaitingTime);

            // `ReadExisting` returns whatever is buffered. A reading split across two events is
            // handled as two separate inputs.
            var input = _serialPort.ReadExisting();
            
            processInput(input);
        }

        public void Read()
        {
            // The loop reads nothing; it keeps the thread alive. After `Stop`, the port closes up
            // to one waiting time later.
            while (_continue)
            {
                this.eventLog.WriteEntry($"Waiting...");
                Thread.Sleep(this.waitingTime);
            }

            _serialPort.Close();
        }

        public void Stop() {
            // Only clears the flag; the read thread closes the port when it next wakes.
            _continue = false;
        }
    }
}
