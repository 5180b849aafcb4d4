/*
 * Runs one-time display setup requested through values under the machine's SetupTasks key. During
 * Initialize, when RequestCount is above the SetupTasksProcessedCount kept in the shared settings,
 * it attaches primary and secondary displays and selects a merge desktop mode as the stored values
 * ask. It then records the count so that the work is not repeated. Start and Stop do nothing.
 */
namespace Matrox.PowerDesk.Tasks
{
	using System.Drawing;
	using Microsoft.Win32;
	using Matrox.PowerDesk;
	using Matrox.PowerDesk.Devices;
	using Matrox.PowerDesk.Settings;

	internal class SetupTasks : System.MarshalByRefObject, IStartable
	{
		bool IStartable.Initialize()
		{
			RegistryKey		setupTasksKey = null;

			try
			{
				setupTasksKey = Registry.LocalMachine.OpenSubKey(MatroxKeys.SetupTasks);

				if (setupTasksKey != null)
				{
					object		requestCount = setupTasksKey.GetValue("RequestCount");

					if (requestCount != null)
					{
						object		processedCount = UserSharedSettings.GetSettingsEditor().GetSetting("SetupTasksProcessedCount");
			
						// The stored values are unboxed directly as ints. An exception before the
						// count is saved is logged and leaves the count unchanged, so the tasks
						// run again on the next Initialize, which still returns true.
						if ((processedCount == null) || ((int) requestCount > (int) processedCount))
						{
							object	taskValue = null;

							taskValue = setupTasksKey.GetValue(AttachPrimaryDisplaysName);
							if (taskValue != null)
							{
								AttachPrimaryDisplays((int) taskValue);
							}
							taskValue = setupTasksKey.GetValue(AttachSecondaryDisplaysName);
							if (taskValue != null)
							{
								AttachSecondaryDisplays((int) taskValue);
							}
							taskValue = setupTasksKey.GetValue(EnableMergeName);
							if (taskValue != null)
							{
								EnableMerge((int) taskValue);
							}
							UserSharedSettings.GetSettingsEditor().SetSetting("SetupTasksProcessedCount", requestCount);
						}
					}
				}
			}
			catch (System.Exception e)
			{
				DiagnosticLog.LogException(e);
			}
			finally
			{
				if (setupTasksKey != null)
				{
					setupTasksKey.Close();
				}
			}
			return true;
		}

		bool IStartable.Start()
		{
			return true;
		}

		void IStartable.Stop()
		{
		}

		/// <summary>
		/// The value's HiWord becomes the width and its LoWord the height, and zero does nothing.
		/// Only the first display of each Parhelia-family Matrox adapter is attached, after the
		/// mode is moved to the nearest one that display supports.
		/// </summary>
		private void AttachPrimaryDisplays(int value)
		{
			if (value != 0)
			{
				Size		modeSize = new Size(Conversions.HiWord(value), Conversions.LoWord(value));
				ModeChange	modeChange = new ModeChange(modeSize, 32);

				foreach (IMatroxAdapter adapter in MatroxAdapter.All)
				{
					IDisplay[] displays = adapter.Displays;

					if ((adapter.AdapterFamily == AdapterFamily.Parhelia) && (displays.Length > 0))
					{
						// The same ModeChange is passed by ref for every adapter, so each adapter
						// starts from the mode the previous one adjusted it to.
						ModeChange.FindNearestValidModeChange(displays[0], ref modeChange);
						displays[0].AttachToDesktop(modeChange);
					}
				}
			}
		}

		/// <summary>
		/// Attaches every display after the first on each PowerDesk-compatible adapter, using the
		/// same packed size as AttachPrimaryDisplays.
		/// </summary>
		private void AttachSecondaryDisplays(int value)
		{
			if (value != 0)
			{
				Size		modeSize = new Size(Conversions.HiWord(value), Conversions.LoWord(value));

				foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All)
				{
					IDisplay[] displays = adapter.Displays;

					if (displays.Length > 1)
					{
						for (int index = 1; index < displays.Length; ++index)
						{
							// Built fresh for each display because FindNearestValidModeChange
							// rewrites it for the display it checks.
							ModeChange	modeChange = new ModeChange(modeSize, 32);

							ModeChange.FindNearestValidModeChange(displays[index], ref modeChange);
							displays[index].AttachToDesktop(modeChange);
						}
					}
				}
			}
		}

		/// <summary>
		/// Value 1 asks for Merge2, 2 for Merge3 and 3 for Merge2FeatureOnThird, and any other
		/// value does nothing. The mode is set only on adapters whose DisplaySetup is adjustable
		/// and that list the mode as supported, yet Apply runs for every adapter either way.
		/// </summary>
		private void EnableMerge(int value)
		{
			switch (value)
			{
				case 1:
					foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All)
					{
						IPowerDeskCompatibleAdapterSettings	settings = PowerDeskCompatibleAdapterSettings.FromAdapter(adapter);

						foreach (PowerDeskCompatibleAdapterSettingsId id in settings.Adjustable)
						{
							if (id == PowerDeskCompatibleAdapterSettingsId.DisplaySetup)
							{
								foreach (DesktopMode mode in settings.SupportedDesktopModes)
								{
									if (mode == DesktopMode.Merge2)
									{
										settings.DesktopMode = DesktopMode.Merge2;
									}
								}
							}
						}
						Applier.Apply(settings);
					}
					break;
				case 2:
					foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All)
					{
						IPowerDeskCompatibleAdapterSettings	settings = PowerDeskCompatibleAdapterSettings.FromAdapter(adapter);

						foreach (PowerDeskCompatibleAdapterSettingsId id in settings.Adjustable)
						{
							if (id == PowerDeskCompatibleAdapterSettingsId.DisplaySetup)
							{
								foreach (DesktopMode mode in settings.SupportedDesktopModes)
								{
									if (mode == DesktopMode.Merge3)
									{
										settings.DesktopMode = DesktopMode.Merge3;
									}
								}
							}
						}
						Applier.Apply(settings);
					}
					break;
				case 3:
					foreach (IPowerDeskCompatibleAdapter adapter in PowerDeskCompatibleAdapter.All)
					{
						IPowerDeskCompatibleAdapterSettings	settings = PowerDeskCompatibleAdapterSettings.FromAdapter(adapter);

						foreach (PowerDeskCompatibleAdapterSettingsId id in settings.Adjustable)
						{
							if (id == PowerDeskCompatibleAdapterSettingsId.DisplaySetup)
							{
								foreach (DesktopMode mode in settings.SupportedDesktopModes)
								{
									if (mode == DesktopMode.Merge2FeatureOnThird)
									{
										settings.DesktopMode = DesktopMode.Merge2FeatureOnThird;
									}
								}
							}
						}
						Applier.Apply(settings);
					}
					break;
			}
		}

		private const string	AttachPrimaryDisplaysName = "AttachPrimaryDisplays";
		private const string	AttachSecondaryDisplaysName = "AttachSecondaryDisplays";
		private const string	EnableMergeName = "EnableMerge";
	}
}
