using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MCV_PC_Tool;
using Xunit;

namespace MCV.Tests
{
	public class MainFormTests : DriveTests
	{
		public MainFormTests(DriveFixture drive) : base(drive)
		{
		}

		/// <summary>
		/// The main window comes up with the tool's settings and shows all ten tabs: an error box
		/// while it starts (a descriptor or default folder not found) would keep it from coming up.
		/// </summary>
		[Fact]
		public void MainFormStartsWithEveryTab()
		{
			using (FormHarness window = new FormHarness(this.drive))
			{
				string[] names = window.Ui(() => typeof(MainForm).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
					.Where(f => f.FieldType == typeof(TabPage) && window.Field<TabControl>("tabControlMain").TabPages.Contains((TabPage)f.GetValue(window.Form)))
					.Select(f => f.Name).OrderBy(n => n).ToArray());
				Assert.Equal(new[] { "tabPageAbout", "tabPageConfigGenerator", "tabPageConfigure", "tabPageFirmware_Config", "tabPageInfo", "tabPageLog",
					"tabPageMotor_Fan_ControllerConfig", "tabPageOperate", "tabPageProduction", "tabPageSetup" }, names);
			}
		}
	}
}
