/*
 * Tests of the library's infrastructure, run inside the program that the "Host" collection's
 * fixture has started, so singletons, plug-ins and services are those of the live host. Covered
 * are singleton sharing, plug-in discovery, data directories, STA dispatch, EDID parsing from
 * synthetic bytes, registry and file settings, logging, resource lookup and small helper
 * algorithms. Edid builds a checksum-valid block that the EDID tests then alter. Tests that write
 * registry values or temporary files remove them before returning, so later tests and runs start
 * from the same state.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

using Matrox.PowerDesk.Plugins;
using Matrox.PowerDesk.Settings;
using Matrox.PowerDesk.Tools;
using Matrox.ResourceManagement;

namespace Matrox.PowerDesk.Tests
{
	public class SharedObject : MarshalByRefObject
	{
		/// <summary>
		/// Set by the field initializer on whichever thread runs the constructor, so the test can
		/// check where the singleton was built.
		/// </summary>
		public int CreatorThread = Thread.CurrentThread.ManagedThreadId;
	}

	[Collection("Host")]
	public class InfrastructureTests
	{
		/// <summary>
		/// Counts creator calls across all tests; it is never reset, so the test compares against a
		/// snapshot taken before its own calls.
		/// </summary>
		private static int sCreations;

		/// <summary>
		/// The creator handed to Singleton.GetInstance; it ignores its arguments and counts each
		/// call with Interlocked, since it may run on the host thread.
		/// </summary>
		public static MarshalByRefObject CreateShared(object[] args)
		{
			Interlocked.Increment(ref sCreations);
			return new SharedObject();
		}

		[Fact]
		public void SingletonSharesOneInstancePerIdCreatedOnTheSingletonThread()
		{
			// A fresh Guid per run keeps the id from matching an instance that an earlier test
			// already registered in this host.
			string id = "Tests.Shared." + Guid.NewGuid();
			int before = sCreations;

			SharedObject first = (SharedObject)Singleton.GetInstance(id, new SingletonCreator(CreateShared), new object[1]);
			SharedObject again = (SharedObject)Singleton.GetInstance(id, new SingletonCreator(CreateShared), new object[1]);
			SharedObject other = (SharedObject)Singleton.GetInstance(id + ".other", new SingletonCreator(CreateShared), new object[1]);

			Assert.Same(first, again);
			Assert.NotSame(first, other);
			// Expect two creations: one for the first call, none for the repeated id, one for the
			// ".other" id.
			Assert.Equal(before + 2, sCreations);
			// The instance must have been constructed on the host's thread, not on the test thread
			// that asked for it.
			Assert.Equal(HostFixture.HostThreadId, first.CreatorThread);
			// Without a creator an unknown id gives nothing.
			Assert.Null(Singleton.GetInstance(id + ".absent", null, null));
		}

		[Fact]
		public void PluginsAreFoundBesideTheExecutableAndCreatedOncePerType()
		{
			Assembly[] plugins = PowerDeskPlugins.Plugins;

			Assert.Contains(typeof(HardwareNotifications).Assembly, plugins);
			// This test assembly asks for PowerDesk 9.0: the running 8.0 leaves it out.
			Assert.DoesNotContain(typeof(InfrastructureTests).Assembly, plugins);

			Type[] services = PluginFinder.GetTypesByInterface(plugins, typeof(IStartable));
			// The count of IStartable types over all found plug-ins; adding or removing a service
			// changes this number.
			Assert.Equal(6, services.Length);
			Assert.Contains(typeof(Tasks.SetupTasks), services);

			// The host created its services through PluginInstances: asking again gives them back.
			object notifications = PluginInstances.GetPlugin(typeof(HardwareNotifications));
			// GetPlugins returns instances in the order of the types given, so the position of
			// HardwareNotifications in services picks out its instance.
			Assert.Same(notifications, PluginInstances.GetPlugins(services)[Array.IndexOf(services, typeof(HardwareNotifications))]);
			Assert.Same(notifications, PluginInstances.GetPlugin(typeof(HardwareNotifications)));
		}

		[Fact]
		public void DataDirectoriesAreCreatedUnderMatroxPowerDesk()
		{
			DirectoryInfo user = UserDirectories.CurrentPowerDesk;
			DirectoryInfo shared = UserSharedDirectories.CurrentPowerDesk;

			Assert.True(user.Exists);
			Assert.True(shared.Exists);
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Matrox/PowerDesk/8.0x"), user.FullName);
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Matrox/PowerDesk/8.0x"), shared.FullName);
		}

		[Fact]
		public void StaInvokeRunsTheCallbackOnAnStaThreadAndWaitsForIt()
		{
			ApartmentState state = ApartmentState.Unknown;
			int thread = 0;

			// The sleep means a call that returned before the callback finished would leave state
			// at Unknown and fail the first assertion.
			STA.Invoke(delegate() { Thread.Sleep(50); state = Thread.CurrentThread.GetApartmentState(); thread = Thread.CurrentThread.ManagedThreadId; });

			Assert.Equal(ApartmentState.STA, state);
			// The callback must have run on another thread, not on the test thread.
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, thread);
		}

		/// <summary>
		/// A version 1.3 EDID: maker "AOC", product 0x1234, week 10 of 2004, GTF, a name and a
		/// serial descriptor; the checksum byte is set last.
		/// </summary>
		internal static byte[] Edid(bool withDescriptors)
		{
			// A 128-byte block; bytes not set below stay zero.
			byte[] edid = new byte[128];
			byte[] header = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };
			header.CopyTo(edid, 0);
			edid[8] = 0x05; edid[9] = 0xE3;
			edid[10] = 0x34; edid[11] = 0x12;
			edid[12] = 0x39; edid[13] = 0x30;
			edid[16] = 10; edid[17] = 14;
			edid[18] = 1; edid[19] = 3;
			edid[24] = 0x01;
			if (withDescriptors)
			{
				Descriptor(edid, 0x48, 0xFC, "Model 17X");
				Descriptor(edid, 0x5A, 0xFF, "AB1234567");
			}
			// The sum wraps in a byte; byte 127 makes the total of all 128 bytes 0 mod 256.
			// Example: a sum of 0x30 gives 0xD0, and a sum of 0 gives (byte)256, which is 0.
			byte sum = 0;
			for (int i = 0; i < 127; i++)
			{
				sum += edid[i];
			}
			edid[127] = (byte)(256 - sum);
			return edid;
		}

		/// <summary>
		/// Writes the tag at offset + 3 and the text into the 13 bytes from offset + 5.
		/// </summary>
		private static void Descriptor(byte[] edid, int offset, byte tag, string text)
		{
			edid[offset + 3] = tag;
			for (int i = 0; i < 13; i++)
			{
				// Text first, then one 0x0A, then 0x20 padding. For "Model 17X" (9 characters):
				// bytes 0 to 8 hold the text, byte 9 is 0x0A, bytes 10 to 12 are 0x20. Longer text
				// is cut at 13.
				edid[offset + 5 + i] = i < text.Length ? (byte)text[i] : (i == text.Length ? (byte)0x0A : (byte)0x20);
			}
		}

		[Fact]
		public void EdidParserReadsTheMonitorIdentity()
		{
			EDIDParser parser = new EDIDParser(Edid(true));

			Assert.True(parser.DataValid);
			Assert.Equal("AOC", parser.IDManufacturerName);
			Assert.Equal("AOC International (U.S.A.), Ltd.", parser.Manufacturer);
			Assert.Equal("Model 17X", parser.Model);
			Assert.Equal("AB1234567", parser.SerialNumber);
			Assert.Equal(10, parser.ManufactureWeek);
			// The year byte 14 counts from 1990 under the EDID standard, giving 2004.
			Assert.Equal(2004, parser.ManufactureYear);
			Assert.True(parser.GTFCompliant);

			// The library's other EDID reader: bit 7 of byte 20 marks a digital input.
			Assert.False(new EdidParser(Edid(true)).IsDigital);
			byte[] digital = Edid(true);
			digital[20] = 0x80;
			// Byte 20 was zero; raising it by 0x80 and lowering byte 127 by 0x80 leaves the total
			// unchanged, so the checksum still holds.
			digital[127] -= 0x80;
			Assert.True(new EdidParser(digital).IsDigital);
		}

		[Fact]
		public void EdidParserFallsBackAndRejects()
		{
			// Without descriptors: the model is maker + product code, the serial the number field.
			EDIDParser plain = new EDIDParser(Edid(false));
			// The product code comes from bytes 10 and 11, low byte first: 0x34, 0x12 give 0x1234.
			Assert.Equal("AOC1234", plain.Model);
			// Bytes 12 and 13, 0x39 and 0x30, read low byte first give 0x3039, which is 12345.
			Assert.Equal("12345", plain.SerialNumber);

			// A timing block whose third and fourth bytes are 00 FF (a 1280-wide mode) is no
			// serial descriptor; the bytes added sum to 0x100, so the checksum holds.
			byte[] timingFirst = Edid(true);
			// 0x36 is the descriptor slot before the two that Edid fills, so this block is read
			// first; its tag position 0x39 holds 0xFF, the same tag as the serial descriptor.
			timingFirst[0x36] = 0x01;
			timingFirst[0x39] = 0xFF;
			Assert.Equal("AB1234567", new EDIDParser(timingFirst).SerialNumber);

			byte[] corrupt = Edid(true);
			// Flipping every bit of the zero byte 20 adds 0xFF to the sum, which is not a multiple
			// of 256, so the checksum fails.
			corrupt[20] ^= 0xFF;
			Assert.False(new EDIDParser(corrupt).DataValid);

			// A 256-byte array is expected to be refused outright rather than parsed.
			Assert.Throws<ArgumentException>(delegate() { new EDIDParser(new byte[256]); });
		}

		[Fact]
		public void UserSettingsKeepValuesPerInstanceOverTheMachineDefaults()
		{
			ISettingsEditor editor = UserSettings.GetSettingsEditor();
			// Machine-wide defaults, read when the user has no value of their own.
			RegistryKey defaults = Registry.LocalMachine.CreateSubKey(@"Software\Matrox\PowerDesk\Version8\DefaultSettings");
			defaults.SetValue("Tests.Default", "machine");
			defaults.Close();

			Assert.Equal("machine", editor.GetSetting("Tests.Default"));
			editor.SetSetting("Tests.Default", "user");
			Assert.Equal("user", editor.GetSetting("Tests.Default"));

			// A setting whose name starts with this one's keeps its own instances.
			editor.SetSettingEx("Tests.PerOutputs", "output 0", 1);
			editor.SetSettingEx("Tests.PerOutput", "output 0", 4);
			editor.SetSettingEx("Tests.PerOutput", "output 1", 2);
			// Overwrites the instance set to 4 two lines above; the read must return 8.
			editor.SetSettingEx("Tests.PerOutput", "output 0", 8);
			Assert.Equal(8, editor.GetSettingEx("Tests.PerOutput", "output 0"));
			Assert.Equal(2, editor.GetSettingEx("Tests.PerOutput", "output 1"));
			// With no stored "output 2" instance, the third argument comes back.
			Assert.Equal(-1, editor.GetSettingEx("Tests.PerOutput", "output 2", -1));
			Assert.Equal(1, editor.GetSettingEx("Tests.PerOutputs", "output 0"));

			editor.DeleteSetting("Tests.PerOutput");
			Assert.Null(editor.GetSettingEx("Tests.PerOutput", "output 0"));
			// Cleanup; the machine default written above is left in place.
			editor.DeleteSetting("Tests.PerOutputs");
		}

		[Fact]
		public void SetupFlushRequestWipesTheSettingsOnce()
		{
			ISettingsEditor editor = UserSettings.GetSettingsEditor();
			ISettingsEditor shared = UserSharedSettings.GetSettingsEditor();
			RegistryKey version = Registry.LocalMachine.CreateSubKey(@"Software\Matrox\PowerDesk\Version8");
			// One above the higher of both processed counts, so the request is newer than anything
			// either store has handled. Example: counts 3 and 5 give 6.
			int request = 1 + Math.Max((int)editor.GetSetting("FlushProcessedCount", 0), (int)shared.GetSetting("FlushProcessedCount", 0));

			editor.SetSetting("Tests.Flushed", 1);
			shared.SetSetting("Tests.Flushed", 1);
			version.SetValue("FlushRequestCount", request);
			UserSettings.ProcessSetupFlushRequest();
			UserSharedSettings.ProcessSetupFlushRequest();
			Assert.Null(editor.GetSetting("Tests.Flushed"));
			Assert.Null(shared.GetSetting("Tests.Flushed"));
			Assert.Equal(request, shared.GetSetting("FlushProcessedCount"));

			// The same request again: processed already, nothing is wiped.
			editor.SetSetting("Tests.Flushed", 2);
			shared.SetSetting("Tests.Flushed", 2);
			UserSettings.ProcessSetupFlushRequest();
			UserSharedSettings.ProcessSetupFlushRequest();
			Assert.Equal(2, editor.GetSetting("Tests.Flushed"));
			Assert.Equal(2, shared.GetSetting("Tests.Flushed"));
			// Removes the request so no later run wipes settings because of this test.
			version.DeleteValue("FlushRequestCount");
			version.Close();
		}

		[Fact]
		public void FileSettingsArePersistedInTheirFile()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat");
			FileSettingsEditor editor = new FileSettingsEditor(file);

			editor.SetSetting("Shared.A", new Point(3, 4));
			editor.SetSetting("Shared.B", "b");
			editor.SetSetting("Other", 1);
			// A separate reader opened on the path proves the editor wrote the value to the file,
			// not only to memory.
			Assert.Equal(new Point(3, 4), new FileSettingsReader(file).GetSetting("Shared.A"));

			// The prefix "Shared." removes Shared.A and Shared.B but not "Other".
			editor.DeleteSettings("Shared.");
			FileSettingsReader reader = new FileSettingsReader(file);
			Assert.Null(reader.GetSetting("Shared.B"));
			Assert.Equal(1, reader.GetSetting("Other"));
			Assert.Equal("none", reader.GetSetting("Shared.A", "none"));

			// A damaged file reads as empty, and so does one that holds a type of no setting.
			File.WriteAllText(file, "not a settings file");
			Assert.Null(new FileSettingsReader(file).GetSetting("Other"));
			// A valid serialized table holding a value of a type that is not a setting type.
			Hashtable foreign = new Hashtable();
			foreign["Other"] = 1;
			foreign["Foreign"] = new Version(1, 2);
			using (FileStream stream = File.Create(file))
				new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, foreign);
			Assert.Null(new FileSettingsEditor(file).GetSetting("Foreign"));
			// The whole file reads as empty, not just the foreign key: the plain "Other" value is
			// gone as well.
			Assert.Null(new FileSettingsReader(file).GetSetting("Other"));
			File.Delete(file);
		}

		private class Listener : TraceListener
		{
			/// <summary>
			/// Collects everything written through Trace while the listener is registered.
			/// </summary>
			public string Text = "";
			public override void Write(string message) { Text += message; }
			public override void WriteLine(string message) { Text += message + "\n"; }
		}

		[Fact]
		public void LogWritesStampedEntriesAndTheStackWhenVerbose()
		{
			Listener listener = new Listener();
			Trace.Listeners.Add(listener);
			// Log.Verbose is read from this key, so setting it between the two LogException calls
			// switches only the second one.
			RegistryKey settings = Registry.CurrentUser.CreateSubKey(@"Software\Matrox\PowerDesk\Version8\CurrentSettings");
			try
			{
				Log.WriteLine("first entry");
				DiagnosticLog.LogException(new InvalidOperationException("quiet"));
				settings.SetValue("Log.Verbose", 1);
				DiagnosticLog.LogException(new InvalidOperationException("verbose"));
			}
			finally
			{
				// Passing false means a missing value does not throw, so cleanup still runs if the
				// try failed early.
				settings.DeleteValue("Log.Verbose", false);
				settings.Close();
				Trace.Listeners.Remove(listener);
			}

			Assert.Matches(@"\[[^\]]+\] first entry", listener.Text);
			// The text from "quiet" up to "verbose", which is the first entry's output alone.
			string quiet = listener.Text.Substring(listener.Text.IndexOf("quiet"), listener.Text.IndexOf("verbose") - listener.Text.IndexOf("quiet"));
			string verbose = listener.Text.Substring(listener.Text.IndexOf("verbose"));
			// The test method's name appears only in a stack trace, so it must be absent from the
			// quiet entry and present in the verbose one.
			Assert.DoesNotContain("LogWritesStampedEntriesAndTheStackWhenVerbose", quiet);
			Assert.Contains("LogWritesStampedEntriesAndTheStackWhenVerbose", verbose);
		}

		[Fact]
		public void ResourceReaderFindsByExactNameOrSuffixOnly()
		{
			Assembly library = typeof(Singleton).Assembly;

			Assert.NotNull(SolvitraResourceReader.Read(library, "MATROX.PowerDesk.Strings.resources"));
			// A name matching the end of the resource's name after a dot finds it, despite the
			// different case.
			Assert.NotNull(SolvitraResourceReader.Read(library, "strings.resources"));
			// "rings.resources" also ends the name, but not after a dot, so it must throw.
			Assert.Throws<ApplicationException>(delegate() { SolvitraResourceReader.Read(library, "rings.resources"); });
			Assert.Throws<ApplicationException>(delegate() { SolvitraResourceReader.Read(library, "Images.bmp"); });
		}

		[Fact]
		public void SmallHelpersSortMeasureAndConvert()
		{
			ArrayList sorted = ListAlgos.Sort(new ArrayList(new int[] { 3, 1, 2, 1 }));
			Assert.Equal(new object[] { 1, 1, 2, 3 }, sorted.ToArray());
			// Drops adjacent repeats, so the input must already be sorted.
			Assert.Equal(new object[] { 1, 2, 3 }, ListAlgos.UniqueFromSorted(sorted).ToArray());
			// Keeps the first occurrence of each value in input order: 3, 1, 3, 2, 1 gives 3, 1,
			// 2.
			Assert.Equal(new object[] { 3, 1, 2 }, ListAlgos.Unique(new object[] { 3, 1, 3, 2, 1 }).ToArray());
			Assert.True(ArrayAlgos.Equals(new object[] { 1, "a" }, new object[] { 1, "a" }));
			Assert.False(ArrayAlgos.Equals(new object[] { 1, "a" }, new object[] { 1, "b" }));

			// A squared distance: the point is 3 past the right edge (x = 10) and 4 below the
			// bottom, and 3² + 4² = 25. Inside the rectangle gives 0.
			Assert.Equal(25, DistanceAlgos.RectToPointDistance(new Rectangle(0, 0, 10, 10), new Point(13, 14)));
			Assert.Equal(0, DistanceAlgos.RectToPointDistance(new Rectangle(0, 0, 10, 10), new Point(5, 5)));
			// The gap from x = 10 to x = 13 is 3, squared 9; touching rectangles give 0.
			Assert.Equal(9, DistanceAlgos.RectToRectDistance(new Rectangle(0, 0, 10, 10), new Rectangle(13, 0, 10, 10)));
			Assert.Equal(0, DistanceAlgos.RectToRectDistance(new Rectangle(0, 0, 10, 10), new Rectangle(10, 0, 10, 10)));

			Assert.Equal(0x1234, Conversions.HiWord(0x12345678));
			// Only the low 16 bits, 0x8000, are kept, read as a signed short: -32768.
			Assert.Equal(-32768, Conversions.LoWord(0x00018000));
			// Low byte first: 2 + 1 × 256 = 258. Fewer than four bytes must throw.
			Assert.Equal(258, Conversions.BytesToInt32(new byte[] { 2, 1, 0, 0 }));
			Assert.Throws<ArgumentException>(delegate() { Conversions.BytesToInt32(new byte[] { 1 }); });
			// Two bytes per character, low byte first; the zero pair ends the text, so the 67
			// after it is ignored.
			Assert.Equal("AB", Conversions.BytesToString(new byte[] { 65, 0, 66, 0, 0, 0, 67, 0 }));
			// No zero character: the text ends with the array, not in the memory that follows it.
			byte[] unterminated = { 65, 0, 66, 0, 67, 0, 68, 0 };
			byte[] following = { 69, 0, 70, 0 };
			Assert.Equal("ABCD", Conversions.BytesToString(unterminated));
			// Keeps the second array reachable until after the read, so its bytes stay in memory
			// while the unterminated array is converted.
			GC.KeepAlive(following);
			// The round trip comes back as lower case; an index of -1 maps to '?'.
			Assert.Equal('c', Conversions.IntIndexToChar(Conversions.CharIndexToInt('C')));
			Assert.Equal('?', Conversions.IntIndexToChar(-1));

			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(Path.Combine(root, "sub"));
			File.WriteAllText(Path.Combine(root, "a.dll"), "");
			File.WriteAllText(Path.Combine(root, "sub/b.dll"), "");
			File.WriteAllText(Path.Combine(root, "c.txt"), "");
			DirectoryInfo[] dirs = { new DirectoryInfo(root) };
			Assert.Equal(2, FindFiles.Find(dirs, true, "*.dll").Length);
			Assert.Single(FindFiles.Find(dirs, false, "*.dll"));
			Directory.Delete(root, true);
		}
	}
}
