// Stand-in for Windows (with stubs/Win32/win32.c): the managed half of sending a window message
// as Windows does, on the window's thread and waiting for it. win32.c calls Send through Mono's
// embedding API once a display change is applied; the windows are Mono's Windows Forms windows.
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Win32Stub
{
	internal static class WindowMessages
	{
		private const BindingFlags Internal = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		private static readonly Assembly sForms = typeof(Control).Assembly;

		/// <summary>
		/// Sends a message to a window and returns once the window has handled it.
		/// </summary>
		internal static void Send(IntPtr window, int message, IntPtr wParam, IntPtr lParam)
		{
			Type xplatUI = sForms.GetType("System.Windows.Forms.XplatUI");
			Type msg = sForms.GetType("System.Windows.Forms.Msg");
			MethodInfo send = xplatUI.GetMethod("SendMessage", Internal, null, new Type[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
			object[] args = { window, Enum.ToObject(msg, message), wParam, lParam };
			object hwnd = sForms.GetType("System.Windows.Forms.Hwnd").GetMethod("ObjectFromHandle", Internal).Invoke(null, new object[] { window });
			if (hwnd == null)
				return;
			if (Field(Field(hwnd, "queue"), "thread") == Thread.CurrentThread)
			{
				send.Invoke(null, args);
				return;
			}
			// From another thread XplatUI.SendMessage only queues the call; queue it with a result to wait for.
			object data = Activator.CreateInstance(sForms.GetType("System.Windows.Forms.AsyncMethodData"), true);
			IAsyncResult result = (IAsyncResult)Activator.CreateInstance(sForms.GetType("System.Windows.Forms.AsyncMethodResult"), true);
			data.GetType().GetField("Handle").SetValue(data, window);
			data.GetType().GetField("Method").SetValue(data, new MethodInvoker(delegate() { send.Invoke(null, args); }));
			data.GetType().GetField("Result").SetValue(data, result);
			xplatUI.GetMethod("SendAsyncMethod", Internal).Invoke(null, new object[] { data });
			result.AsyncWaitHandle.WaitOne();
		}

		private static object Field(object instance, string name)
		{
			return instance.GetType().GetField(name, Internal).GetValue(instance);
		}
	}
}
