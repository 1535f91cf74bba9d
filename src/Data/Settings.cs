/*
 * Holds the serial port configuration, starting from fixed defaults of COM1, 115200 baud and 8
 * data bits. Values move between instances through CopyFrom or the copy constructor, or are read
 * from a seven-field record. DataHandler keeps one instance and copies updates into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO.Ports;

namespace DuoSerialKeyboardEmulator.Data
{
    public class Settings
    {
        public int Id { get; set; }
        public string ComPort { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Handshake Handshake { get; set; }

        public Settings()
        {
            Id = 0;
            ComPort = "COM1";
            BaudRate = 115200;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.None;
            Handshake = Handshake.None;
        }
        /// <summary>
        /// Delegates to CopyFrom, so every field is taken from aSettings.
        /// </summary>
        public Settings(Settings aSettings)
        {
            CopyFrom(aSettings);
        }

        public void CopyFrom(Settings aSettings)
        {
            Id = aSettings.Id;
            ComPort = aSettings.ComPort;
            BaudRate = aSettings.BaudRate;
            Parity = aSettings.Parity;
            DataBits = aSettings.DataBits;
            StopBits = aSettings.StopBits;
            Handshake = aSettings.Handshake;
        }
        /// <summary>
        /// Record layout: 0 id, 1 port, 2 baud, 3 parity, 4 stop bits, 5 data bits, 6 handshake.
        /// Stop bits come before data bits, which differs from the property order. Casts are not
        /// range checked, and a parse failure returns false after earlier fields are assigned.
        /// </summary>
        public bool LoadFromRecord(List<Object> aRecord)
        {
            if (aRecord.Count < 7)
            {
                return false;
            }

            try
            {
                Id = int.Parse(aRecord[0].ToString());
                ComPort = aRecord[1].ToString();
                BaudRate = int.Parse(aRecord[2].ToString());
                Parity = (Parity)int.Parse(aRecord[3].ToString());
                StopBits = (StopBits)int.Parse(aRecord[4].ToString());
                DataBits = int.Parse(aRecord[5].ToString());
                Handshake = (Handshake)int.Parse(aRecord[6].ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
