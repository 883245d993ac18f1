/*
 * Collects identification strings for the connected motor for a read-only information view.
 * UpdateMotorInformation clears every field, then, when a controller is present, reads subindexes
 * 0x01 to 0x09 of object 0x2FFC and formats each as hexadecimal text. The version values each
 * combine a 32-bit number with a one-character suffix. The update runs once from the constructor,
 * when no controller is set yet, and again each time the MotionController setter is called, which
 * then signals that all properties changed. The getters only return the cached strings and do not
 * touch the controller.
 */
using MCManager.Models;
using System;
using System.Text;
using Telerik.Windows.Controls;


namespace IxvaVex.ViewModels
{
    public class MotorInformationViewModel : ViewModelBase
    {
        /// <summary>
        /// Shown as the HMI value whatever controller is connected, including none.
        /// </summary>
        private const string HMI_VERSION = "79298033_B";

        private MotionController _motionController;

        private string _projectName;

        private string _motorReference;

        private string _coilReference;

        private string _manufacturingDate;

        private string _firmwareVersion;

        private string _bootloaderVersion;

        private string _hardwareVersion;

        private string _hmiVersion;

        /// <summary>
        /// No controller exists yet, so this first update leaves the motor values empty; only the
        /// project name and HMI have text.
        /// </summary>
        public MotorInformationViewModel(string projectName)
        {
            this._projectName = projectName;
            this.UpdateMotorInformation();
        }

        public MotionController MotionController
        {
            get
            {
                return this._motionController;
            }
            set
            {
                this._motionController = value;
                // Assigning the controller, including null, rereads every value and tells the
                // window's bindings.
                this.UpdateMotorInformation();
                // An empty property name tells WPF bindings that every property changed. This is
                // needed because the read-only properties have no setters to raise their own
                // notifications.
                this.OnPropertyChanged(string.Empty);
            }
        }

        public string MotorReference
        {
            get
            {
                return this._motorReference;
            }
        }

        public string ProjectName
        {
            get
            {
                return this._projectName;
            }
        }

        public string CoilReference
        {
            get
            {
                return this._coilReference;
            }
        }

        public string ManufacturingDate
        {
            get
            {
                return this._manufacturingDate;
            }
        }

        public string Firmware
        {
            get
            {
                return this._firmwareVersion;
            }
        }

        public string Bootloader
        {
            get
            {
                return this._bootloaderVersion;
            }
        }

        public string Hardware
        {
            get
            {
                return this._hardwareVersion;
            }
        }

        public string HMI
        {
            get
            {
                return this._hmiVersion;
            }
        }

        private void UpdateMotorInformation()
        {
            // Clearing first means a value whose object is missing shows as empty instead of
            // keeping text from a previous controller.
            this._motorReference = string.Empty;
            this._coilReference = string.Empty;
            this._manufacturingDate = string.Empty;
            this._firmwareVersion = string.Empty;
            this._bootloaderVersion = string.Empty;
            this._hardwareVersion = string.Empty;
            this._hmiVersion = HMI_VERSION;

            if (this._motionController != null)
            {
                MCObject reference = this._motionController.getObjectByIndex("0x2FFC", "0x01");
                if (reference != null)
                {
                    // Formatted as eight uppercase hex digits with leading zeros, e.g. 0x00012AB3
                    // becomes "00012AB3".
                    this._motorReference = DataConverter.getNumericValueU32(reference.SyncValue).ToString("X8");
                }

                MCObject coil = this._motionController.getObjectByIndex("0x2FFC", "0x02");
                if (coil != null)
                {
                    this._coilReference = DataConverter.getNumericValueU32(coil.SyncValue).ToString("X8");
                }

                MCObject manufacturingDate = this._motionController.getObjectByIndex("0x2FFC", "0x03");
                if (manufacturingDate != null)
                {
                    uint value = DataConverter.getNumericValueU16(manufacturingDate.SyncValue);
                    // X4 of a 16-bit value always gives exactly four digits, so both Substring
                    // calls stay in range: 0x1A2B becomes "1A2B" and then "1A / 2B".
                    this._manufacturingDate = value.ToString("X4").ToUpperInvariant().Substring(0, 2) + @" / " + value.ToString("X4").ToUpperInvariant().Substring(2, 2);
                }

                MCObject firmware = this._motionController.getObjectByIndex("0x2FFC", "0x04");
                MCObject firmwareVersion = this._motionController.getObjectByIndex("0x2FFC", "0x05");
                // Both objects must exist; if either is missing, the firmware text stays empty.
                if (firmware != null && firmwareVersion != null)
                {
                    uint index4 = DataConverter.getNumericValueU32(firmware.SyncValue);
                    byte index5 = DataConverter.getNumericValueU8(firmwareVersion.SyncValue);

                    // The byte is widened to short, turned into two bytes and decoded with the
                    // default encoding, keeping only the first character. On a little-endian
                    // machine 0x41 gives bytes 41 00 and the character "A", so 0x0001020A with
                    // 0x41 yields "0001020A_A". A zero byte yields a NUL character.
                    this._firmwareVersion = index4.ToString("X8") + "_" + System.Text.Encoding.Default.GetString(BitConverter.GetBytes((short)index5)).Substring(0, 1);
                }

                MCObject bootloader = this._motionController.getObjectByIndex("0x2FFC", "0x06");
                MCObject bootloaderVersion = this._motionController.getObjectByIndex("0x2FFC", "0x07");
                if (bootloader != null && bootloaderVersion != null)
                {
                    uint index6 = DataConverter.getNumericValueU32(bootloader.SyncValue);
                    byte index7 = DataConverter.getNumericValueU8(bootloaderVersion.SyncValue);
                    // Same formatting and both-objects-present rule as the firmware version.
                    this._bootloaderVersion = index6.ToString("X8") + "_" + System.Text.Encoding.Default.GetString(BitConverter.GetBytes((short)index7)).Substring(0, 1);
                }

                MCObject hardware = this._motionController.getObjectByIndex("0x2FFC", "0x08");
                MCObject hardwareVersion = this._motionController.getObjectByIndex("0x2FFC", "0x09");
                if (hardware != null && hardwareVersion != null)
                {
                    uint index8 = DataConverter.getNumericValueU32(hardware.SyncValue);
                    byte index9 = DataConverter.getNumericValueU8(hardwareVersion.SyncValue);
                    this._hardwareVersion = index8.ToString("X8") + "_" + System.Text.Encoding.Default.GetString (BitConverter.GetBytes((short)index9)).Substring(0, 1);
                }
            }
        }
    }
}
