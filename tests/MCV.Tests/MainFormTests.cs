using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MCV_PC_Tool;
using Xunit;

namespace MCV.Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// The tool's main form comes up with its shipped MCVPCTool.exe.config (read in an
		/// application domain of its own) and shows all ten tabs: an error box while it starts
		/// (a descriptor or default folder not found) would keep it from coming up.
		/// </summary>
		[Fact]
		public void MainFormStartsWithEveryTab()
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "MCVPCTool.exe.config") };
			AppDomain domain = AppDomain.CreateDomain("MCVPCTool", null, setup);
			try
			{
				MainFormStarter starter = (MainFormStarter)domain.CreateInstanceAndUnwrap(typeof(MainFormStarter).Assembly.FullName, typeof(MainFormStarter).FullName);
				string[] names = starter.TabPageNames();
				Assert.NotNull(names);
				Assert.Equal(new[] { "tabPageAbout", "tabPageConfigGenerator", "tabPageConfigure", "tabPageFirmware_Config", "tabPageInfo", "tabPageLog",
					"tabPageMotor_Fan_ControllerConfig", "tabPageOperate", "tabPageProduction", "tabPageSetup" }, names);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}

	/// <summary>
	/// Makes the main form as Program does: from the exe's folder, on an STA thread.
	/// </summary>
	public class MainFormStarter : MarshalByRefObject
	{
		public string[] TabPageNames()
		{
			string[] names = null;
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try
				{
					Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
					// The test project has no reference to System.Windows.Forms, so the form is
					// reached through reflection.
					object form = Activator.CreateInstance(typeof(MainForm));
					FieldInfo[] fields = typeof(MainForm).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
					object tabControl = fields.Single(f => f.Name == "tabControlMain").GetValue(form);
					IList tabPages = (IList)tabControl.GetType().GetProperty("TabPages").GetValue(tabControl);
					names = fields.Where(f => f.FieldType.Name == "TabPage" && tabPages.Contains(f.GetValue(form))).Select(f => f.Name).OrderBy(n => n).ToArray();
					((IDisposable)form).Dispose();
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// A message box while the form starts keeps the thread waiting; names stay null then.
			thread.Join(TimeSpan.FromSeconds(60));
			if (error != null)
			{
				throw new Exception(error.ToString());
			}
			return names;
		}
	}
}
