/*
 * Runs the main form's Configure tab. It fills the tab's combo boxes with enum choices filtered by
 * firmware version, loads values from the in-memory holdingRegister and coilsBits into the
 * controls, and writes user edits back into those same objects. tabPageConfigureUpdate calls
 * tabPageConfigurePopultate first, so each combo box already holds its version-filtered list when
 * the stored value is selected in it. ConfigureEventHandler is one shared change handler: it finds
 * the edited control by comparing each control with sender, stores the scaled value and then calls
 * ConfigureUpdateVisibility. Speed values pass through getRPMHZ on the way into the controls and
 * getRegisterValue_fromRPMHZ on the way back, switching between whole RPM and hundredths of a Hz
 * according to holdingRegister.RotationsInHz().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using LANNERIO.MCV;
using LANNERIO.DataTypes;
using LANNERIO.DV.Common;

namespace MCV_PC_Tool
{
    public partial class MainForm
    {
        /// <summary>
        /// Binds every Configure combo box to the values of its enum, then drops entries by the
        /// version passed in. The existing comments read 212 as v2.12, so the number is the major
        /// version times 100 plus the minor version. The version checks are independent, and their
        /// order does not matter: List.Remove returns false and changes nothing when the item is
        /// already gone. That is why a version below 211 can pass through both the 216 and the 211
        /// blocks, which remove IOM_INPUT_DIRECT_CONTROL twice, without any effect from the second
        /// removal.
        /// </summary>
        private void tabPageConfigurePopultate(Version_t ver)
        {
            // With no DisplayMember or ValueMember set, each item and its SelectedValue is the
            // boxed enum value, listed in declaration order. ConfigureEventHandler relies on this
            // when it casts SelectedValue straight back to the enum.
            comboBoxConfigureSwitchFrequency.DataSource = Enum.GetValues(typeof(HoldingRegister_t.SwitcheModeConfig));
            // This binding is temporary: the same combo box is rebound at the end of the method to
            // the version-filtered Speed_Control_Source list.
            comboBoxConfigureSpeedControlleMode.DataSource = Enum.GetValues(typeof(Coils_t.SpeedControlSource_t));
            comboBoxConfigureRotationDirection.DataSource = Enum.GetValues(typeof(Coils_t.RotationDirection_t));
            comboBoxConfigureAnalogStart.DataSource = Enum.GetValues(typeof(Coils_t.StartStopSource_t));
            comboBoxConfigureStartVoltage.DataSource = Enum.GetValues(typeof(Coils_t.AnalogStartVoltage_t));
            
            #region Populate Input/Output/IOM blocks

            // Enum.GetValues returns an Array. The cast to the typed array followed by ToList
            // gives a mutable List, so the version checks below can remove individual options.
            // IOM_analog_input_block_options is built the same way, but no check removes anything
            // from it.
            List<HoldingRegister_t.DigitalInputConfig> digital_input_block_options = ((HoldingRegister_t.DigitalInputConfig[])Enum.GetValues(typeof(HoldingRegister_t.DigitalInputConfig))).ToList();
            List<HoldingRegister_t.DigitalOutputConfig> digital_output_block_options = ((HoldingRegister_t.DigitalOutputConfig[])Enum.GetValues(typeof(HoldingRegister_t.DigitalOutputConfig))).ToList();
            List<HoldingRegister_t.IOM_DigitalInputConfig> IOM_digital_input_block_options = ((HoldingRegister_t.IOM_DigitalInputConfig[])Enum.GetValues(typeof(HoldingRegister_t.IOM_DigitalInputConfig))).ToList();
            List<Coils_t.SpeedControlSource_t> Speed_Control_Source = ((Coils_t.SpeedControlSource_t[])Enum.GetValues(typeof(Coils_t.SpeedControlSource_t))).ToList();
            List<HoldingRegister_t.IOM_PinFunctionOption> IOM_pin_options = ((HoldingRegister_t.IOM_PinFunctionOption[])Enum.GetValues(typeof(HoldingRegister_t.IOM_PinFunctionOption))).ToList();
            List<HoldingRegister_t.IOM_PinFunctionOption_2> IOM_pin_options_2 = ((HoldingRegister_t.IOM_PinFunctionOption_2[])Enum.GetValues(typeof(HoldingRegister_t.IOM_PinFunctionOption_2))).ToList();
            List<HoldingRegister_t.IOM_AnalogInConfig_2> IOM_analog_input_block_options = ((HoldingRegister_t.IOM_AnalogInConfig_2[])Enum.GetValues(typeof(HoldingRegister_t.IOM_AnalogInConfig_2))).ToList();


            // Drops the direct-control options from the motherboard inputs, the IOM inputs and
            // both IOM pin lists. digital_output_block_options is not touched here.
            if (ver < 216)
            {
                /* Single B-speed MOTOR feature was added with IOM_INPUT_DIRECT_CONTROL */
                digital_input_block_options.Remove(HoldingRegister_t.DigitalInputConfig.IOM_INPUT_DIRECT_CONTROL);
                IOM_digital_input_block_options.Remove(HoldingRegister_t.IOM_DigitalInputConfig.IOM_INPUT_DIRECT_CONTROL);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.DIRECT_CONTROL);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.DIRECT_CONTROL);
            }

            // AlarmReset and the speed-select options are removed together, so firmware older than
            // 212 shows neither on the digital inputs or on IOM pin option 1. IOM_pin_options_2 is
            // left unchanged in this block.
            if (ver < 212)
            {
                /* IOM_DI_SPEED_SELECT added with v2.12 */
                digital_input_block_options.Remove(HoldingRegister_t.DigitalInputConfig.AlarmReset);
                digital_input_block_options.Remove(HoldingRegister_t.DigitalInputConfig.IOM_DI_SPEED_SELECT);
                IOM_digital_input_block_options.Remove(HoldingRegister_t.IOM_DigitalInputConfig.AlarmReset);
                IOM_digital_input_block_options.Remove(HoldingRegister_t.IOM_DigitalInputConfig.IOM_DI_SPEED_SELECT);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.INVERTED_IOM_FAULT_RESET);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.IOM_SPEED_SELECT);
            }

            // Covers the inverted start/stop input, direct control, the primary/auxiliary fault
            // and alarm outputs, and encoder signals on both IOM pin lists.
            if (ver < 211)
            {
                /* Multiple options added with v2.11 */
                digital_input_block_options.Remove(HoldingRegister_t.DigitalInputConfig.STOPSTART_IOM_INVERTED);
                IOM_digital_input_block_options.Remove(HoldingRegister_t.IOM_DigitalInputConfig.STOPSTART_IOM_INVERTED);
                digital_input_block_options.Remove(HoldingRegister_t.DigitalInputConfig.IOM_INPUT_DIRECT_CONTROL);
                IOM_digital_input_block_options.Remove(HoldingRegister_t.IOM_DigitalInputConfig.IOM_INPUT_DIRECT_CONTROL);
                digital_output_block_options.Remove(HoldingRegister_t.DigitalOutputConfig.IOM_PriAuxFault);
                digital_output_block_options.Remove(HoldingRegister_t.DigitalOutputConfig.IOM_PriAuxAlarm);
                /* IOM IO choice pin 7 */
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.IOM_PRIAUXFAULT);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.IOM_PRIAUXALARM);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.ENCODERSIGNALS_DIGIN);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.IOM_PRIAUXFAULT);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.IOM_PRIAUXALARM);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.ENCODERSIGNALS_DIGIN);


            }
            // True only for versions 226 through 249 inclusive, or for any debug build. For
            // example, version 230 keeps ON_OFF_SIGNAL_ZERO and the booster pump options. Version
            // 250 without the debug flag loses them here, but the 250 check below still keeps
            // IOM_OPENCLOSE_LOOP_INV and IOM_BOOSTERPUMP_INV for it.
            bool expertCondition = ((ver >= 226) && ver <= 249) || ver.IsDebugVersion;

            if (expertCondition == false)
            {
                digital_input_block_options.Remove(HoldingRegister_t.DigitalInputConfig.ONOFF_SIGNAL_ZERO_SPEED);
                IOM_digital_input_block_options.Remove(HoldingRegister_t.IOM_DigitalInputConfig.ONOFF_SIGNAL_ZERO_SPEED);
                digital_output_block_options.Remove(HoldingRegister_t.DigitalOutputConfig.IOM_ON_OFF_SIGNAL_ZERO);
                digital_output_block_options.Remove(HoldingRegister_t.DigitalOutputConfig.IOM_BOOSTERPUMP_PER);
                digital_output_block_options.Remove(HoldingRegister_t.DigitalOutputConfig.IOM_BOOSTERPUMP_PIN);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.ON_OFF_SIGNAL_ZERO);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.IOM_BOOSTERPUMP_PER);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.IOM_BOOSTERPUMP_PIN);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.ON_OFF_SIGNAL_ZERO);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.IOM_BOOSTERPUMP_PER);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.IOM_BOOSTERPUMP_PIN);

                /* IOM_ON_OFF_SIGNAL_ZERO AND IOM_BOOSTERPUMP added with v2.26 */
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.IOM_OPENCLOSE_LOOP);
                IOM_pin_options.Remove(HoldingRegister_t.IOM_PinFunctionOption.IOM_BOOSTERPUMP);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.IOM_OPENCLOSE_LOOP);
                IOM_pin_options_2.Remove(HoldingRegister_t.IOM_PinFunctionOption_2.IOM_BOOSTERPUMP);
            }

            /* IOM_OPENCLOSE_LOOP_INV AND IOM_BOOSTERPUMP_INV added with v2.50*/
            if (ver < 250)
            {
                // These two outputs depend only on the version. They are kept for any version from
                // 250 up, and their presence is independent of expertCondition.
                digital_output_block_options.Remove(HoldingRegister_t.DigitalOutputConfig.IOM_OPENCLOSE_LOOP_INV);
                digital_output_block_options.Remove(HoldingRegister_t.DigitalOutputConfig.IOM_BOOSTERPUMP_INV);
            }

            if (ver < 210)
            {
                /* Choice of speed from analog or RemoteKeypad added with v2.10 */
                Speed_Control_Source.Remove(Coils_t.SpeedControlSource_t.RemoteKeypad);
            }

            // DigitalInput2, IOM_Option2 and DigitalInput4IOM get ToArray copies instead of the
            // list objects themselves. WinForms gives combo boxes bound to the same list one
            // shared CurrencyManager through the form's BindingContext, so two boxes on one list
            // would always move their selection together. With the copies, inputs 1 and 2, and IOM
            // inputs 3 and 4, can be set independently.
            comboBoxConfigureDigitalInput1.DataSource = digital_input_block_options;
            comboBoxConfigureDigitalInput2.DataSource = digital_input_block_options.ToArray();
            comboBoxConfigureDigitalOutput1.DataSource = digital_output_block_options;
            comboBoxConfigureIOM_Option1.DataSource = IOM_pin_options;
            comboBoxConfigureIOM_Option2.DataSource = IOM_pin_options_2.ToArray();
            comboBoxConfigureIOM_AnalogInput2.DataSource = IOM_analog_input_block_options;

            comboBoxConfigureDigitalInput3IOM.DataSource = IOM_digital_input_block_options;
            comboBoxConfigureDigitalInput4IOM.DataSource = IOM_digital_input_block_options.ToArray();

            // Replaces the unfiltered binding made at the top of the method, so RemoteKeypad stays
            // hidden below version 210.
            comboBoxConfigureSpeedControlleMode.DataSource = Speed_Control_Source;
            #endregion
        }

        /// <summary>
        /// Production users lose the whole Configure tab. TORVELOR, Engineer and Engineer_Plus keep
        /// every control. Service keeps the variant selectors but loses the buttons to save and
        /// delete variants. Operator_Plus loses more, as shown below.
        /// </summary>
        private void ConfigureApplyAccessLevel()
        {
            if (AccessLevel == AccessLevel_t.Production)
            {
                // The early return is needed: once the page is removed from tabControlMain, none
                // of the hiding steps below apply.
                tabControlMain.TabPages.Remove(tabPageConfigure);
                return;
            }
            // TORVELOR, Engineer and Engineer_Plus keep every control. All other levels lose
            // saving and deleting of variants.
            if ((AccessLevel != AccessLevel_t.TORVELOR) &&
                (AccessLevel != AccessLevel_t.Engineer) &&
                (AccessLevel != AccessLevel_t.Engineer_Plus))
            {
                buttonConfigureFanVariantSave.Hide();
                buttonConfigureMotorVariantSave.Hide();
                buttonConfigureFanVariantDelete.Hide();
                buttonConfigureMotorVariantDelete.Hide();
                buttonConfigureFanVariantDeleteAll.Hide();
                buttonConfigureMotorVariantDeleteAll.Hide();
                // Service is the only remaining level that still sees and edits the fan and motor
                // variant combo boxes. It can change the variant number but cannot save or delete
                // variants.
                if (AccessLevel != AccessLevel_t.Service)
                {
                    labelConfigureFanVariant.Hide();
                    comboBoxConfigureFanVariant.Hide();
                    labelConfigureMotorVariant.Hide();
                    comboBoxConfigureMotorVariant.Hide();
                }
                // Operator_Plus is also locked out of the drive type, the basic hardware settings
                // group and the jump-frequency/dual-speed panel. The variant controls hidden again
                // here are already hidden by the check above, because Operator_Plus is not
                // Service.
                if (AccessLevel == AccessLevel_t.Operator_Plus)
                {
                    numericUpDownConfigureDriveType.Enabled = false;
                    buttonConfigureSetDriveType.Enabled = false;
                    groupBoxConfigureBasicHWSettings.Hide();
                    labelConfigureMotorVariant.Hide();
                    labelConfigureFanVariant.Hide();
                    comboBoxConfigureFanVariant.Hide();
                    comboBoxConfigureMotorVariant.Hide();
                    flowLayoutPanelConfigureJumpFrequency_DualSpeed.Hide();
                }
            }
        }
        /// <summary>
        /// Shared handler for the Configure controls. Each branch writes the changed control's
        /// value into holdingRegister or coilsBits, using the scale that tabPageConfigureUpdate
        /// reverses when it reads the value back. A sender with no matching branch only produces a
        /// message box. ConfigureUpdateVisibility runs after every branch, including that one.
        /// </summary>
        private void ConfigureEventHandler(object sender, EventArgs e)
        {
            if (numericUpDownConfigureRampTimeDown.Equals(sender))
            {
                // The ramp times are stored as the control's value unscaled. The decimal-to-ushort
                // cast drops any fractional part and throws OverflowException for values outside 0
                // to 65535.
                holdingRegister[HoldingRegister.RampDownTime] = (ushort)numericUpDownConfigureRampTimeDown.Value;
            }
            else if (numericUpDownConfigureRampTimeUp.Equals(sender))
            {
                holdingRegister[HoldingRegister.RampUpTime] = (ushort)numericUpDownConfigureRampTimeUp.Value;
            }
            else if (numericUpDownConfigureRPMMax.Equals(sender))
            {
                // getRegisterValue_fromRPMHZ scales Hz values by 100 and caps the result at 65535,
                // resetting the control itself when it caps.
                holdingRegister[HoldingRegister.MaxRpm] = getRegisterValue_fromRPMHZ(numericUpDownConfigureRPMMax);
            }
            else if (numericUpDownConfigureRPMMin.Equals(sender))
            {
                holdingRegister[HoldingRegister.MinRpm] = getRegisterValue_fromRPMHZ(numericUpDownConfigureRPMMin);
            }
            else if (comboBoxConfigureSwitchFrequency.Equals(sender))
            {
                // The stored value is the position in the list, not the enum value. It matches the
                // enum only because this list is never filtered and stays in declaration order.
                // SelectedIndex is -1 when nothing is selected, so the register falls back to 0.
                if (comboBoxConfigureSwitchFrequency.SelectedIndex >= 0)
                {
                    holdingRegister[HoldingRegister.SwitchMode] = (ushort)comboBoxConfigureSwitchFrequency.SelectedIndex;
                }
                else
                {
                    holdingRegister[HoldingRegister.SwitchMode] = 0;
                }
            }
            else if (comboBoxConfigureRotationDirection.Equals(sender))
            {
                // The cast unboxes SelectedValue, which is the enum item itself, so it needs a
                // selected item. The other enum-backed combo boxes below follow the same pattern.
                coilsBits.RotationDirection = 
                    (Coils_t.RotationDirection_t)comboBoxConfigureRotationDirection.SelectedValue;
            }
            else if (comboBoxConfigureSpeedControlleMode.Equals(sender))
            {
                coilsBits.SpeedControlMode = (Coils_t.SpeedControlSource_t)comboBoxConfigureSpeedControlleMode.SelectedValue;
            }
            else if (numericUpDownConfigureMaxIOut.Equals(sender))
            {
                // Amps are stored in thousandths: 12.5 A becomes 12500, and tabPageConfigureUpdate
                // divides by 1000 on the way back. Any value above 65.535 A gives a product over
                // 65535, and the cast then throws.
                holdingRegister[HoldingRegister.Max_I_Out] = (ushort)(numericUpDownConfigureMaxIOut.Value * 1000);
            }
            else if (numericUpDownConfigureBoostIOut.Equals(sender))
            {
                // Same factor of 1000 as Max_I_Out; tabPageConfigureUpdate divides by 1000 when
                // reading back.
                holdingRegister[HoldingRegister.BOOST_I_OUT] = (ushort)(numericUpDownConfigureBoostIOut.Value * 1000);
            }

            else if (numericUpDownConfigureUMinHz.Equals(sender))
            {
                holdingRegister[HoldingRegister.UminHz] = (ushort)numericUpDownConfigureUMinHz.Value;
            }
            else if (numericUpDownConfigureFreqUMax.Equals(sender))
            {
                // Stored in hundredths: 50.00 becomes 5000, and tabPageConfigureUpdate divides by
                // 100 on the way back.
                holdingRegister[HoldingRegister.FreqUmax] = (ushort)(numericUpDownConfigureFreqUMax.Value * 100);
            }
            else if (numericUpDownConfigureExpSet.Equals(sender))
            {
                holdingRegister[HoldingRegister.ExpSet] = (ushort)numericUpDownConfigureExpSet.Value;
            }

            /* Jumping frequency and dual speed */
            else if (numericUpDownConfigureDualSpeedMin.Equals(sender))
            {
                // The dual speed minimum and jumping frequency 1 low write the same register,
                // Jumping_Frequency_Low_1, so whichever control changed last sets its value. The
                // dual speed maximum and jumping frequency 1 high share Jumping_Frequency_High_1
                // in the same way.
                holdingRegister[HoldingRegister.Jumping_Frequency_Low_1] = getRegisterValue_fromRPMHZ(numericUpDownConfigureDualSpeedMin);
            }
            else if (numericUpDownConfigureJumpingFreq1Low.Equals(sender))
            {
                holdingRegister[HoldingRegister.Jumping_Frequency_Low_1] = getRegisterValue_fromRPMHZ(numericUpDownConfigureJumpingFreq1Low);
            }
            else if (numericUpDownConfigureDualSpeedMax.Equals(sender))
            {
                holdingRegister[HoldingRegister.Jumping_Frequency_High_1] = getRegisterValue_fromRPMHZ(numericUpDownConfigureDualSpeedMax);
            }
            else if (numericUpDownConfigureJumpingFreq1High.Equals(sender))
            {
                // Shares Jumping_Frequency_High_1 with the dual speed maximum, as above.
                holdingRegister[HoldingRegister.Jumping_Frequency_High_1] = getRegisterValue_fromRPMHZ(numericUpDownConfigureJumpingFreq1High);
            }
            else if (numericUpDownConfigureJumpingFreq2Low.Equals(sender))
            {
                holdingRegister[HoldingRegister.Jumping_Frequency_Low_2] = getRegisterValue_fromRPMHZ(numericUpDownConfigureJumpingFreq2Low);
            }
            else if (numericUpDownConfigureJumpingFreq2High.Equals(sender))
            {
                holdingRegister[HoldingRegister.Jumping_Frequency_High_2] = getRegisterValue_fromRPMHZ(numericUpDownConfigureJumpingFreq2High);
            }
            else if (numericUpDownConfigureJumpingFreq3Low.Equals(sender))
            {
                holdingRegister[HoldingRegister.Jumping_Frequency_Low_3] = getRegisterValue_fromRPMHZ(numericUpDownConfigureJumpingFreq3Low);
            }
            else if (numericUpDownConfigureJumpingFreq3High.Equals(sender))
            {
                holdingRegister[HoldingRegister.Jumping_Frequency_High_3] = getRegisterValue_fromRPMHZ(numericUpDownConfigureJumpingFreq3High);
            }

            else if (radioButtonConfigureInversAnalogControlEnabled.Equals(sender))
            {
                // Only the Enabled radio buttons are handled. When the Disabled button of a pair
                // is chosen, the Enabled button's own change event still arrives with Checked
                // false and clears the bit.
                coilsBits[CoilBits.INVERSE_ANALOG_SPEED_INPUT] = radioButtonConfigureInversAnalogControlEnabled.Checked;
            }
            else if (radioButtonConfigure3PhasePowersupplyEnabled.Equals(sender))
            {
                coilsBits[CoilBits.CONFIG_3x230V] = radioButtonConfigure3PhasePowersupplyEnabled.Checked;
            }

            else if (checkBoxConfigureVeryHighFrequency.Equals(sender))
            {
                coilsBits[CoilBits.VERY_HIGH_SWITCH_FREQUENCY] = checkBoxConfigureVeryHighFrequency.Checked;
            }
            else if (comboBoxConfigureAnalogStart.Equals(sender))
            {
                coilsBits.StartStopSource =
                    (Coils_t.StartStopSource_t)comboBoxConfigureAnalogStart.SelectedValue;
            }
            else if (comboBoxConfigureStartVoltage.Equals(sender))
            {
                coilsBits.AnalogStartVoltage =
                    (Coils_t.AnalogStartVoltage_t)comboBoxConfigureStartVoltage.SelectedValue;
            }
            else if (comboBoxConfigureDigitalInput1.Equals(sender))
            {
                // The typed properties of holdingRegister take the enum directly, so the register
                // encoding is left to HoldingRegister_t.
                holdingRegister.DigitalInputConfig1 = (HoldingRegister_t.DigitalInputConfig)comboBoxConfigureDigitalInput1.SelectedValue;
            }
            else if (comboBoxConfigureDigitalInput2.Equals(sender))
            {
                holdingRegister.DigitalInputConfig2 = (HoldingRegister_t.DigitalInputConfig)comboBoxConfigureDigitalInput2.SelectedValue;
            }

            else if (comboBoxConfigureDigitalInput3IOM.Equals(sender))
            {
                holdingRegister.DigitalInputConfig3IOM = (HoldingRegister_t.IOM_DigitalInputConfig)comboBoxConfigureDigitalInput3IOM.SelectedValue;
            }
            else if (comboBoxConfigureDigitalInput4IOM.Equals(sender))
            {
                holdingRegister.DigitalInputConfig4IOM = (HoldingRegister_t.IOM_DigitalInputConfig)comboBoxConfigureDigitalInput4IOM.SelectedValue;
            }

            else if (comboBoxConfigureDigitalOutput1.Equals(sender))
            {
                holdingRegister.DigitalOutputConfig1 = (HoldingRegister_t.DigitalOutputConfig)comboBoxConfigureDigitalOutput1.SelectedValue;
            }

            else if (comboBoxConfigureIOM_Option1.Equals(sender))
            {
                holdingRegister.IOM_PinFunctionOption1 = (HoldingRegister_t.IOM_PinFunctionOption)comboBoxConfigureIOM_Option1.SelectedValue;
            }
            else if (comboBoxConfigureIOM_Option2.Equals(sender))
            {
                holdingRegister.IOM_PinFunctionOption2 = (HoldingRegister_t.IOM_PinFunctionOption_2)comboBoxConfigureIOM_Option2.SelectedValue;
            }
            else if (comboBoxConfigureIOM_AnalogInput2.Equals(sender))
            {
                holdingRegister.IOM_AnalogInConfig2 = (HoldingRegister_t.IOM_AnalogInConfig_2)comboBoxConfigureIOM_AnalogInput2.SelectedValue;
            }
            else if (checkBoxConfigureAllowFieldWeakening.Equals(sender))
            {
                coilsBits[CoilBits.ALLOW_USING_FIELD_WEAKENING] = checkBoxConfigureAllowFieldWeakening.Checked;
            }
            else if (numericUpDownConfigureThermistorThreshhold.Equals(sender))
            {
                holdingRegister[HoldingRegister.ThermistorThreshold] = (ushort)numericUpDownConfigureThermistorThreshhold.Value;
            }
            else
            {
                // The sender's ToString output goes into the message so that a control wired to
                // this handler without a branch can be identified.
                MessageBox.Show("Unknown event sender : " + sender.ToString());
            }
            ConfigureUpdateVisibility(sender, e);
        }

        /// <summary>
        /// Writes the number typed or chosen in a variant combo box into MotorCfg or FanConfig. A
        /// parse failure leaves variant at 0: for example, "12a" makes TryParse fail, the box is
        /// rewritten to "0" and 0 is stored. Rewriting Text raises TextChanged again, but the
        /// second pass parses the normalised text to the same number, so it stores the same value.
        /// </summary>
        private void ComboBoxConfigureVariantTextChanged(object sender, EventArgs e)
        {
            String text = "";
            ushort variant = 0;
            if (comboBoxConfigureMotorVariant.Equals(sender))
                text = comboBoxConfigureMotorVariant.Text;
            else if (comboBoxConfigureFanVariant.Equals(sender))
                text = comboBoxConfigureFanVariant.Text;

            // TryParse also rejects anything outside 0 to 65535, such as "70000", which likewise
            // ends up as 0.
            ushort.TryParse(text, out variant);

            if (comboBoxConfigureMotorVariant.Equals(sender))
            {
                comboBoxConfigureMotorVariant.Text = variant.ToString();
                holdingRegister[HoldingRegister.MotorCfg] = variant;
            }
            else if (comboBoxConfigureFanVariant.Equals(sender))
            {
                comboBoxConfigureFanVariant.Text = variant.ToString();
                holdingRegister[HoldingRegister.FanConfig] = variant;
            }
        }

        /// <summary>
        /// Turns a stored speed register into the number shown. In Hz mode the register holds
        /// hundredths of a Hz, so 5000 shows as 50.00. In RPM mode the value passes through
        /// unchanged.
        /// </summary>
        private decimal getRPMHZ(ushort value)
        {
            if (holdingRegister.RotationsInHz())
            {
                return value * 0.01m;
            }
            return value;
        }

        /// <summary>
        /// Inverse of getRPMHZ. In Hz mode 50.00 becomes 5000. A result above 65535 is capped at
        /// 65535, and the control itself is pulled back to the matching maximum: 655.35 in Hz mode
        /// or 65535 in RPM mode. The display and the register then agree.
        /// </summary>
        private ushort getRegisterValue_fromRPMHZ(NumericUpDown num)
        {
            decimal value = num.Value;
            if (holdingRegister.RotationsInHz())
            {
                value *= 100;
            }
            if (value > ushort.MaxValue)
            {
                if (holdingRegister.RotationsInHz())
                {
                    num.Value = (decimal)655.35;
                }
                else
                {
                    num.Value = ushort.MaxValue;
                }
                value = ushort.MaxValue;
            }
            // The cast truncates, so a Hz value with more than two decimal places loses the extra
            // digits. Negative control values are not clamped here.
            return (ushort)value;
        }

        /// <summary>
        /// Reloads every Configure control from holdingRegister and coilsBits. The combo box lists
        /// are rebuilt first from inputRegister.Version, so the SelectedItem assignments below
        /// search the filtered lists. Some controls are refreshed only when holdingRegister.Version
        /// or coilsBits.Version is high enough; otherwise they keep their previous contents.
        /// </summary>
        private void tabPageConfigureUpdate(object sender)
        {
            tabPageConfigurePopultate(inputRegister.Version);
            // When the drive type control started this refresh, it is skipped, so the value the
            // user is entering is not overwritten by the register.
            if (!numericUpDownConfigureDriveType.Equals(sender))
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureDriveType, holdingRegister[HoldingRegister.Drive_Type]);
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureRampTimeDown, holdingRegister[HoldingRegister.RampDownTime]);
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureRampTimeUp, holdingRegister[HoldingRegister.RampUpTime]);
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureRPMMax, getRPMHZ(holdingRegister[HoldingRegister.MaxRpm]));
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureRPMMin, getRPMHZ(holdingRegister[HoldingRegister.MinRpm]));
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureMaxIOut, holdingRegister[HoldingRegister.Max_I_Out] / 1000.0m);
            // Boost current is loaded only for firmware 210 and up, and only when
            // holdingRegister.IsACMotor() is true.
            if (holdingRegister.Version >= 210 && holdingRegister.IsACMotor()) SetNumericUpDownWithAutoLimit(numericUpDownConfigureBoostIOut, holdingRegister[HoldingRegister.BOOST_I_OUT] / 1000.0m);
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureUMinHz, holdingRegister[HoldingRegister.UminHz]);
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureFreqUMax, holdingRegister[HoldingRegister.FreqUmax] / 100.0m);
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureExpSet, holdingRegister[HoldingRegister.ExpSet]);
            checkBoxConfigureAllowFieldWeakening.Checked = coilsBits[CoilBits.ALLOW_USING_FIELD_WEAKENING];
            radioButtonConfigureInversAnalogControlEnabled.Checked = coilsBits[CoilBits.INVERSE_ANALOG_SPEED_INPUT];
            radioButtonConfigureInversAnalogControlDisabled.Checked = !coilsBits[CoilBits.INVERSE_ANALOG_SPEED_INPUT];
            // The 3x230V coil is read only from coilsBits version 203 on, and the very-high switch
            // frequency coil only from version 205 on.
            if (coilsBits.Version >= 203)
            {
                radioButtonConfigure3PhasePowersupplyEnabled.Checked = coilsBits[CoilBits.CONFIG_3x230V];
                radioButtonConfigure3PhasePowersupplyDisabled.Checked = !coilsBits[CoilBits.CONFIG_3x230V];
            }
            if (coilsBits.Version >= 205)
            {
                checkBoxConfigureVeryHighFrequency.Checked = coilsBits[CoilBits.VERY_HIGH_SWITCH_FREQUENCY];
            }
            // The variant lists are rebuilt from motorVarianter and fanVarianter on every refresh.
            // FindStringExact returns -1 when the stored MotorCfg or FanConfig number is not in
            // the list, which leaves the box with no selection.
            comboBoxConfigureMotorVariant.Items.Clear();
            foreach (VariantConfigInfo_t variant in motorVarianter)
            {
                comboBoxConfigureMotorVariant.Items.Add(variant.Variant);
            }
            comboBoxConfigureMotorVariant.SelectedIndex = comboBoxConfigureMotorVariant.FindStringExact(holdingRegister[HoldingRegister.MotorCfg].ToString());
            comboBoxConfigureFanVariant.Items.Clear();
            foreach (VariantConfigInfo_t variant in fanVarianter)
            {
                comboBoxConfigureFanVariant.Items.Add(variant.Variant);
            }
            comboBoxConfigureFanVariant.SelectedIndex = comboBoxConfigureFanVariant.FindStringExact(holdingRegister[HoldingRegister.FanConfig].ToString());
            // SelectedItem is matched against the boxed enum values that tabPageConfigurePopultate
            // bound to each combo box.
            comboBoxConfigureRotationDirection.SelectedItem = coilsBits.RotationDirection;
            comboBoxConfigureSwitchFrequency.SelectedItem = holdingRegister.SwitcheMode;
            comboBoxConfigureSpeedControlleMode.SelectedItem = coilsBits.SpeedControlMode;
            comboBoxConfigureAnalogStart.SelectedItem = coilsBits.StartStopSource;
            if (coilsBits.Version >= 203)
            {
                comboBoxConfigureStartVoltage.SelectedItem = coilsBits.AnalogStartVoltage;
            }

            /* Digital input and output Stuff */
            comboBoxConfigureDigitalInput1.SelectedItem = holdingRegister.DigitalInputConfig1;
            comboBoxConfigureDigitalInput2.SelectedItem = holdingRegister.DigitalInputConfig2;
            comboBoxConfigureDigitalInput3IOM.SelectedItem = holdingRegister.DigitalInputConfig3IOM;
            // An IOM_SW_Version of 0 hides IOM inputs 3 and 4 together with their labels. Their
            // values are still selected beforehand.
            comboBoxConfigureDigitalInput3IOM.Visible = (inputRegister.IOM_SW_Version != 0);
            labelConfigureDigitalInput3IOM.Visible = !(inputRegister.IOM_SW_Version == 0);
            comboBoxConfigureDigitalInput4IOM.SelectedItem = holdingRegister.DigitalInputConfig4IOM;
            comboBoxConfigureDigitalInput4IOM.Visible = (inputRegister.IOM_SW_Version != 0);
            labelConfigureDigitalInput4IOM.Visible = !(inputRegister.IOM_SW_Version == 0);

            comboBoxConfigureDigitalOutput1.SelectedItem = holdingRegister.DigitalOutputConfig1;

            comboBoxConfigureIOM_Option1.SelectedItem = holdingRegister.IOM_PinFunctionOption1;
            comboBoxConfigureIOM_Option2.SelectedItem = holdingRegister.IOM_PinFunctionOption2;

            comboBoxConfigureIOM_AnalogInput2.SelectedItem = holdingRegister.IOM_AnalogInConfig2;
            SetNumericUpDownWithAutoLimit(numericUpDownConfigureThermistorThreshhold, holdingRegister[HoldingRegister.ThermistorThreshold]);
            // Below version 213 none of these controls are refreshed. Dual speed and jumping
            // frequency 1 read the same two registers, so they always show the same values after a
            // refresh.
            if (holdingRegister.Version >= 213)
            {
                SetNumericUpDownWithAutoLimit(numericUpDownConfigureDualSpeedMin, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_Low_1]));
                SetNumericUpDownWithAutoLimit(numericUpDownConfigureDualSpeedMax, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_High_1]));

                SetNumericUpDownWithAutoLimit(numericUpDownConfigureJumpingFreq1Low, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_Low_1]));
                SetNumericUpDownWithAutoLimit(numericUpDownConfigureJumpingFreq1High, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_High_1]));
                
                SetNumericUpDownWithAutoLimit(numericUpDownConfigureJumpingFreq2Low, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_Low_2]));
                SetNumericUpDownWithAutoLimit(numericUpDownConfigureJumpingFreq2High, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_High_2]));

                SetNumericUpDownWithAutoLimit(numericUpDownConfigureJumpingFreq3Low, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_Low_3]));
                SetNumericUpDownWithAutoLimit(numericUpDownConfigureJumpingFreq3High, getRPMHZ(holdingRegister[HoldingRegister.Jumping_Frequency_High_3]));
            }
        }

        /// <summary>
        /// Starts the background transfer by calling the start-button handler with the Configure
        /// tab page as sender, so the handler sees which tab to fetch data for.
        /// </summary>
        private void ConfigureGetDataFromDrive()
        {
            ButtonStartBackgroundWorkerClick(tabPageConfigure, null);
        }

        /// <summary>
        /// Switches a speed control and its label between whole RPM and hundredths of a Hz,
        /// matching the scale used by getRPMHZ. The Replace calls only swap the unit word, so
        /// calling this again in the same mode leaves the label unchanged.
        /// </summary>
        private void NumericUpDownConfigure_RPMHZ(NumericUpDown num, Label lab)
        {
            if (holdingRegister.RotationsInHz())
            {
                lab.Text = lab.Text.Replace("RPM", "Hz");
                num.Increment = 0.01m;
                num.DecimalPlaces = 2;
            }
            else
            {
                lab.Text = lab.Text.Replace("Hz", "RPM");
                num.Increment = 1m;
                num.DecimalPlaces = 0;
            }
        }
    }
}
