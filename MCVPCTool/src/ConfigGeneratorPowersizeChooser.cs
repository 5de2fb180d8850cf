using System.Collections.Generic;
using System.Windows.Forms;

namespace MCV_PC_Tool
{
	/// <summary>
	/// Dialog that lists the default motor and fan config pairs of the config generator
	/// (ConfigGeneratorDefaultPath) by power size, for the user to choose one.
	/// </summary>
	public class ConfigGeneratorPowersizeChooser : Form
	{
		/// <summary>
		/// One default pair: the power size shown and the motor and fan config files.
		/// </summary>
		public struct PowerSizeStruct
		{
			public string Name;
			public string MotorConfigFilename;
			public string FanConfigFilename;
		}

		private readonly List<PowerSizeStruct> powerSizes;
		private readonly ListBox listBoxPowerSize = new ListBox();

		public ConfigGeneratorPowersizeChooser(List<PowerSizeStruct> powerSizes)
		{
			this.powerSizes = powerSizes;
			Text = "Choose power size";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			Button buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			listBoxPowerSize.Dock = DockStyle.Fill;
			foreach (PowerSizeStruct powerSize in powerSizes)
			{
				listBoxPowerSize.Items.Add(powerSize.Name);
			}
			if (powerSizes.Count > 0)
			{
				listBoxPowerSize.SelectedIndex = 0;
			}
			Controls.Add(listBoxPowerSize);
			Controls.Add(buttonOk);
			Controls.Add(buttonCancel);
			AcceptButton = buttonOk;
			CancelButton = buttonCancel;
		}

		/// <summary>
		/// The pair chosen when the dialog closes with OK.
		/// </summary>
		public PowerSizeStruct SelectedPowerSize
		{
			get { return powerSizes[listBoxPowerSize.SelectedIndex]; }
		}
	}
}
