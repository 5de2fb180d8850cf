/*
 * Keeps the motor-fan config grid and the content descriptions of ControllerMotorFanUserConfig in
 * step in both directions, one grid row per description index, each field in a cell found by
 * column name. Grid-to-config copying goes row by row and can be limited to one column or to every
 * column but one. Config-to-grid copying either rebuilds all rows from the descriptions or
 * rewrites only their Value cells. A per-type layout step decides which cells are editable and
 * swaps the Value and Default_Value cells between check-box and text cells. Code-made writes are
 * marked through two shared flags, ConfigEdit_LoadingConfigDiscriptor and
 * ConfigEdit_DoNotHandleValueChange, and the file ends with two config-generator helpers for
 * access level and motor type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using LANNERIO.DV.Common;
using log4net;
using NPlot;
using System.Drawing.Imaging;
using LANNERIO.Forms;
using System.Net.Sockets;
using System.Drawing;
using LANNERIO.MCV;

namespace MCV_PC_Tool
{
    public partial class MainForm : Form
    {
        #region dataGridViewMotorFanConfig

        /// <summary>
        /// Copies cells of grid row index into ContentDescriptions[index]. An empty column copies
        /// every field; otherwise only that column is copied, or, with InvertSelection true, every
        /// field except it. Example: column "ColumnValue" with InvertSelection false copies the
        /// value alone; with true it copies the other ten fields; with column "" the flag has no
        /// effect and all eleven are copied.
        /// </summary>
        void DataGridViewMotorFanConfig_CopyToConfigDescription(int index, string column = "", bool InvertSelection = false)
        {
            LANNERIO.MCV.Config_t.DataType dt;
            // A null or unparsable DataType cell counts as unsigned. dt is worked out even when
            // only one other column is copied, because Value, Min, Max and Default_Value are all
            // converted with it.
            if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDataType"].Value == null || Enum.TryParse(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDataType"].Value.ToString(), out dt) == false)
            {
                dt = LANNERIO.MCV.Config_t.DataType.unsigned;
            }
            // With column "ColumnOffset" and InvertSelection false, the test is false != false, so
            // this name block is skipped; with InvertSelection true it is false != true and the
            // block runs.
            if ((column == "ColumnName") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnName"].Value != null)
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Name = dataGridViewMotorFanConfig.Rows[index].Cells["ColumnName"].Value.ToString();
                }
                else
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Name = "";
                }
            }
            if ((column == "ColumnOffset") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnOffset"].Value != null)
                {
                    // TryParse writes straight into Offset, and a failed parse still writes 0.
                    // Text "x" gives Offset 0, while a null cell leaves the old Offset in place.
                    int.TryParse(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnOffset"].Value.ToString(), out ControllerMotorFanUserConfig.ContentDescriptions[index].Offset);
                }
            }
            if ((column == "ColumnBit") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Value != null)
                {
                    // The bit index must fit a byte. Text "300" or "x" fails the parse and stores
                    // 0, and a null cell keeps the previous bit.
                    Byte.TryParse(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Value.ToString(), out ControllerMotorFanUserConfig.ContentDescriptions[index].bit);
                }
            }
            if ((column == "ColumnDataType") != InvertSelection || column == "")
            {
                // dt has already fallen back to unsigned, so an empty or unknown DataType cell
                // stores unsigned here.
                ControllerMotorFanUserConfig.ContentDescriptions[index].DataType = dt;
            }
            if ((column == "ColumnResolution") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Value != null)
                {
                    // float.Parse reads the text with the current culture's decimal separator, so
                    // the same cell text can give different numbers on differently set up
                    // machines.
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Resolution = float.Parse(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Value.ToString());
                }
                else
                {
                    // An empty cell makes the resolution 1.0, so the stored value is used
                    // unscaled.
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Resolution = 1.0f;
                }
            }
            if ((column == "ColumnValue") != InvertSelection || column == "")
            {
                // The value is written through SetData, the type's default value when the value
                // cell or the data type cell is empty. It is converted with dt, so a bad entry
                // becomes the type's default value and not an exception.
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value != null && dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDataType"].Value != null)
                {
                    object value = DataGridViewMotorFanConfig_ConvertDataType(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value, dt);
                    ControllerMotorFanUserConfig.SetData(value, index);
                }
                else
                {
                    // The fallback takes its type from the stored DataType, not from dt. These
                    // differ when only this column is copied and the stored type lags the grid; in
                    // a full copy the DataType step above has already run, so both agree.
                    ControllerMotorFanUserConfig.SetData(LANNERIO.MCV.Config_t.GetDefaultValue(ControllerMotorFanUserConfig.ContentDescriptions[index].DataType), index);
                }
            }
            if ((column == "ColumnMin") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value != null)
                {
                    // Min, Max and Default_Value go through the same converter, so text the type
                    // cannot parse becomes that type's default value and no exception leaves this
                    // method.
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Min = DataGridViewMotorFanConfig_ConvertDataType(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value, dt);
                }
                else
                {
                    // As with the value, an empty cell falls back to the default of the stored
                    // DataType, which matches dt only after the DataType field has been copied.
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Min = LANNERIO.MCV.Config_t.GetDefaultValue(ControllerMotorFanUserConfig.ContentDescriptions[index].DataType);
                }
            }
            if ((column == "ColumnMax") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value != null)
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Max = DataGridViewMotorFanConfig_ConvertDataType(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value, dt);
                }
                else
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Max = LANNERIO.MCV.Config_t.GetDefaultValue(ControllerMotorFanUserConfig.ContentDescriptions[index].DataType);
                }
            }
            if ((column == "ColumnDefault_Value") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value != null)
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].DefaultValue = DataGridViewMotorFanConfig_ConvertDataType(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value, dt);
                }
                else
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].DefaultValue = LANNERIO.MCV.Config_t.GetDefaultValue(ControllerMotorFanUserConfig.ContentDescriptions[index].DataType);
                }
            }
            if ((column == "ColumnUnit") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Value != null)
                {
                    // Unit and Description are stored as text without checks; an empty cell stores
                    // "".
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Unit = dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Value.ToString();
                }
                else
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Unit = "";
                }
            }
            if ((column == "ColumnDescription") != InvertSelection || column == "")
            {
                if (dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDescription"].Value != null)
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Description = dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDescription"].Value.ToString();
                }
                else
                {
                    ControllerMotorFanUserConfig.ContentDescriptions[index].Description = "";
                }
            }
        }
        /// <summary>
        /// Copies only the Value column of every row into the config, leaving the other description
        /// fields as they are.
        /// </summary>
        void DataGridViewMotorFanConfig_CopyValueToConfig()
        {
            // The loop runs over the description count, so the grid must already hold at least
            // that many rows; MotorFanConfig_CopyConfigDescriptionToGridView() builds exactly one
            // row per description.
            for (int i = 0; i < ControllerMotorFanUserConfig.ContentDescriptions.Length; i++)
            {
                DataGridViewMotorFanConfig_CopyToConfigDescription(i, "ColumnValue");
            }
        }        
        /// <summary>
        /// Refreshes only the Value cells from the config, one per description, for example after
        /// new data has been stored in the config.
        /// </summary>
        void MotorFanConfig_CopyConfigToGridView()
        {
            if (ControllerMotorFanUserConfig.ContentDescriptions != null)
            {
                // Value writes made here are marked with ConfigEdit_DoNotHandleValueChange, on top
                // of the loading flag that each per-row call sets for itself.
                ConfigEdit_DoNotHandleValueChange = true;
                for (int i = 0; i < ControllerMotorFanUserConfig.ContentDescriptions.Length; i++)
                {
                    MotorFanConfig_CopyConfigDescriptionToGridView(i, "ColumnValue");                    
                }
                // The flag is reset to false, not restored, so a caller that held it true sees
                // false afterwards.
                ConfigEdit_DoNotHandleValueChange = false;
            }
        }
        /// <summary>
        /// Rebuilds the whole grid from the config: one row per description, each written, given
        /// its per-type layout, then written again. Then the config type and version controls are
        /// updated. Those last steps also run when ContentDescriptions is null.
        /// </summary>
        void MotorFanConfig_CopyConfigDescriptionToGridView()
        {
            if (ControllerMotorFanUserConfig.ContentDescriptions != null)
            {
                ConfigEdit_LoadingConfigDiscriptor = true;
                // Clearing first means the rows added below line up with description indices 0 to
                // Length-1.
                dataGridViewMotorFanConfig.Rows.Clear();
                for (int i = 0; i < ControllerMotorFanUserConfig.ContentDescriptions.Length; i++)
                {
                    ConfigEdit_LoadingConfigDiscriptor = true;
                    int index = dataGridViewMotorFanConfig.Rows.Add();
                    MotorFanConfig_CopyConfigDescriptionToGridView(index, "");
                    // update is false, so the per-row layout skips its Refresh; the grid is
                    // updated once after the loop.
                    DataGridViewMotorFanConfig_CellDataTypeChangedUpdate(i, false);
                    // The flag stays set over the per-type update, so its blanked Value and
                    // Default_Value cells are not copied back over the loaded config; the row is
                    // written again to show them.
                    MotorFanConfig_CopyConfigDescriptionToGridView(index, "");
                }
                // Cleared once all rows are built, so later cell edits count as user edits again.
                ConfigEdit_LoadingConfigDiscriptor = false;
            }
            // The combo box items must be in the order of the ConfigType enum, because the enum's
            // numeric value is used directly as the selected index.
            comboBoxMotorFanConfigConfigType.SelectedIndex = (int)ControllerMotorFanUserConfig.ConfigType;
            dataGridViewMotorFanConfig.Update();
            // The version goes through SetNumericUpDownWithAutoLimit instead of a plain Value
            // assignment.
            SetNumericUpDownWithAutoLimit(numericUpDownMotorFanConfigConfigVersion, ControllerMotorFanUserConfig.ConfigVersion);
        }
        void MotorFanConfig_CopyConfigDescriptionToGridView(int index, string column = "")
        {
        
            // Mono raises CellValueChanged for every cell write, also of an equal value (.NET only
            // for a changed one), so these writes are kept from being copied back, as in a load;
            // else the handler's rewrite of the row would re-enter itself without end.
            bool loading = ConfigEdit_LoadingConfigDiscriptor;
            ConfigEdit_LoadingConfigDiscriptor = true;
            // An index past the description count, or a null description array, writes no cells.
            if (ControllerMotorFanUserConfig.ContentDescriptions != null && ControllerMotorFanUserConfig.ContentDescriptions.Length > index)
            {
                LANNERIO.MCV.Config_t.ContentDescription_t cd = ControllerMotorFanUserConfig.ContentDescriptions[index];
                // Adds rows until the grid has row index, so a write to a row that does not exist
                // yet creates it and any rows before it.
                while (dataGridViewMotorFanConfig.Rows.Count <= index)
                {
                    dataGridViewMotorFanConfig.Rows.Add();
                }
                // Each block runs only for an exact column match or for "", so this method has no
                // inverted selection; a single-column write leaves the other cells untouched.
                if (column == "ColumnName" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnName"].Value = cd.Name;
                }
                if (column == "ColumnOffset" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnOffset"].Value = cd.Offset;
                }
                if (column == "ColumnBit" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Value = cd.bit;
                }
                if (column == "ColumnDataType" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDataType"].Value = cd.DataType.ToString();
                }
                if (column == "ColumnResolution" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Value = cd.Resolution;
                }
                if (column == "ColumnValue" || column == "")
                {
                    // The Value cell shows the current data from GetData, not a field of the
                    // description, so it reflects what SetData last stored.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = ControllerMotorFanUserConfig.GetData(index);
                }
                if (column == "ColumnMin" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value = cd.Min;
                }
                if (column == "ColumnMax" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value = cd.Max;
                }
                if (column == "ColumnDefault_Value" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = cd.DefaultValue;
                }
                if (column == "ColumnUnit" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Value = cd.Unit;
                }
                if (column == "ColumnDescription" || column == "")
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDescription"].Value = cd.Description;
                }
                // The range check runs after every write, whatever the column, so even a Name-only
                // write recolours the Value cell: the usual text box background when in range,
                // yellow when out of range.
                object data = ControllerMotorFanUserConfig.GetData(index);
                if (ControllerMotorFanUserConfig.ContentDescriptions[index].CheckIfInRange(data) == true)
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Style.BackColor = LANNERIO.Forms.ApplicationLookAndFeel.TextBoxBackGround;
                }
                else
                {
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Style.BackColor = System.Drawing.Color.Yellow;
                }
            }
            // Restoring the saved value and not writing false keeps a surrounding bulk load marked
            // as loading; nested calls during MotorFanConfig_CopyConfigDescriptionToGridView()
            // leave the flag true.
            ConfigEdit_LoadingConfigDiscriptor = loading;
            // When the written row is the grid's placeholder row for new entries, the pending edit
            // is committed, the current cell is marked dirty, the edit is committed again, and the
            // dirty mark is cleared.
            if (dataGridViewMotorFanConfig.Rows[index].IsNewRow)
            {
                dataGridViewMotorFanConfig.EndEdit();
                dataGridViewMotorFanConfig.NotifyCurrentCellDirty(true);
                dataGridViewMotorFanConfig.EndEdit();
                dataGridViewMotorFanConfig.NotifyCurrentCellDirty(false);
            }
        }
        /// <summary>
        /// Puts cell in the place of the row's cell of column. Mono's cell collection inserts the
        /// cell there and pushes the old one on (.NET replaces it), so the old one is taken out.
        /// </summary>
        void DataGridViewMotorFanConfig_ReplaceCell(int index, string column, DataGridViewCell cell)
        {
            // cells is taken once, so after the assignment the count comparison below sees the
            // collection as it was changed.
            DataGridViewCellCollection cells = dataGridViewMotorFanConfig.Rows[index].Cells;
            cells[column] = cell;
            // An extra cell shows only where the assignment inserted instead of replacing. The
            // displaced old cell then sits right after the new one, at cell.ColumnIndex + 1.
            // Example: with N columns the row has N+1 cells after the insert, and removing that
            // one brings it back to N.
            if (cells.Count > dataGridViewMotorFanConfig.Columns.Count)
            {
                cells.RemoveAt(cell.ColumnIndex + 1);
            }
        }
        /// <summary>
        /// Parses grid text with the given type. Any exception, including a null cellValue, which
        /// makes ToString throw, returns that type's default instead. Example: text "abc" for a
        /// numeric type gives GetDefaultValue of that type.
        /// </summary>
        object DataGridViewMotorFanConfig_ConvertDataType(object cellValue, LANNERIO.MCV.Config_t.DataType dataType)
        {
            try
            {
                return LANNERIO.MCV.Config_t.Parse(cellValue.ToString(), dataType);
            }
            catch 
            {
                return LANNERIO.MCV.Config_t.GetDefaultValue(dataType);
            }
        }

        /// <summary>
        /// Applies the per-type layout of row index from its DataType cell. It stores the type in
        /// the description, sets which cells are read-only and how they look, fills fixed Min/Max
        /// values, and replaces the Value and Default_Value cells with fresh cells of the kind the
        /// type needs, emptying them. update false skips the final Refresh for bulk loads.
        /// </summary>
        void DataGridViewMotorFanConfig_CellDataTypeChangedUpdate(int index, bool update = true)
        {
            // reonly draws transparent text on grey, which hides the text of a locked cell;
            // editable draws black on white. Both set NullValue to null, so an empty cell shows
            // nothing.
            DataGridViewCellStyle reonly = new DataGridViewCellStyle() { ForeColor = Color.Transparent, BackColor = Color.Gray, NullValue = null };
            DataGridViewCellStyle editable = new DataGridViewCellStyle() { ForeColor = Color.Black, BackColor = Color.White, NullValue = null };
            LANNERIO.MCV.Config_t.DataType dt;
            // The DataType cell must hold a value, because ToString is called on it directly.
            if (Enum.TryParse(dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDataType"].Value.ToString(), out dt) == true)
            {
                ControllerMotorFanUserConfig.ContentDescriptions[index].DataType = dt;
            }
            else
            {
                // When the parse fails, Enum.TryParse leaves dt at the enum's zero value. The
                // layout switch below follows that zero value, while the description stores
                // unsigned.
                ControllerMotorFanUserConfig.ContentDescriptions[index].DataType = LANNERIO.MCV.Config_t.DataType.unsigned;
            }
            // Held true over all the cell rewrites below, so the blanking and refilling of cells
            // is marked as made by code and not by a user.
            ConfigEdit_DoNotHandleValueChange = true;
            switch (dt)
            {
                case LANNERIO.MCV.Config_t.DataType.Boolean:
                    #region Boolean
                    // Cells that stay editable for a type become writable only at the OJINTERN
                    // access level; every other level gets them read-only.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].ReadOnly = true;
                    // Writing null first means the following write always changes the cell, even
                    // when it already held true; the same is done for Min below.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value = null;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value = null;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value = false;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    // The old Value cell is blanked before it is swapped out; the replacement
                    // check box stores the strings "True" and "False", so its value reaches the
                    // config as text and goes through the type converter.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnValue", new DataGridViewCheckBoxCell() { FalseValue = false.ToString(), TrueValue = true.ToString(), Value = false.ToString(), Style = { Alignment = DataGridViewContentAlignment.MiddleCenter } });
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].ReadOnly = false;                    
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnDefault_Value", new DataGridViewCheckBoxCell() { FalseValue = false.ToString(), TrueValue = true.ToString(), Value = false.ToString(), Style = { Alignment = DataGridViewContentAlignment.MiddleCenter } });
                    
                    // After the swap, Default_Value is set to the boolean false, replacing the
                    // "False" string the new check box cell started with.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = false;
                    #endregion
                    break;
                // The storage types the value check names take the numeric layout; a nibble,
                // which starts at Bit as a memory bit does, takes the memory bit's.
                case LANNERIO.MCV.Config_t.DataType.Byte:
                case LANNERIO.MCV.Config_t.DataType.SByte:
                case LANNERIO.MCV.Config_t.DataType.UInt24:
                case LANNERIO.MCV.Config_t.DataType.UInt32:
                case LANNERIO.MCV.Config_t.DataType.Int32:
                case LANNERIO.MCV.Config_t.DataType.Frac16:
                case LANNERIO.MCV.Config_t.DataType.SFrac16:
                case LANNERIO.MCV.Config_t.DataType.Enum:
                case LANNERIO.MCV.Config_t.DataType.unsigned:                   
                case LANNERIO.MCV.Config_t.DataType.Fix16_4:
                case LANNERIO.MCV.Config_t.DataType.mY_plus_C:
                case LANNERIO.MCV.Config_t.DataType.Percentage_0_100:
                case LANNERIO.MCV.Config_t.DataType.signed:
                case LANNERIO.MCV.Config_t.DataType.Stepping:
                case LANNERIO.MCV.Config_t.DataType.Stepping_1:
                case LANNERIO.MCV.Config_t.DataType.Stepping_10:
                case LANNERIO.MCV.Config_t.DataType.Temperature:
                    #region Default
                    // The numeric layout locks Bit, because these types are not placed at a single
                    // bit. Min, Max, Resolution and Unit can be edited at the OJINTERN level.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    // Each text-type layout blanks the old cell, swaps in a new text box cell and
                    // sets it to "". The real values are written afterwards by
                    // MotorFanConfig_CopyConfigDescriptionToGridView, as the bulk load does with
                    // its second write.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnValue", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = "";
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].ReadOnly = false;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnDefault_Value", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = "";
                    #endregion
                    break;
                case LANNERIO.MCV.Config_t.DataType.BitMaskColorLed:
                    #region BitMaskColorLed
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].ReadOnly = true;
                    // For this type, Min and Max are locked and filled from the limits of
                    // ControllerConfigVariant, not entered by hand.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value = ControllerConfigVariant.MaxValue;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value = ControllerConfigVariant.MinValue;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnValue", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = "";
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnDefault_Value", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = "";
                    #endregion                    
                    break;
                case LANNERIO.MCV.Config_t.DataType.MotorFanConfig:
                    #region MotorFanConfig
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].ReadOnly = true;
                    // Same layout as the colour LED type, with the limits taken from
                    // MotorFanConfigVariant.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value = MotorFanConfigVariant.MaxValue;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value = MotorFanConfigVariant.MinValue;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnValue", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = "";
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnDefault_Value", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = "";
                    #endregion
                    break;
                case LANNERIO.MCV.Config_t.DataType.UserConfig:
                    #region UserConfig
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].ReadOnly = true;
                    // Same layout again, with the limits taken from UserConfigVariant.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Value = UserConfigVariant.MaxValue;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Value = UserConfigVariant.MinValue;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnValue", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = "";
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnDefault_Value", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = "";
                    #endregion
                    break;
                case LANNERIO.MCV.Config_t.DataType.Nibble:
                case LANNERIO.MCV.Config_t.DataType.memory_Bit:
                    #region memory_Bit
                    // Bit-placed types keep Bit editable, as the Boolean layout does, and also
                    // allow Min, Max and Resolution at the OJINTERN level.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Style = editable;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].ReadOnly = !(AccessLevel == AccessLevel_t.OJINTERN);
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnValue", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = "";
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].ReadOnly = false;                    
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnDefault_Value", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = "";
                    #endregion
                    break;
                case LANNERIO.MCV.Config_t.DataType.DoNotProcess:                
                    #region DoNotProcess
                    // DoNotProcess locks every cell of the row, Value and Default_Value included,
                    // and greys them with hidden text.
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnBit"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMax"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnMin"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnResolution"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnUnit"].ReadOnly = true;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnValue", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Style = reonly;                    
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].Value = "";
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnValue"].ReadOnly = true;                    
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = null;
                    DataGridViewMotorFanConfig_ReplaceCell(index, "ColumnDefault_Value", new DataGridViewTextBoxCell());
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Style = reonly;
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].Value = "";
                    dataGridViewMotorFanConfig.Rows[index].Cells["ColumnDefault_Value"].ReadOnly = true;
                    #endregion
                    break;
                default:
                    // Any DataType member not listed above throws here, before the flag reset
                    // below, so ConfigEdit_DoNotHandleValueChange stays true after the exception.
                    throw new ArgumentException();
            }
            // Reset to false, not to its earlier value, once all cells of the row have been
            // rewritten.
            ConfigEdit_DoNotHandleValueChange = false;
            
            if (update)
            {
                // Refresh repaints the grid at once; the bulk loader passes false and relies on
                // its single Update after the loop.
                dataGridViewMotorFanConfig.Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Removes the config generator tab unless the access level is one of three: OJINTERN,
        /// Engineer_Plus or Engineer. The tab is not added back here, so a later rise in access
        /// level does not restore it.
        /// </summary>
        void ConfigGeneratorApplyAccessLevel()
        {
            if (AccessLevel != AccessLevel_t.OJINTERN && AccessLevel != AccessLevel_t.Engineer_Plus && AccessLevel != AccessLevel_t.Engineer)
            {
                tabControlMain.TabPages.Remove(tabPageConfigGenerator);
            }
        }

        /// <summary>
        /// True only when the selected motor type item is 2. The items must be boxed UInt16 values:
        /// the cast unboxes the selected object, so another boxed type, or no selection, throws
        /// instead of returning false.
        /// </summary>
        bool ConfigGeneratorUsingAC
        {
            get
            {               
                if ((UInt16)comboBoxConfigGeneratorMotorType.SelectedItem == 2)
                {
                    return true;
                }
                else
                {
                    return false;
                }                
            }
        }
    }
}
