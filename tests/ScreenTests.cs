using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

using Matrox.PowerDesk.Escapes;

namespace Matrox.PowerDesk.Tests
{
	/// <summary>
	/// The screens (cursor-shape reset, area selection, profiling report) driven as the program
	/// and the user drive them under X, then help, documents and the strings resource.
	/// </summary>
	[Collection("Host")]
	public class ScreenTests
	{
		/// <summary>
		/// Mono keeps one message-filter list for every thread's loop: this one catches the
		/// cursor-shape form on the driver watcher's thread before its first paint, and notes
		/// where it is and where the Windows cursor is when the form changes its cursor shape.
		/// </summary>
		private class CursorShapeWatch : IMessageFilter
		{
			public Form Form;
			public Rectangle Bounds;
			public Point CursorAtShapeChange = Point.Empty;

			public bool PreFilterMessage(ref Message m)
			{
				FormCursorShapeReset form = Form == null ? Control.FromHandle(m.HWnd) as FormCursorShapeReset : null;
				if (form != null)
				{
					Form = form;
					form.CursorChanged += delegate {
						if (CursorAtShapeChange.IsEmpty)
						{
							Bounds = form.Bounds;
							CursorAtShapeChange = Machine.WindowsCursor();
						}
					};
				}
				return false;
			}
		}

		[Fact]
		public void CursorShapeTaskShowsTheFormAtTheDisplayCornerAndPutsTheCursorBack()
		{
			Machine.Reset();
			Point start = Machine.WindowsCursor();
			CursorShapeWatch watch = new CursorShapeWatch();
			Application.AddMessageFilter(watch);
			try
			{
				// The driver asks for task 4 on DISPLAY2; the host's watcher runs it modally.
				Board.QueueCompletionTask(@"\\.\DISPLAY2", Board.CompletionTask((int)CompletionTaskId.ResetCursorShape, 0, 0, 0, 0, 0, 0, 0));
				Machine.WaitFor(() => watch.Form != null && watch.Form.IsDisposed, "the cursor-shape form to close");
			}
			finally
			{
				Application.RemoveMessageFilter(watch);
			}

			// DISPLAY2's corner (1280,0), shifted by the primary's 30-pixel taskbar.
			Assert.Equal(new Point(1280, 30), watch.Bounds.Location);
			Assert.True(watch.Bounds.Contains(watch.CursorAtShapeChange), "cursor at " + watch.CursorAtShapeChange + ", form at " + watch.Bounds);
			Assert.Equal(start, Machine.WindowsCursor());
			Machine.Reset();
		}

		private static Thread RunSta(ThreadStart body)
		{
			Thread thread = new Thread(body);
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		private static T VisibleForm<T>() where T : Form
		{
			T found = null;
			Machine.WaitFor(delegate() {
				try
				{
					foreach (Form form in Application.OpenForms)
					{
						if (form is T && form.Visible)
							found = (T)form;
					}
				}
				catch (InvalidOperationException)
				{
					// Another thread opened or closed a form meanwhile: look again.
				}
				return found != null;
			}, typeof(T).Name + " to show");
			// Its thread has handled everything up to now, the showing included.
			found.Invoke(new MethodInvoker(delegate() { }));
			return found;
		}

		/// <summary>
		/// Real pointer and key events through the X server, as the user makes them.
		/// </summary>
		private static void Xdo(string arguments)
		{
			Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
			xdotool.WaitForExit();
			Assert.Equal(0, xdotool.ExitCode);
			Thread.Sleep(200);
		}

		/// <summary>
		/// Shows the selection over (1380,130) 800x600 and drags from one client point to
		/// another with the left button: Ctrl is tapped halfway, or held from the end of the move
		/// to the release. Returns the pointer's position just before the release.
		/// </summary>
		private static Point Select(float aspectRatio, bool keepImage, Point from, Point to, bool holdControl, out FormDesktopAreaSelection selection)
		{
			FormDesktopAreaSelection form = null;
			Thread thread = RunSta(delegate() {
				form = new FormDesktopAreaSelection(new Rectangle(1380, 130, 800, 600), aspectRatio, keepImage);
				form.ShowDialog();
			});
			VisibleForm<FormDesktopAreaSelection>();
			Xdo("mousemove " + (1380 + from.X) + " " + (130 + from.Y));
			Xdo("mousedown 1");
			Xdo("mousemove " + (1380 + (from.X + to.X) / 2) + " " + (130 + (from.Y + to.Y) / 2));
			if (!holdControl)
			{
				Xdo("keydown ctrl");
				Xdo("keyup ctrl");
			}
			Xdo("mousemove " + (1380 + to.X) + " " + (130 + to.Y));
			if (holdControl)
			{
				Xdo("keydown ctrl");
			}
			Point pointer = Cursor.Position;
			Xdo("mouseup 1");
			if (holdControl)
			{
				Xdo("keyup ctrl");
			}
			Assert.True(thread.Join(5000), "the selection did not close on release");
			selection = form;
			return pointer;
		}

		[Fact]
		public void AreaSelectionReturnsTheDraggedRectangleAndItsImage()
		{
			FormDesktopAreaSelection form;
			Select(2f, true, new Point(100, 100), new Point(330, 205), false, out form);

			// Ctrl released before the end: free, with both end points inside, 231x106 from
			// (100,100) of the area at (1380,130).
			Assert.Equal(new Rectangle(1480, 230, 231, 106), form.SelectedArea);
			form.Dispose();
			Assert.Equal(new Size(231, 106), form.SelectedImage.Size);
		}

		[Fact]
		public void ControlKeepsTheAspectRatioInsideTheAreaAndPullsThePointerOntoTheCorner()
		{
			FormDesktopAreaSelection form;
			// Up and left from (500,299): 231x100 is wider than 1:2, so the height grows to 462
			// upwards, is cut at the area's top, and the width follows: 150x300 from (351,0).
			Point pointer = Select(0.5f, false, new Point(500, 299), new Point(270, 200), true, out form);

			Assert.Equal(new Rectangle(1380 + 351, 130, 150, 300), form.SelectedArea);
			// Ctrl alone redraws at once: the pointer left of the rectangle is moved onto its edge.
			Assert.Equal(new Point(1380 + 351, 130 + 200), pointer);
			Assert.Null(form.SelectedImage);
			form.Dispose();
		}

		/// <summary>
		/// Opens the report as the program does, on a thread of its own, reads its title and
		/// tree (one line per node, indented by depth) and closes it.
		/// </summary>
		private static string ShowReport()
		{
			Thread thread = RunSta(Profiler.ShowReport);
			FormResults form = VisibleForm<FormResults>();
			StringBuilder report = new StringBuilder();
			form.Invoke(new MethodInvoker(delegate() {
				report.Append(form.Text);
				AppendTree(report, ((TreeView)form.Controls[0]).Nodes, "\n");
				form.Close();
			}));
			Assert.True(thread.Join(5000));
			return report.ToString();
		}

		private static void AppendTree(StringBuilder report, TreeNodeCollection nodes, string indent)
		{
			foreach (TreeNode node in nodes)
			{
				report.Append(indent + node.Text);
				AppendTree(report, node.Nodes, indent + " ");
			}
		}

		private static double Seconds(string report, string label)
		{
			Match match = Regex.Match(report, "\n *" + label + @" \[(\d+\.\d{6})\]");
			Assert.True(match.Success, label + " not timed in:" + report);
			return double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
		}

		[Fact]
		public void ProfilerReportShowsTheNestedStampsWithTheirTimes()
		{
			Profiler.Clear();
			Profiler.OpenStamp("outer");
			Profiler.OpenStamp("inner");
			Thread.Sleep(50);
			Profiler.CloseStamp();
			Profiler.CloseStamp();

			string report = ShowReport();
			Profiler.Clear();

			Assert.Matches(@"^Profiling Results\nProfiler \[[^\n]*\]\n outer \[[^\n]*\]\n  inner \[[^\n]*\]$", report);
			double inner = Seconds(report, "inner");
			Assert.InRange(inner, 0.05, 5);
			Assert.InRange(Seconds(report, "outer"), inner, Seconds(report, "Profiler"));
		}

		[Fact]
		public void ProfilerReportTellsOfAnOpenStampAndClearStartsAnew()
		{
			Profiler.Clear();
			Profiler.OpenStamp("left open");
			Assert.Equal("Profiling Results\nNot all opened nodes have been closed", ShowReport());

			Profiler.Clear();
			Profiler.OpenStamp("again");
			Profiler.CloseStamp();
			string report = ShowReport();
			Profiler.Clear();
			Assert.Matches(@"^Profiling Results\nProfiler \[[^\n]*\]\n again \[[^\n]*\]$", report);
		}

		private static void WithCulture(string name, ThreadStart body)
		{
			CultureInfo previous = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);
			try
			{
				body();
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = previous;
			}
		}

		[Fact]
		public void HelpOpensTheLocalizedGuideOfTheInstallFolderAtTheTopic()
		{
			Machine.Reset();
			string install = Paths.PowerDeskPath;
			Assert.Equal(Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/'), install.TrimEnd('/'));
			Assert.Equal(new string[] { "PowerDesk.chm", "HardwareGuide.chm", "ReadMe.txt" }, new string[] { Paths.HtmlHelpFile, Paths.HardwareGuide, Paths.ReadMeFile });
			StringBuilder file = new StringBuilder(1024);
			StringBuilder topic = new StringBuilder(1024);
			string folder = Path.Combine(install, "fr");

			WithCulture("fr-CA", delegate() {
				try
				{
					// No guide installed: nothing to show.
					Assert.False(PowerDeskHelp.Present);
					PowerDeskHelp.ShowTopic(null, "display.htm");
					Assert.Equal(0, Machine.StubGetLastHtmlHelp(file, file.Capacity, topic, topic.Capacity));

					Directory.CreateDirectory(folder);
					File.WriteAllText(Path.Combine(folder, "PowerDesk.chm"), "");
					Assert.True(PowerDeskHelp.Present);
					PowerDeskHelp.ShowTopic(null, "display.htm");
				}
				finally
				{
					Directory.Delete(folder, true);
				}
			});

			Assert.Equal(1, Machine.StubGetLastHtmlHelp(file, file.Capacity, topic, topic.Capacity));
			Assert.Equal(install + @"\fr\PowerDesk.chm", file.ToString());
			Assert.Equal("display.htm", topic.ToString());
			Machine.Reset();
		}

		[Fact]
		public void LocalizedFileIsTakenFromTheCultureThenTheLanguageThenNoFolder()
		{
			string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(root);
			WithCulture("fr-CA", delegate() {
				try
				{
					Assert.Null(LocalizationPaths.FindBestMatchedLocalizedFile(root, "guide.chm"));
					Assert.Null(LocalizationPaths.FindBestMatchedLocalizedFile(null, "guide.chm"));
					File.WriteAllText(Path.Combine(root, "guide.chm"), "");
					Assert.Equal(root + @"\guide.chm", LocalizationPaths.FindBestMatchedLocalizedFile(root, "guide.chm"));
					Directory.CreateDirectory(Path.Combine(root, "fr"));
					File.WriteAllText(Path.Combine(root, "fr/guide.chm"), "");
					Assert.Equal(root + @"\fr\guide.chm", LocalizationPaths.FindBestMatchedLocalizedFile(root, "guide.chm"));
					Directory.CreateDirectory(Path.Combine(root, "fr-CA"));
					File.WriteAllText(Path.Combine(root, "fr-CA/guide.chm"), "");
					// A base that already ends with a backslash gets no second one.
					Assert.Equal(root + @"\fr-CA\guide.chm", LocalizationPaths.FindBestMatchedLocalizedFile(root + @"\", "guide.chm"));
				}
				finally
				{
					Directory.Delete(root, true);
				}
			});
			// Chinese keeps the folder names it used to ship with.
			WithCulture("zh-TW", () => Assert.Equal(new string[] { @"zh-CHT\g.chm", @"zh\g.chm", "g.chm" }, LocalizationPaths.GetSubPathCandidates("g.chm")));
			WithCulture("zh-CN", () => Assert.Equal(@"zh-CHS\g.chm", LocalizationPaths.GetSubPathCandidates("g.chm")[0]));
			WithCulture("zh-SG", () => Assert.Equal(@"zh-CHS\g.chm", LocalizationPaths.GetSubPathCandidates("g.chm")[0]));
		}

		private static void Register(string extension, string type, bool openCommand)
		{
			RegistryKey key = Registry.ClassesRoot.CreateSubKey(extension);
			key.SetValue(null, type);
			key.Close();
			Registry.ClassesRoot.CreateSubKey(type + (openCommand ? @"\shell\open\command" : "")).Close();
		}

		[Fact]
		public void DocumentIsOpenedOnlyWhenItsTypeHasAnOpenCommand()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			string document = Path.Combine(folder, "run.pdtest");
			string opened = Path.Combine(folder, "opened");
			Directory.CreateDirectory(folder);
			// A document the system opens by running it; all it does is leave a mark.
			File.WriteAllText(document, "#!/bin/sh\ntouch '" + opened + "'\n");
			Process.Start(new ProcessStartInfo("chmod", "+x '" + document + "'") { UseShellExecute = false }).WaitForExit();
			Register(".pdtest", "PowerDeskTest.Document", true);
			Register(".pdbare", "PowerDeskTest.Bare", false);
			try
			{
				Assert.False(DocumentType.IsTypeRegistered(null));
				Assert.False(DocumentType.IsTypeRegistered("notes.pdnone"));
				Assert.False(DocumentType.IsTypeRegistered("notes.pdbare"));
				Assert.False(DocumentType.Open(Path.Combine(folder, "notes.pdnone")));

				Assert.True(DocumentType.IsTypeRegistered(document));
				Assert.True(DocumentType.Open(document));
				Machine.WaitFor(() => File.Exists(opened), "the document to be opened");

				// A web address is a page, whatever its end.
				Assert.False(DocumentType.IsTypeRegistered("http://example.com/run.pdtest"));
				Register(".htm", "PowerDeskTest.Page", true);
				Assert.True(DocumentType.IsTypeRegistered("HTTP://example.com/"));
			}
			finally
			{
				foreach (string key in new string[] { ".pdtest", "PowerDeskTest.Document", ".pdbare", "PowerDeskTest.Bare", ".htm", "PowerDeskTest.Page" })
				{
					Registry.ClassesRoot.DeleteSubKeyTree(key, false);
				}
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void EveryStringTheCodeReadsIsInTheStringsResourceWithTheArgumentsItIsGiven()
		{
			// Each key the library reads, with the number of format arguments it passes.
			string[] keys = { "Generic.Unknown", "CompletionTask.PromptTitle", "CompletionTask.Bullet", "Message.Text.ConfirmTasks",
				"Message.Caption.Warning", "CompletionTask.Reboot", "CompletionTask.ChangeMode.Format.WidthHeightBppRefresh",
				"CompletionTask.ChangeMode.Format.WidthHeightBpp", "CompletionTask.ChangeMode.Format.WidthHeightRefresh",
				"CompletionTask.ChangeMode.Format.BppRefresh", "CompletionTask.ChangeMode.Format.Bpp", "CompletionTask.ChangeMode.Format.Refresh",
				"CompletionTask.ChangeMode.Format.WidthHeight", "CompletionTask.ChangeMode.Format.ForDisplay" };
			int[] arguments = { 0, 0, 0, 0, 0, 0, 4, 3, 3, 2, 1, 1, 2, 2 };

			for (int i = 0; i < keys.Length; i++)
			{
				string text = StaticManagers.StringManager.GetString(keys[i]);
				Assert.False(string.IsNullOrEmpty(text), keys[i]);
				// Throws if the text wants an argument the code does not give.
				string.Format(text, new object[arguments[i]]);
			}
			Assert.Equal("Unknown", StaticManagers.StringManager.GetString("Generic.Unknown"));
		}
	}
}
