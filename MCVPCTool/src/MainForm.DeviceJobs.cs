/*
 * Runs the main form's device jobs on a BackgroundWorker thread. The job is chosen by comparing
 * the DoWork argument with the form's buttons and tab pages. Each job builds one MCV object over
 * the form's config and the worker, then chains its device calls so that a step runs only while
 * the earlier steps succeeded. Values read from the drive go into shared form fields such as
 * inputRegister, stateBits, holdingRegister, coilsBits and productID, and write jobs take their
 * input from those fields, from config objects or from text and numeric controls. The outcome
 * returns through e.Result as a BackgroundWorkerResult whose sender is the control that started
 * the job.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;
using LANNERIO;
using LANNERIO.DV.Common;
using LANNERIO.ModBus;
using LANNERIO.MCV;

namespace MCV_PC_Tool
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// DoWork handler. e.Argument must be the control that started the job, because every
        /// branch matches it with Equals against one specific button or tab page. An argument that
        /// matches none of them goes to ReportUnknownSenderError. Exceptions outside the firmware
        /// block are logged and swallowed, so the worker never ends with an error; in that case
        /// e.Result is never assigned and stays null.
        /// </summary>
        private void BackgroundWorkerGetVersionDoWork(object sender, DoWorkEventArgs e)
        {
            // Declared before the try so the controller-download branch can receive the drive's
            // variant through an out argument. default(...) gives the enum's zero value until that
            // call fills it.
            ControllerConfigVariant controllerConfigVariant = default(ControllerConfigVariant);
            try
            {
                // Carries successful, data, AOCVersion and sender to the completion side. A branch
                // that never assigns successful leaves it at whatever this constructor sets.
                BackgroundWorkerResult result = new BackgroundWorkerResult();
                BackgroundWorker worker = sender as BackgroundWorker;
                // One MCV is built per job, from the form's config and this worker, and is used
                // only inside this call.
                MCV m = new MCV(config, worker);
                // Forwards each MCV status event to the worker. ei.Prc becomes the percentage and
                // the event args become the user state, so the progress handler can read more than
                // the number.
                m.StatusUpdate += (s, ei) =>
                    {
                        worker.ReportProgress(ei.Prc, ei);
                    };
                // Info read all basic infomation, and show it
                if (buttonInfoUpdate.Equals(e.Argument) || tabPageInfo.Equals(e.Argument))
                {
                    // This is the chain pattern used throughout. A failed read stops the reads
                    // after it, and their out fields keep their previous contents because those
                    // calls never run.
                    result.successful = m.GetInputRegister_OpenClose(out inputRegister);
                    if (result.successful)
                    {
                        result.successful = m.GetStatusBits_OpenClose(out stateBits);
                    }
                    // HasProductID guards the same way for the info page, skipping the product ID
                    // read on drives without it; they show an empty one.
                    if (result.successful && m.HasProductID)
                    {
                        // Only drives that report HasProductID get this read. A failure here still
                        // ends the job with successful false, even though the input register and
                        // status bits were already refreshed.
                        result.successful = m.GetProductId_OpenClose(out productID);
                    }
                    else if (result.successful)
                    {
                        // A fresh ProductID replaces any value left from an earlier drive, so the
                        // page does not show a stale ID.
                        productID = new ProductID();
                    }
                }
                else if (buttonInfoProductIdSet.Equals(e.Argument))
                {
                    // Writes the productID and productIDPassword fields. Both must be filled on
                    // the UI side before this job is started.
                    result.successful = m.SetProductId_OpenClose(productID, productIDPassword);
                }
                // Configure parameter
                else if (tabPageConfigure.Equals(e.Argument) || buttonConfigureGet.Equals(e.Argument))
                {
                    // Five reads in a fixed chain fill holdingRegister, coilsBits, inputRegister,
                    // motorVarianter and fanVarianter. The first failure skips the rest, so later
                    // fields may still hold data from an earlier read.
                    result.successful = m.GetHoldingRegister_OpenClose(out holdingRegister);
                    if (result.successful)
                    {
                        result.successful = m.GetCoilsBits_OpenClose(out coilsBits);
                    }
                    if (result.successful)
                    {
                        result.successful = m.GetInputRegister_OpenClose(out inputRegister);
                    }
                    if (result.successful)
                    {
                        result.successful = m.GetMotorConfigList_OpenClose(out motorVarianter);
                    }
                    if (result.successful)
                    {
                        result.successful = m.GetFanConfigList_OpenClose(out fanVarianter);
                    }
                }
                else if (buttonConfigureMotorVariantDelete.Equals(e.Argument))
                {
                    // The entry deleted is the one currently held in holdingRegister's MotorCfg
                    // slot, so holdingRegister must have been read from this drive before the job
                    // starts.
                    result.successful = m.DeleteMotorConfig_OpenClose(holdingRegister[HoldingRegister.MotorCfg]);
                }
                else if (buttonConfigureFanVariantDelete.Equals(e.Argument))
                {
                    // Same rule as the motor delete, using the FanConfig slot of holdingRegister.
                    result.successful = m.DeleteFanConfig_OpenClose(holdingRegister[HoldingRegister.FanConfig]);
                }
                else if (buttonConfigureMotorVariantDeleteAll.Equals(e.Argument))
                {
                    // No selection is taken from the registers here; the call gets no argument.
                    result.successful = m.DeleteMotorConfigAll_OpenClose();
                }
                else if (buttonConfigureFanVariantDeleteAll.Equals(e.Argument))
                {
                    result.successful = m.DeleteFanConfigAll_OpenClose();
                }
                else if (buttonConfigureSet.Equals(e.Argument))
                {
                    // Sends the locally edited holdingRegister and coilsBits. The drive type
                    // passed is the one held in holdingRegister, not the value in the numeric
                    // input.
                    result.successful = m.SetConfigure_OpenClose(holdingRegister, coilsBits, holdingRegister.DriveType);
                }
                else if (buttonConfigureSetDriveType.Equals(e.Argument))
                {
                    // Compares a ushort register with the control's decimal Value. When they
                    // differ the input wins: a register of 3 with an input of 5 sends 5. The cast
                    // to ushort relies on the control's range fitting that type.
                    if (holdingRegister[HoldingRegister.Drive_Type] != numericUpDownConfigureDriveType.Value)
                    {
                        // buttonConfigureSetDriveType takes the value from input field
                        holdingRegister[HoldingRegister.Drive_Type] = (ushort)numericUpDownConfigureDriveType.Value;
                        log.DebugFormat("holdingRegister[HoldingRegister.Drive_Type] != numericUpDownConfigureDriveType.Value");
                    }
                    // The value written is whatever holdingRegister now holds for Drive_Type:
                    // either the unchanged register or the input copied just above.
                    result.successful = m.SetDriveType_OpenClose(holdingRegister[HoldingRegister.Drive_Type]);
                    if (result.successful)
                    {
                        // show the procedure not software stuck
                        DateTime readBackTime = DateTime.UtcNow.AddSeconds(5);
                        // Waits about five seconds and reports 50 percent with a countdown text
                        // every 250 ms. That gives roughly 20 updates, such as "Read back in : 4.8
                        // sec". The job, and so its result, only ends after this wait.
                        while (readBackTime.CompareTo(DateTime.UtcNow) > 0)
                        {
                            TimeSpan ts = readBackTime - DateTime.UtcNow;
                            worker.ReportProgress(50, "Read back in : " + ts.TotalSeconds.ToString("0.0") + " sec");
                            Thread.Sleep(250);
                        }
                    }
                }
                // Motor Fan config
                else if (buttonMotorFanConfigGetControllerConfig.Equals(e.Argument))
                {
                    // The raw config bytes go back in result.data. The other Get...Config branches
                    // below follow the same pattern.
                    result.successful = m.GetControllerConfig_OpenClose(out byte[] ControllerData);
                    result.data = ControllerData;
                }
                else if (buttonConfigureMotorVariantSave.Equals(e.Argument) || buttonMotorFanConfigGetMotorConfig.Equals(e.Argument))
                {
                    // The motor variant save button reuses this read, so saving and the Motor Fan
                    // page receive the same motor config bytes.
                    result.successful = m.GetMotorConfig_OpenClose(out byte[] MotorData);
                    result.data = MotorData;
                }
                else if (buttonConfigureFanVariantSave.Equals(e.Argument) || buttonMotorFanConfigGetFanConfig.Equals(e.Argument))
                {
                    result.successful = m.GetFanConfig_OpenClose(out byte[] FanData);
                    result.data = FanData;
                }
                else if (buttonMotorFanConfigGetGridConfig.Equals(e.Argument))
                {
                    result.successful = m.GetGridConfig_OpenClose(out byte[] GridData);
                    result.data = GridData;
                }
                else if (buttonMotorFanConfigGetUserConfig.Equals(e.Argument))
                {
                    // Both locals start with defaults, so the assignments at the end of the branch
                    // are valid even when an early call fails.
                    byte[] UserData = null;
                    Version_t AocVersion = Version_t.Default;
                    // This call must succeed before the AOC version and the user config are read.
                    // Any failure skips the steps after it.
                    result.successful = m.WaitForUnsafedUDFGetCleared_OpenClose();
                    if (result.successful)
                    {
                        result.successful = m.GetAOC_Version_OpenClose(out AocVersion);
                    }
                    if (result.successful)
                    {
                        result.successful = m.GetUserConfig_OpenClose(out UserData);
                    }
                    // Assigned even on failure, so data may be null and AOCVersion may be
                    // Version_t.Default. successful tells the receiver which case it got.
                    result.data = UserData;
                    result.AOCVersion = AocVersion;
                }
                else if (buttonConfigGeneratorGetConfigFromDrive_PM.Equals(e.Argument) ||
                buttonConfigGeneratorGetConfigFromDrive_AC.Equals(e.Argument))
                {
                    // Index 0 holds the motor config and index 1 the fan config. When the motor
                    // read fails, the fan read is skipped and index 1 stays null.
                    byte[][] configData = new byte[2][];
                    result.successful = m.GetMotorConfig_OpenClose(out configData[0]);
                    if (result.successful)
                    {
                        result.successful = m.GetFanConfig_OpenClose(out configData[1]);

                    }
                    result.data = configData;
                }
                else if (buttonConfigGeneratorSendConfigToDrive_PM.Equals(e.Argument))
                {
                    // Sends motor data, then fan data, from the PM generator configs; the fan send
                    // runs only if the motor send succeeded. The two variants are then read from
                    // the same configs by field name and written to the drive.
                    result.successful = m.SendConfigMotor_OpenClose(configConfigGeneratorMotor_PM.Data);
                    if (result.successful)
                        result.successful = m.SendConfigFan_OpenClose(configConfigGeneratorFan_PM.Data);
                    ushort motorConfVariant = configConfigGeneratorMotor_PM.GetData<ushort>("Motor Config Var");
                    m.SetMotorVariant_OpenClose(motorConfVariant);
                    ushort fanConfVariant = configConfigGeneratorFan_PM.GetData<ushort>("Fan Config Var");
                    m.SetFanVariant_OpenClose(fanConfVariant);
                }
                else if (buttonConfigGeneratorSendConfigToDrive_AC.Equals(e.Argument))
                {
                    // Same sequence as the PM branch, using the AC generator configs.
                    result.successful = m.SendConfigMotor_OpenClose(configConfigGeneratorMotor_AC.Data);
                    if (result.successful)
                        result.successful = m.SendConfigFan_OpenClose(configConfigGeneratorFan_AC.Data);
                    ushort motorConfVariant = configConfigGeneratorMotor_AC.GetData<ushort>("Motor Config Var");
                    m.SetMotorVariant_OpenClose(motorConfVariant);
                    ushort fanConfVariant = configConfigGeneratorFan_AC.GetData<ushort>("Fan Config Var");
                    m.SetFanVariant_OpenClose(fanConfVariant);
                }
                else if (buttonMotorFanConfigSendConfig.Equals(e.Argument))
                {
                    // Each config type is validated before any device call. A rejected config
                    // shows a message and sets successful to false without contacting the drive.
                    if (ControllerMotorFanUserConfig.EmptyConfig)
                    {
                        MessageBox.Show("The config is empty and will not be send to the drive.");
                        result.successful = false;
                    }
                    else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.ControllerConfig)
                    {
                        if (ControllerMotorFanUserConfig.GetData<ControllerConfigVariant>("CT Config Var") == ControllerConfigVariant.Empty || ControllerMotorFanUserConfig.GetData<ushort>("CT Config Ver") == 0)
                        {
                            MessageBox.Show("The config is invalid. It is forbidden to have Variant or version to be zero.");
                            result.successful = false;
                        }
                        else
                        {
                            // Reached only when the variant is not Empty and the version is not
                            // zero. The whole Data buffer of ControllerMotorFanUserConfig is sent.
                            result.successful = m.SendConfigController_OpenClose(ControllerMotorFanUserConfig.Data);
                        }

                    }
                    else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Motor)
                    {
                        if (ControllerMotorFanUserConfig.GetData<ushort>("Motor Config Var") == 0 || ControllerMotorFanUserConfig.GetData<ushort>("Motor Config Ver") == 0)
                        {
                            MessageBox.Show("The config is invalid. It is forbidden to have Variant or version to be zero.");
                            result.successful = false;
                        }
                        else
                        {
                            // After the send, the motor variant taken from the same config is
                            // written to the drive with a separate call.
                            result.successful = m.SendConfigMotor_OpenClose(ControllerMotorFanUserConfig.Data);
                            ushort motorConfVariant = ControllerMotorFanUserConfig.GetData<ushort>("Motor Config Var");
                            m.SetMotorVariant_OpenClose(motorConfVariant);
                        }

                    }
                    else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Fan)
                    {
                        if (ControllerMotorFanUserConfig.GetData<ushort>("Fan Config Var") == 0 || ControllerMotorFanUserConfig.GetData<ushort>("Fan Config Ver") == 0)
                        {
                            MessageBox.Show("The config is invalid. It is forbidden to have Variant or version to be zero.");
                            result.successful = false;
                        }
                        else
                        {
                            // Same pattern as the motor branch: the fan data is sent, then the fan
                            // variant from the same config is written.
                            result.successful = m.SendConfigFan_OpenClose(ControllerMotorFanUserConfig.Data);
                            ushort fanConfVariant = ControllerMotorFanUserConfig.GetData<ushort>("Fan Config Var");
                            m.SetFanVariant_OpenClose(fanConfVariant);
                        }

                    }
                    else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.Grid)
                    {
                        if (ControllerMotorFanUserConfig.GetData<ushort>("Grid Config Var") == 0 || ControllerMotorFanUserConfig.GetData<ushort>("Grid Config Ver") == 0)
                        {
                            MessageBox.Show("The config is invalid. It is forbidden to have Variant or version to be zero.");
                            result.successful = false;
                        }
                        else
                        {
                            // Grid configs are sent after the same non-zero variant and version
                            // check, and no variant call follows.
                            result.successful = m.SendConfigGrid_OpenClose(ControllerMotorFanUserConfig.Data);
                        }
                    }
                    else if (ControllerMotorFanUserConfig.ConfigType == ConfigType_t.UserConfigVersion1)
                    {
                        // Collects eight Modbus IDs in a fixed order so the range check below can
                        // test them all in one pass.
                        ushort[] ModBusID = new ushort[] {
                            ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_E_S"), ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_S_S"),
                            ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_E_M"), ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_S_M"),
                            ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_E_S2"), ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_S_S2"),
                            ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_E_M2"), ControllerMotorFanUserConfig.GetData<ushort>("ModbusID_S_M2")
                        };

                        if(ControllerMotorFanUserConfig.ConfigVersion > 1)
                        {
                            // For structure versions above 1, only the first six IDs are kept,
                            // which drops ModbusID_E_M2 and ModbusID_S_M2. Version 1 keeps all
                            // eight.
                            Array.Resize(ref ModBusID, 6);
                        }

                        // version was introduced in config structure UDF_Struct_UInt32 -> only available from version 2
                        ushort UDFVersion = 0;
                        // GetData returns an object, and a null result leaves UDFVersion at 0.
                        // That fails the later zero check unless a structure mismatch is reported
                        // first.
                        object o = ControllerMotorFanUserConfig.GetData("Version");
                        if (o != null)
                            UDFVersion = (ushort)o;

                        // The checks run in order and the first hit wins. The config's structure
                        // version must match the one MCV derives from UDFVersion, then Variant and
                        // Version must be non-zero, then every kept ID must lie in 1..247.
                        // Structure versions above 3 skip the match checks. For example, an ID of
                        // 248 reaches the last test and is rejected, while 247 passes.
                        if (ControllerMotorFanUserConfig.ConfigVersion <= 1 && MCV.GetUsesUDFStructureVersionFromUDFVersion(UDFVersion) != 1)
                        {
                            MessageBox.Show("UDF version number do not match the config structure version.\n 'Version' should be less between 100-299");
                            result.successful = false;
                        }
                        else if (ControllerMotorFanUserConfig.ConfigVersion == 2 && MCV.GetUsesUDFStructureVersionFromUDFVersion(UDFVersion) != 2)
                        {
                            MessageBox.Show("UDF version number do not match the config structure version.\n 'Version' should be less than 100 or between 300-399");
                            result.successful = false;
                        }
                        else if (ControllerMotorFanUserConfig.ConfigVersion == 3 && MCV.GetUsesUDFStructureVersionFromUDFVersion(UDFVersion) != 3)
                        {
                            MessageBox.Show("UDF version number do not match the config structure version.\n 'Version' should be between 400-499");
                            result.successful = false;
                        }
                        else if (ControllerMotorFanUserConfig.GetData<ushort>("Variant") == 0 || UDFVersion == 0)
                        {
                            MessageBox.Show("The config is invalid. It is forbidden to have Variant or Version to be zero.");
                            result.successful = false;
                        }
                        else if (ModBusID.Any(id => id <= 0 || id > 247))
                        {
                            MessageBox.Show("The config is invalid. It is forbidden to have a modbus ID equal 0 or bigger than 247.");
                            result.successful = false;
                        }
                        else
                        {
                            // Sends the full config buffer with both flags set to true, as the
                            // firmware-page user download also does.
                            result.successful = m.SendConfigUser_OpenClose(ControllerMotorFanUserConfig.Data, true, true);
                        }

                    }
                }
                // Setup parameter
                else if (buttonSetupSearchModbusId.Equals(e.Argument))
                {
                    // The found ID comes back as a byte and is boxed into result.data.
                    result.successful = m.ModBusFindDevice_OpenClose(out byte currentModbusId);
                    result.data = currentModbusId;
                }
                else if (buttonSetupDeviceComGet.Equals(e.Argument) || buttonSetupDeviceComSet.Equals(e.Argument))
                {
                    // Starts true, so the Get button goes straight to the read-back below. The Set
                    // path can clear it through the BACnet warning.
                    result.successful = true;
                    if (buttonSetupDeviceComSet.Equals(e.Argument))
                    {
                        // problems can be configured for the devise is that it communitation protocol
                        // is autodetected, but for some reason the device can not be configurer or the devise is set
                        // to be BACNet only, therefore check that the device is correctly setup, before settings the hardware values
                        if (coilsBits.ProtocolAutodetect)
                        {
                            // One TopMost owner keeps the dialogs below above other windows, since
                            // this code runs on a worker thread; it is disposed with the block.
                            using (Form owner = new Form { TopMost = true })
                            {
                                if (Coils_t.Protocol_t.BACnet_only == coilsBits.ActiveProtocol)
                                {
                                    // BACnet only would cut this tool off from the device, so the user
                                    // must confirm explicitly. Cancel is the default button.
                                    if (MessageBox.Show(
                                        owner,
                                            "Only BACnet is selected as protocol. It not longer possible to configure the device, with this program if you continue." +
                                            System.Environment.NewLine +
                                            "Continue?",
                                            "Warning",
                                            MessageBoxButtons.OKCancel,
                                            MessageBoxIcon.Warning,
                                            MessageBoxDefaultButton.Button2
                                        ) != DialogResult.OK)
                                    {
                                        // Clearing successful here skips the communication write
                                        // and the read-back below, so the fields keep their edited
                                        // values.
                                        result.successful = false;
                                    }
                                }
                                // Informational only. This message never changes successful, so
                                // the write goes ahead with the alternative ID it shows.
                                if (Coils_t.Protocol_t.ModBus_default == coilsBits.ActiveProtocol && holdingRegister[HoldingRegister.ModbusID] != 0)
                                {
                                    MessageBox.Show(
                                        owner,
                                        "Fixed Modbus is selcted. The Alternativ ModbusId [" + holdingRegister[HoldingRegister.ModbusID] + "] is used in combination with LANNERIO Default comport settings");
                                }
                            }
                        }

                        if (result.successful)
                        {
                            // Writes the locally edited holdingRegister and coilsBits, which
                            // should hold values read from this drive before editing.
                            result.successful = m.SetDeviceComunication_OpenClose(holdingRegister, coilsBits);
                        }
                    }

                    if (result.successful)
                    {
                        // Both are read back after a get or a set, so the fields match what the
                        // device now holds.
                        result.successful = m.GetHoldingRegister_OpenClose(out holdingRegister);
                    }
                    if (result.successful)
                    {
                        result.successful = m.GetCoilsBits_OpenClose(out coilsBits);
                    }
                }
                // Log read and write
                else if (buttonLogClear.Equals(e.Argument))
                {
                    // Clears the drive's log. Nothing is read back and result.data stays unset.
                    result.successful = m.ClearLog_OpenClose();
                }
                else if (buttonLogGet.Equals(e.Argument))
                {
                    // The log goes into the logData field; result.data is not used for it.
                    result.successful = m.GetLog_OpenClose(out logData);
                }
                else if (buttonLogClearTotalPowerConsumption.Equals(e.Argument))
                {
                    // Resets the drive's total power consumption counter. Only the success flag is
                    // returned.
                    result.successful = m.ClearTotalPowerConsumption_OpenClose();
                }
                // Firmware update
                else if (buttonFirmwareAOCDownload.Equals(e.Argument) ||
                    buttonFirmwareMOCDownload.Equals(e.Argument) || buttonFirmwareGOCDownload.Equals(e.Argument) ||
                    buttonFirmwareHMIDownload.Equals(e.Argument) || buttonFirmwareControllerDownload.Equals(e.Argument) ||
                    buttonFirmwareMotorDownload.Equals(e.Argument) || buttonFirmwareFanDownload.Equals(e.Argument) ||
                    buttonFirmwareGridDownload.Equals(e.Argument) || buttonFirmwareUserDownload.Equals(e.Argument))
                {
                    // This inner try keeps file and parse errors away from the outer handler, so
                    // the firmware buttons still return a result.
                    try
                    {
                        // If MOC or AOC bootversion is 0 then we need to get it
                        if ((((UInt16)inputRegister.AOC_BootVersion == 0) || ((UInt16)inputRegister.MOC_BootVersion == 0)) && (buttonFirmwareAOCDownload.Equals(e.Argument) || buttonFirmwareMOCDownload.Equals(e.Argument)))
                        {
                            // Rereads the input register once when either boot version is still
                            // zero, and only for AOC or MOC uploads. The upload goes on even if
                            // both stay zero; that case is only logged.
                            m.GetInputRegister_OpenClose(out inputRegister);
                            if (((UInt16)inputRegister.AOC_BootVersion == 0) && ((UInt16)inputRegister.MOC_BootVersion == 0))
                            {
                                log.Debug("Invalid MOC and AOC bootversion detected!!");
                            }
                        }
                        if (buttonFirmwareAOCDownload.Equals(e.Argument))
                        {
                            string fileToUpload = textBoxFirmwareAOCFile.Text;
                            // Only exactly empty text is rejected here. Other bad paths are left
                            // to the validator and to the file exceptions caught below.
                            if (fileToUpload == String.Empty)
                            {
                                MessageBox.Show("Empty path name is not legal");
                                result.successful = false;
                            }
                            else if (ValidAOCFirmware(fileToUpload, m))
                            {
                                // A status bits version of 219 or higher goes through
                                // AllowFirmwareUpdateEvenIfFirmwareIsLocked, and lower versions
                                // program the AOC directly. For example, version 218 takes the
                                // direct path.
                                if ((UInt16)stateBits.Version >= 219)
                                {
                                    result.successful = AllowFirmwareUpdateEvenIfFirmwareIsLocked(m, MCU.AOC);
                                }
                                else
                                {
                                    result.successful = m.ProgramAOC_OpenClose(textBoxFirmwareAOCFile.Text, -1);
                                }
                                // A failed upload stays a failure; a locked drive also says so in
                                // its own message box.
                                if (!result.successful)
                                    CheckFirmwareLockAndGiveErrorMessageBoxWhenItIsSet(m);
                            }
                            else
                            {
                                result.successful = false;
                                MessageBox.Show("This is not a valid AOC firmware");
                            }
                        }
                        else if (buttonFirmwareMOCDownload.Equals(e.Argument))
                        {
                            string fileToUpload = textBoxFirmwareMOCFile.Text;
                            if (fileToUpload == String.Empty)
                            {
                                MessageBox.Show("Empty path name is not legal");
                                result.successful = false;
                            }
                            else if (ValidMOCFirmware(fileToUpload))
                            {
                                // Same split at version 219 as the AOC branch, using MCU.MOC.
                                if ((UInt16)stateBits.Version >= 219)
                                {
                                    result.successful = AllowFirmwareUpdateEvenIfFirmwareIsLocked(m, MCU.MOC);
                                }
                                else
                                {
                                    result.successful = m.ProgramMOC_OpenClose(textBoxFirmwareMOCFile.Text);
                                }
                                if (!result.successful)
                                    CheckFirmwareLockAndGiveErrorMessageBoxWhenItIsSet(m);
                            }
                            else
                            {
                                result.successful = false;
                                MessageBox.Show("This is not a valid MOC firmware");
                            }
                        }
                        else if (buttonFirmwareGOCDownload.Equals(e.Argument))
                        {
                            // Same empty-path check as the AOC and MOC branches. The GOC validator
                            // takes only the file name.
                            string fileToUpload = textBoxFirmwareGOCFile.Text;
                            if (fileToUpload == String.Empty)
                            {
                                MessageBox.Show("Empty path name is not legal");
                                result.successful = false;
                            }
                            else if (ValidGOCFirmware(fileToUpload))
                            {
                                if ((UInt16)stateBits.Version >= 219)
                                {
                                    result.successful = AllowFirmwareUpdateEvenIfFirmwareIsLocked(m, MCU.GOC);
                                }
                                else
                                {
                                    result.successful = CheckMOCInBootloaderAndGiveErrorMessageBoxIfTrue(m);
                                }
                                if (!result.successful)
                                {
                                    result.successful = m.ProgramGOC_OpenClose(textBoxFirmwareGOCFile.Text);
                                }
                            }
                            else
                            {
                                MessageBox.Show("This is not a valid GOC firmware");
                                result.successful = false;
                            }
                        }
                        else if (buttonFirmwareHMIDownload.Equals(e.Argument))
                        {
                            string fileToUpload = textBoxFirmwareHMIFile.Text;
                            BootloaderProductId[] bootloaderProductIds = null;
                            // The reconnect instructions appear before any check, so they show
                            // even when the path is empty or invalid.
                            MessageBox.Show("1) Disconnect the HMI " +
                                            Environment.NewLine +
                                            "2) Press OK " +
                                            Environment.NewLine +
                                            "3) Connect the HMI to the bus");
                            // When the file parses as a SoftwareStruct, its product's bootloader
                            // hardware IDs are passed to ProgramHMI_OpenClose. A file that does
                            // not parse leaves the list null.
                            if (SoftwareStruct.TryParse(fileToUpload, out SoftwareStruct SwStruct))
                            {
                                bootloaderProductIds = SwStruct.GetProduct().BootloaderHWId;
                            }
                            if (AccessLevel == AccessLevel_t.OJINTERN)
                            {
                                // Does not check if the hardware variant is correct
                                bootloaderProductIds = null;
                            }
                            if (fileToUpload == String.Empty)
                            {
                                MessageBox.Show("Empty path name is not legal");
                                result.successful = false;
                            }
                            else if (ValidHMIFirmware(fileToUpload))
                            {
                                // Receives either the parsed ID list or null, depending on the
                                // parse and the access level above.
                                result.successful = m.ProgramHMI_OpenClose(textBoxFirmwareHMIFile.Text, bootloaderProductIds);
                            }
                            else
                            {
                                MessageBox.Show("This is not a valid HMI firmware");
                                result.successful = false;
                            }
                        }
                        else if (buttonFirmwareControllerDownload.Equals(e.Argument))
                        {
                            // The descriptor path is ConfigPath from the app settings, then a
                            // backslash, then the descriptor file name. For example, "Cfg" and
                            // "ctrl.xml" give "Cfg\ctrl.xml".
                            String configFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
                            configFilePath += ConfigurationManager.AppSettings["ControllerConfigDescriptorFile"];

                            // The descriptor names the bytes loaded from the chosen file, so the
                            // file's variant can be read by field name.
                            LANNERIO.MCV.Config_t configFile = LANNERIO.MCV.Config_t.LoadConfigDescription(configFilePath);
                            configFile.Data = LANNERIO.MCV.Config_t.LoadConfig(textBoxFirmwareControllerFile.Text);

                            ControllerConfigVariant variantConfigFile = configFile.GetData<ControllerConfigVariant>("CT Config Var");
                            bool programControllerConfig = false;
                            // The drive's variant is compared with the file's. Equal variants
                            // program at once, different variants ask the user, and a failed read
                            // of the drive variant programs without asking.
                            if (m.GetControllerConfigVariant_OpenClose(out controllerConfigVariant))
                            {
                                if (controllerConfigVariant != variantConfigFile)
                                {
                                    DialogResult ControllerQuestionYesNo = MessageBox.Show(
                                        "Drive Variant is\t: " + controllerConfigVariant.ToStringLong() + Environment.NewLine +
                                        "File Variant is\t: " + variantConfigFile.ToStringLong() + Environment.NewLine +
                                        "Continuing to program?",
                                        "Controller Config Mismatch",
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Warning);
                                    programControllerConfig = (ControllerQuestionYesNo == DialogResult.Yes);
                                }
                                else
                                {
                                    programControllerConfig = true;
                                }
                            }
                            else
                            {
                                programControllerConfig = true;
                            }

                            // When the user answers No, nothing is sent and result.successful
                            // keeps the value set by the constructor.
                            if (programControllerConfig)
                            {
                                result.successful = m.SendConfigController_OpenClose(textBoxFirmwareControllerFile.Text);
                            }
                        }
                        else if (buttonFirmwareMotorDownload.Equals(e.Argument))
                        {
                            // Uses the PM motor descriptor. The loaded config serves only to read
                            // the variant; the send itself works from the file path.
                            String configFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
                            configFilePath += ConfigurationManager.AppSettings["MotorConfigDescriptorFilePM"];

                            LANNERIO.MCV.Config_t configFile = LANNERIO.MCV.Config_t.LoadConfigDescription(configFilePath);
                            configFile.Data = LANNERIO.MCV.Config_t.LoadConfig(textBoxFirmwareMotorFile.Text);

                            result.successful = m.SendConfigMotor_OpenClose(StringToStringArray(textBoxFirmwareMotorFile.Text));

                            // Writes the file's motor variant after the send, with its own call.
                            ushort motorConfVariant = configFile.GetData<ushort>("Motor Config Var");
                            m.SetMotorVariant_OpenClose(motorConfVariant);
                        }
                        else if (buttonFirmwareFanDownload.Equals(e.Argument))
                        {
                            String configFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
                            configFilePath += ConfigurationManager.AppSettings["FanConfigDescriptorFile"];

                            LANNERIO.MCV.Config_t configFile = LANNERIO.MCV.Config_t.LoadConfigDescription(configFilePath);
                            configFile.Data = LANNERIO.MCV.Config_t.LoadConfig(textBoxFirmwareFanFile.Text);

                            // Same as the motor download: the fan file is sent, then its variant
                            // is read through the fan descriptor and written.
                            result.successful = m.SendConfigFan_OpenClose(StringToStringArray(textBoxFirmwareFanFile.Text));
                            ushort fanConfVariant = configFile.GetData<ushort>("Fan Config Var");
                            m.SetFanVariant_OpenClose(fanConfVariant);
                        }
                        else if (buttonFirmwareGridDownload.Equals(e.Argument))
                        {
                            String configFilePath = ConfigurationManager.AppSettings["ConfigPath"] + "\\";
                            configFilePath += ConfigurationManager.AppSettings["GridConfigDescriptorFile"];

                            LANNERIO.MCV.Config_t.LoadConfigDescription(configFilePath);
                            LANNERIO.MCV.Config_t.LoadConfig(textBoxFirmwareGridFile.Text);

                            // The grid file is sent by path, and no variant is written for grid
                            // configs.
                            result.successful = m.SendConfigGrid_OpenClose(textBoxFirmwareGridFile.Text);
                        }
                        else if (buttonFirmwareUserDownload.Equals(e.Argument))
                        {
                            // User configs are sent straight from the file path, with the same two
                            // true flags as the Motor Fan page send.
                            result.successful = m.SendConfigUser_OpenClose(textBoxFirmwareUserFile.Text, true, true);

                        }
                    }
                    catch (Exception exception)
                    {
                        // Only file-access and data-format exceptions are shown to the user. Every
                        // exception, shown or not, is logged at debug level, and result.successful
                        // keeps whatever it held when the exception was thrown.
                        if (exception is ArgumentException ||
                            exception is ArgumentNullException ||
                            exception is PathTooLongException ||
                            exception is DirectoryNotFoundException ||
                            exception is IOException ||
                            exception is UnauthorizedAccessException ||
                            exception is FileNotFoundException ||
                            exception is NotSupportedException ||
                            exception is System.Security.SecurityException ||
                            exception is InvalidDataException)
                            MessageBox.Show(exception.Message);

                        // Show the actual exception in the debug logging
                        log.Debug(exception);
                    }
                }
                else if (tabPageFirmware_Config.Equals(e.Argument) || buttonFirmwareUpdate.Equals(e.Argument))
                {
                    // Refreshes the firmware page's input register, status bits and, when the
                    // compatible version has one, the product ID.
                    result.successful = m.GetInputRegister_OpenClose(out inputRegister);
                    if (result.successful)
                    {
                        result.successful = m.GetStatusBits_OpenClose(out stateBits);
                    }
                    // Unlike the info page, this branch does not reset productID when the drive
                    // has none, so the previous value stays.
                    if (result.successful && MCV.GetHasProductID(m.CompatibleVersion))
                    {
                        result.successful = m.GetProductId_OpenClose(out productID);
                    }
                }
                else
                {
                    // No device call runs for an unknown argument, but a result with this sender
                    // is still returned below.
                    ReportUnknownSenderError(e.Argument);
                }
                // sender lets the completion side tell which control started the job, since this
                // one handler serves all of them.
                result.sender = e.Argument;
                e.Result = result;
                // Drops the local reference before the handler returns.
                m = null;
            }
            catch (Exception exception)
            {
                // Logged at error level. e.Result is not assigned on this path, so the completion
                // side receives null.
                log.Error(exception);
            }
        }
    }
}
